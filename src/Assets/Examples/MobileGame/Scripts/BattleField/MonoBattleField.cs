/*
 * Runs a battle scene's camera and its pooled particle effects. The first addMonster or battleInit
 * call runs init. init creates the monster list, copies the follower's current offsets as the
 * player-turn view, and builds one pool per particle prefab. battleInit lays the monsters out in
 * an arc and zooms the field of view in. The turn and facing methods only swap the follower's
 * target and offsets. playEffect takes a pooled particle and plays a sound. It then schedules
 * onEffectEnd to recycle the particle and after that runs the caller's callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonoBattleField : MonoBehaviour
{
    public GFollower follower;
    public GameObject followTarget;
    public Vector2 fieldRange = new Vector2(128, 128);
    public Camera worldCamera;
    /// <summary>
    /// Prefab i backs effect id i, so this array must follow the order of the EFFECT_ constants
    /// below.
    /// </summary>
    public ParticleSystem[] particleEffects;

    public Vector3 normalLookAt;
    public Vector3 normalRelative;
    public float normalDistance = 10;

    public const int EFFECT_ATK_VOID = 0;
    public const int EFFECT_ATK_EARTH = 1;
    public const int EFFECT_ATK_WATER = 2;
    public const int EFFECT_ATK_FIRE = 3;
    public const int EFFECT_ATK_WIND = 4;
    public const int EFFECT_HIT = 5;
    public const int EFFECT_HEAL = 6;
    public const int EFFECT_POWER = 7;
    public const int EFFECT_SPELL = 8;
    public const int EFFECT_REVIVE = 9;

    private List<MonoCharacter> monsters;
    
    /// <summary>
    /// Copied from the follower's values at first init, not set anywhere else.
    /// </summary>
    private Vector3 playerTurnLookAt;
    private Vector3 playerTurnRelative;

    private GGameObjectPool[] effectPools;

    public void addMonster(MonoCharacter monster)
    {
        // Calling init here lets monsters be added before battleInit runs.
        init();
        monsters.Add(monster);
        monster.transform.SetParent(transform);
    }

    public void removeMonster(MonoCharacter monster)
    {
        // Needs a prior addMonster or battleInit, because the list is only created in init.
        monsters.Remove(monster);
    }
    
    public void battleInit()
    {
        init();

        follower.lookAtOffset = normalLookAt;
        follower.relativeKeep = normalRelative;
        follower.distanceKeep = normalDistance;

        // The tween eases from 140 down to 60 over 2 seconds. playerTurnStart and playerTurnEnd
        // tween between 60 and 75, assuming it ends at 60.
        worldCamera.fieldOfView = 140;
        CocosAction.RunAction(gameObject,
            CCEaseInOut.Create(
                CCActionTween.Create(2, gameObject, "fadeFOV", 140, 60),
                2
            )
        );
        
        Vector3 fieldCenter = new Vector3(fieldRange.x * 0.5f, 0, fieldRange.y * 0.5f);
        // A 60 degree arc is split evenly among the monsters.
        float angleStep = 60f / monsters.Count;
        Vector3 offset = new Vector3(0, 0, 10);
        for (int i = 0; i < monsters.Count; i++)
        {
            // Angles run symmetrically around the field center at 10 units out. With 3 monsters
            // the step is 20, giving angles -20, 0 and 20. A single monster sits at 0.
            monsters[i].transform.localPosition = fieldCenter + Quaternion.AngleAxis(-(monsters.Count - 1) * angleStep * 0.5f + angleStep * i, Vector3.up) * offset;
            monsters[i].setFaceTo(follower.transform.position);
        }
    }

    public void playerTurnStart()
    {
        // distanceKeep is left at whatever the last call set.
        follower.followTarget = followTarget;
        follower.lookAtOffset = playerTurnLookAt;
        follower.relativeKeep = playerTurnRelative;

        CocosAction.RunAction(gameObject,
            CCActionTween.Create(0.5f, gameObject, "fadeFOV", 60, 75)
        );
    }

    public void playerTurnEnd()
    {
        follower.lookAtOffset = normalLookAt;
        follower.relativeKeep = normalRelative;

        CocosAction.RunAction(gameObject,
            CCActionTween.Create(0.5f, gameObject, "fadeFOV", 75, 60)
        );
    }

    /// <summary>
    /// Tweens reach this method by the string "fadeFOV", so renaming it silently stops all
    /// field-of-view animation.
    /// </summary>
    void fadeFOV(double value)
    {
        worldCamera.fieldOfView = (float)value;
    }

    public void faceToMonster(MonoCharacter target)
    {
        follower.followTarget = target.gameObject;
        // The camera aims at the monster's view object, using that object's local position as the
        // offset.
        follower.lookAtOffset = target.viewObj.transform.localPosition;
        follower.relativeKeep = target.lookRelative;
        follower.distanceKeep = target.distanceKeep;
    }

    public void faceToCenter()
    {
        follower.followTarget = followTarget;
        follower.lookAtOffset = normalLookAt;
        follower.relativeKeep = normalRelative;
        follower.distanceKeep = normalDistance;
    }

    public void playEffect(int effect, Vector3 worldPosition, CCCallFunc callback)
    {
        // effect must be a valid index into particleEffects, or this throws.
        ParticleSystem p = effectPools[effect].getObject().GetComponent<ParticleSystem>();

        // VOID, HIT, SPELL and any unlisted id keep this 1 second default.
        float duration = 1;

        switch (effect)
        {
            case EFFECT_ATK_VOID: GAudio.PlaySFX("SFX/punch-high1", 0.1f); break;
            case EFFECT_ATK_EARTH: 
                duration = 2; 
                GAudio.PlaySFX("SFX/punch-high1", 0.1f); 
                GAudio.PlaySFX("SFX/magic-quake2", 0.1f); 
                break;
            case EFFECT_ATK_WATER: 
                duration = 2;
                GAudio.PlaySFX("SFX/punch-high1", 0.1f);
                GAudio.PlaySFX("SFX/magic-ice1", 0.1f); 
                break;
            case EFFECT_ATK_FIRE: 
                duration = 2;
                GAudio.PlaySFX("SFX/punch-high1", 0.1f);
                GAudio.PlaySFX("SFX/magic-flame1", 0.1f); 
                break;
            case EFFECT_ATK_WIND: 
                duration = 2;
                GAudio.PlaySFX("SFX/punch-high1", 0.1f);
                GAudio.PlaySFX("SFX/magic-wind2", 0.1f); 
                break;
            case EFFECT_HIT: GAudio.PlaySFX("SFX/kick-middle1", 0.1f); break;
            case EFFECT_HEAL: 
                duration = 2;
                GAudio.PlaySFX("SFX/magic-cure2", 0.1f); 
                break;
            case EFFECT_POWER: 
                duration = 2.5f;
                GAudio.PlaySFX("SFX/magic-status-cure2", 0.1f); 
                break;
            case EFFECT_SPELL: GAudio.PlaySFX("SFX/magic-gravity1", 0.1f); break;
            case EFFECT_REVIVE: 
                duration = 1.5f; 
                // Revive plays on the ground plane regardless of the passed height.
                worldPosition.y = 0; 
                GAudio.PlaySFX("SFX/magic-cure2", 0.1f); 
                break;
        }

        p.transform.position = worldPosition;
        // Stopping and clearing first resets a recycled system, so particles left from its
        // previous use do not show.
        p.Stop();
        p.Clear();
        p.Play();

        // The sequence waits the duration, recycles the particle, and only then runs the caller's
        // callback.
        CocosAction.RunAction(p.gameObject,
            CCSequence.Create(
                CCDelayTime.Create(duration),
                CCCallFunc.Create(gameObject, "onEffectEnd", new object[] { effect, p }),
                callback
            )
        );
    }

    void onEffectEnd(object parameter)
    {
        // Unpacks the effect id and particle system that playEffect packed into an array.
        object[] param = (object[])parameter;
        int effect = (int)param[0];
        ParticleSystem p = (ParticleSystem)param[1];
        
        p.Stop();
        p.Clear();
        effectPools[effect].recycle(p.gameObject);
    }

    private void init()
    {
        // The null list marks that setup has not run, so this block runs once.
        if (monsters == null)
        {
            monsters = new List<MonoCharacter>();

            playerTurnLookAt = follower.lookAtOffset;
            playerTurnRelative = follower.relativeKeep;

            effectPools = new GGameObjectPool[particleEffects.Length];
            for (int i = 0; i < effectPools.Length; i++)
            {
                // Each pool clones its prefab on demand, and playEffect and onEffectEnd take from
                // and return to it.
                effectPools[i] = GGameObjectPool.CreatePrototypeUsual(particleEffects[i].gameObject);
            }
        }
    }

    private Vector3 FieldCenter
    {
        // With the default 128 by 128 range this gives (64, 0, 64), the same center battleInit
        // computes.
        get { return new Vector3(fieldRange.x * 0.5f, 0, fieldRange.y * 0.5f); }
    }
}
