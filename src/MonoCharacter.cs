/*
 * Drives a battle character's 3D view for its GRole base: it loads the prefab, links it to its
 * RoleProperty, turns its yaw toward targets, maps base actions onto the legacy Animation
 * component, and gives world points for the UI bar and for effects. Each Effect entry ties a child
 * object to an action and a time window. onSpriteStart stores each object's original transform,
 * onActionStart resets every entry for the new action, and onActionUpdate switches each one on and
 * off as elapsed time enters and leaves its window.
 */
using UnityEngine;

public class MonoCharacter : GRole
{
    // 所有可以用到动作
    private static readonly string[] BASE_ACTIONS = new string[] { "Stand", "Walk",
        "Jump01", "Jump02", "Jump03", "Jump04", "Jump05" };

    private const int TYPE_BATTLE = 0;
    private const int TYPE_ACTION = 1;

    public GameObject viewObj;
    public Animation charaAnimation;
    public GTouch charaTouch;
    public GameObject barPosObj;
    public GameObject effectPosObj;
    public float distanceKeep = 10;
    public Vector3 lookRelative;
    public float attackTiming;
    public Effect[] effectSettings;

    public RoleProperty master;
    [HideInInspector]
    public MonoCharacterInfo info;

    private int charaType;

    /// <summary>
    /// Instantiates the prefab at Resources path BattleField/ plus the role's module name, and
    /// links the component and the role to each other through master and character.
    /// </summary>
    public static MonoCharacter CreateBattle(RoleProperty role, Camera touchCamera = null)
    {
        GameObject inst = GameObject.Instantiate(Resources.Load("BattleField/"+ role.Data.module)) as GameObject;
        MonoCharacter mono = inst.GetComponent<MonoCharacter>();
        mono.master = role;
        mono.master.character = mono;
        mono.charaType = TYPE_BATTLE;
        // The touch camera is passed on only when the prefab has a GTouch; a null camera is
        // assigned as given.
        if(mono.charaTouch != null) mono.charaTouch.useCamera = touchCamera;
        return mono;
    }

    public void setFaceTo(MonoCharacter target)
    {
        setFaceTo(target.transform.localPosition);
    }

    public void setFaceTo(Vector3 target)
    {
        FaceTo = onGetFaceTo(target);
    }
    
    public Vector3 getBarWorld()
    {
        // Without a bar anchor, the point 2 units above the character in the parent's space is
        // used, so the character must have a parent.
        if (barPosObj == null) return this.transform.parent.TransformPoint(this.transform.localPosition + new Vector3(0, 2, 0));
        return barPosObj.transform.position;
    }

    public Vector3 getEffectWorld()
    {
        // The fallback is 2 up and 1 along the parent's z axis from the character.
        if (effectPosObj != null) return effectPosObj.transform.position;
        else return this.transform.parent.TransformPoint(this.transform.localPosition + new Vector3(0, 2, 1));
    }

    //***********************************
    // Implements

    protected override void onSpriteStart()
    {
        base.onSpriteStart();

        for (int i = 0; i < effectSettings.Length; i++)
        {
            if (effectSettings[i].effectObj != null)
            {
                // The original parent, local position and rotation are kept so that enableEffect
                // can put back a trail that disableEffect detached.
                effectSettings[i].effectParent = effectSettings[i].effectObj.transform.parent;
                effectSettings[i].effectPosition = effectSettings[i].effectObj.transform.localPosition;
                effectSettings[i].effectAngles = effectSettings[i].effectObj.transform.localEulerAngles;
            }
        }
    }

    protected override void onSpriteUpdate()
    {
        // Characters of action type skip the base per-frame update.
        if (charaType == TYPE_ACTION) return;
        base.onSpriteUpdate();
    }

    protected override void onSetFaceTo(float faceDirection)
    {
        transform.localEulerAngles = new Vector3(0, faceDirection, 0);
    }

    protected override float onGetFaceTo(Vector3 target)
    {
        // Only the horizontal x/z offset counts. Vector2.Angle gives an unsigned 0 to 180, and the
        // cross product's z equals minus the x offset, so targets on the negative x side get 360
        // minus the angle. Example: a target at +x gives 90 and one at -x gives 270, matching
        // Unity's yaw about y.
        Vector2 direction = new Vector2(target.x - transform.localPosition.x, target.z - transform.localPosition.z);
        float angle = Vector2.Angle(Vector2.up, direction);
        Vector3 cross = Vector3.Cross(Vector2.up, direction);

        if (cross.z > 0) angle = 360 - angle;
        return angle;
    }

    protected override string[] onGetBaseActions()
    {
        return BASE_ACTIONS;
    }

    protected override string getDefaultAction()
    {
        return "Stand";
    }

    protected override void onPlayActionOnce(string actionName, float playSpeed)
    {
        // Crossfades over 0.2 seconds. Looping relies on the clip's own wrap mode, since the loop
        // variant calls this too.
        if (charaAnimation != null) charaAnimation.CrossFade(actionName, 0.2f);
    }

    protected override void onPlayActionLoop(string actionName, float playSpeed)
    {
        onPlayActionOnce(actionName, playSpeed);
    }

    protected override float getActionAnimationTime(string actionName)
    {
        // Returns the length in seconds of the named clip; the Animation must hold a state with
        // that name.
        return charaAnimation[actionName].clip.length;
    }

    protected override void onActionStart(string actionName)
    {
        // 动作开始时
        for (int i = 0; i < effectSettings.Length; i++)
        {
            // Effects of this action that start at 0 show at once. All others, including
            // later-starting ones of this action, are hidden and flagged off so that
            // onActionUpdate can turn them on.
            if (actionName == effectSettings[i].actionKey && effectSettings[i].start == 0)
            {
                enableEffect(effectSettings[i]);
            }
            else
            {
                if (effectSettings[i].effectObj != null) effectSettings[i].effectObj.SetActive(false);
                effectSettings[i].enableFlag = false;
            }
        }
    }

    protected override void onActionUpdate(string actionName, float elapsed)
    {
        // 动作进行中
        for (int i = 0; i < effectSettings.Length; i++)
        {
            if (actionName == effectSettings[i].actionKey)
            {
                // Example: start 0.3 and end 1.0 enable on the first update with elapsed in [0.3,
                // 1.0) and disable on the first update at or past 1.0.
                if (!effectSettings[i].enableFlag)
                {
                    if (elapsed >= effectSettings[i].start && elapsed < effectSettings[i].end) enableEffect(effectSettings[i]);
                }
                else
                {
                    if (elapsed >= effectSettings[i].end) disableEffect(effectSettings[i]);
                }
            }
        }
    }

    private void enableEffect(Effect effect)
    {
        if (effect.effectObj == null) return;
        effect.effectObj.SetActive(true);
        // Effect is a class, so the flag set here changes the entry in effectSettings.
        effect.enableFlag = true;

        // 如果是粒子, 重置
        ParticleSystem particle = effect.effectObj.GetComponent<ParticleSystem>();
        if (particle != null)
        {
            // Stop, Clear and Play restart the particles from empty instead of continuing the old
            // ones.
            particle.Stop();
            particle.Clear();
            particle.Play();
        }

        // 如果是拖尾, 重置
        TrailRenderer trail = effect.effectObj.GetComponent<TrailRenderer>();
        if (trail != null)
        {
            // Reattaches a trail that was detached on disable and restores its stored local
            // placement.
            trail.transform.SetParent(effect.effectParent);
            trail.transform.localPosition = effect.effectPosition;
            trail.transform.localEulerAngles = effect.effectAngles;
        }
    }

    private void disableEffect(Effect effect)
    {
        effect.enableFlag = false;

        // 如果是粒子, 停止
        ParticleSystem particle = effect.effectObj.GetComponent<ParticleSystem>();
        // Stop ends emission while particles already emitted live out.
        if (particle != null) particle.Stop();

        // 如果是拖尾, 停止
        TrailRenderer trail = effect.effectObj.GetComponent<TrailRenderer>();
        // Detaching keeps the trail at its world position, so it no longer moves with the
        // character.
        if (trail != null) trail.transform.SetParent(null);

        // The object is deactivated after 0.5 seconds rather than at once, so the stopped
        // particles and trail stay visible for that time.
        CocosAction.RunAction(effect.effectObj, CCSequence.Create(new CCFiniteTimeAction[] {
            CCDelayTime.Create(0.5f),
            CCSetActive.Create(effect.effectObj, false)
        }));
    }

    protected override void onActionEnd(string actionName)
    {
        // The base end handling does not run for the Death action.
        if (actionName == "Death") return;

        base.onActionEnd(actionName);
    }

    //***********************************
    // Embeds

    [System.Serializable]
    public class Effect
    {
        /// <summary>
        /// Name of the action this effect belongs to; it is compared with actionName.
        /// </summary>
        public string actionKey;
        public GameObject effectObj;
        /// <summary>
        /// Start and end are seconds of elapsed action time; the effect shows while start &lt;=
        /// elapsed &lt; end.
        /// </summary>
        public float start;
        public float end;

        /// <summary>
        /// Runtime state: enableFlag marks a shown effect, and the next three fields hold the
        /// transform saved in onSpriteStart.
        /// </summary>
        [HideInInspector]
        public bool enableFlag;
        [HideInInspector]
        public Transform effectParent;
        [HideInInspector]
        public Vector3 effectPosition;
        [HideInInspector]
        public Vector3 effectAngles;
    }
}
