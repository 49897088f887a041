/*
 * Runs the battle's cube board for one turn. open stores the turn's callback, and while the board
 * is uncovered, Update reads touches on each cube to either apply a pending skill pick or chain
 * nearby cubes into a spell. A spell can also be bought from the command window with any matching
 * cubes on the board. The paid cubes are rerolled, and the spell key joins the turn's list, which
 * the attack button hands to the callback; input then ends until open is called again.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonoCubeManager : MonoBehaviour
{
    public delegate void TacticsCallback(string[] spells);

    public MonoCube[] cubes;
    public float linkDistance = 130f;
    public GameObject cubeMaskObj;
    public MonoCommandWindow commandWindow;
    public MonoBattleUI battleUI;
    public GameObject spellButtonObj;
    public GameObject skillButtonObj;
    public GameObject attackButtonObj;

    /// <summary>
    /// This is set in Awake, so Manager returns whichever instance woke last.
    /// </summary>
    static MonoCubeManager _manager;
    public static MonoCubeManager Manager { get { return _manager; } }

    TacticsCallback callback;
    List<MonoCube> linkCubes = new List<MonoCube>();
    List<string> selectedSpells = new List<string>();
    ActiveSkill pickSkill;

    void Awake()
    {
        _manager = this;
    }

    void Start()
    {
        for (int i = 0; i < cubes.Length; i++)
        {
            cubes[i].prepare();
            // Random.Range with int arguments excludes the upper bound, so each cube starts as
            // element 0 to 3.
            cubes[i].cubeSerial = Random.Range(0, 4);
        }
        UIEventListener.Get(spellButtonObj).onClick = onButtonClick;
        UIEventListener.Get(skillButtonObj).onClick = onButtonClick;
        UIEventListener.Get(attackButtonObj).onClick = onButtonClick;
    }

    public void open(TacticsCallback onTacticsMade)
    {
        // A non-null callback is what uncovers the board in isCovered.
        callback = onTacticsMade;
        selectedSpells.Clear();
        linkCubes.Clear();
        pickSkill = null;
    }

    public bool isAnyWindowOpening()
    {
        return commandWindow.isOpening();
    }

    // the board waits for MonoBattle's aim, and while a window or a tutorial covers it
    bool isCovered()
    {
        return callback == null || !MonoBattle.Battle.aimTask.gameObject.activeSelf || isAnyWindowOpening() || battleUI.isPlayingTutorial();
    }

    public void openMonsterInfo(RoleProperty monster)
    {
        commandWindow.setInfoTarget(monster);
        commandWindow.openWindow(MonoCommandWindow.TYPE_INFO);
    }

    // what the board can pay for: selected, usable or disabled
    public int checkSpellState(string spellKey)
    {
        if (selectedSpells.Contains(spellKey))
        {
            return MonoCommandItem.SPELL_SELECTED;
        }
        // Usable means the board holds enough cubes of each element, wherever they lie.
        return findCubes(GameSystem.GetSpellData(spellKey)) != null ? MonoCommandItem.SPELL_USABLE : MonoCommandItem.SPELL_DISABLE;
    }

    public void selectSpell(string spellKey)
    {
        List<MonoCube> payment = findCubes(GameSystem.GetSpellData(spellKey));
        // Each spell key can be chosen once per turn; a repeat request, or one the board cannot
        // pay for, does nothing.
        if (payment == null || selectedSpells.Contains(spellKey))
        {
            return;
        }
        castSpell(spellKey, payment);
        if (commandWindow.isPageOpening(MonoCommandWindow.TYPE_SPELL))
        {
            commandWindow.refreshSpellItems();
        }
    }

    // choosing another skill in the list drops a pick not yet made
    public void onActiveSkillSelect(ActiveSkill skill)
    {
        if (pickSkill != skill)
        {
            pickSkill = null;
        }
    }

    public void onActiveSkillCast(ActiveSkill skill)
    {
        // value_01 works as a count: nothing happens at 0 or below, and each use that has an
        // effect subtracts 1.
        if (skill.value_01 <= 0f)
        {
            return;
        }
        if (skill.key.StartsWith("resonance_"))
        {
            RoleProperty player = MonoBattle.Battle.getPlayer();
            // While the player already has the buff, casting does nothing and costs nothing.
            if (!player.hasBuff(skill.key))
            {
                skill.value_01 -= 1f;
                player.addBuff(new BuffProperty(player, skill.key));
            }
        }
        else
        {
            // summon_* and remove act on the next cube picked on the board
            pickSkill = skill;
        }
    }

    public void onCommandWindowClose(int windowType)
    {
        // Closing the skill window keeps a pending pick so that the next cube press can apply it;
        // closing any other window drops it.
        if (windowType != MonoCommandWindow.TYPE_SKILL)
        {
            pickSkill = null;
        }
    }

    void onButtonClick(GameObject btnObj)
    {
        if (isCovered())
        {
            return;
        }
        if (btnObj == spellButtonObj)
        {
            GAudio.PlaySFX("SFX/decision3", false);
            commandWindow.openWindow(MonoCommandWindow.TYPE_SPELL);
        }
        else if (btnObj == skillButtonObj && MonoBattle.Battle.getPlayer().getAllSkills().Count > 0)
        {
            GAudio.PlaySFX("SFX/decision3", false);
            commandWindow.openWindow(MonoCommandWindow.TYPE_SKILL);
        }
        else if (btnObj == attackButtonObj)
        {
            GAudio.PlaySFX("SFX/decision8", false);
            // The callback is cleared before the call, so the board is covered at once, and a call
            // to open from inside the callback is not undone afterwards.
            TacticsCallback made = callback;
            callback = null;
            made(selectedSpells.ToArray());
        }
    }

    void Update()
    {
        if (isCovered())
        {
            return;
        }

        for (int i = 0; i < cubes.Length; i++)
        {
            int state = cubes[i].cubeTouch.getState();
            if (state == GTouch.TOUCH_PRESS)
            {
                // A pending pick takes the press. Otherwise, the press discards any unfinished
                // chain and starts a new one at this cube.
                if (pickSkill != null)
                {
                    pickCube(cubes[i]);
                }
                else
                {
                    resetLink();
                    linkCubes.Add(cubes[i]);
                    cubes[i].setMarked(MonoCube.MARK_LINK);
                }
            }
            else if (state == GTouch.TOUCH_DRAG || state == GTouch.TOUCH_ENTER)
            {
                linkCube(cubes[i]);
            }
        }

        // the link ends when the finger leaves the screen, also between cubes
        if (GTouchManager.manager().allPointerList.Count == 0 && linkCubes.Count > 0)
        {
            finishLink();
        }
    }

    void linkCube(MonoCube cube)
    {
        // A chain grows only after a press has started it, and a cube already in the chain is
        // skipped, so dragging back over the chain changes nothing.
        if (linkCubes.Count == 0 || linkCubes.Contains(cube))
        {
            return;
        }
        MonoCube last = linkCubes[linkCubes.Count - 1];
        // Distance is measured in local position from the last linked cube: with the default 130,
        // a cube 120 away joins and one 140 away does not.
        if (Vector3.Distance(last.transform.localPosition, cube.transform.localPosition) <= linkDistance)
        {
            GAudio.PlaySFX("SFX/cursor3", false);
            linkCubes.Add(cube);
            cube.setMarked(MonoCube.MARK_LINK, last);
        }
    }

    // the linked counts name a spell by its cost; an unknown cost or a spell not owned is an error
    void finishLink()
    {
        // Indexes 0 to 3 follow the earth, water, fire, wind order used by findCubes and pickCube.
        // For example, two cubes of element 2 and one of element 0 give {1, 0, 2, 0}.
        int[] counts = new int[4];
        for (int i = 0; i < linkCubes.Count; i++)
        {
            counts[linkCubes[i].cubeSerial]++;
        }

        SpellData spell = null;
        try
        {
            spell = GameSystem.GetSpellData(counts[0], counts[1], counts[2], counts[3]);
        }
        catch (KeyNotFoundException)
        {
        }

        // A spell not yet chosen this turn is paid for with exactly the linked cubes.
        if (spell != null && MonoBattle.Battle.getPlayer().hasSpell(spell.key) && !selectedSpells.Contains(spell.key))
        {
            castSpell(spell.key, new List<MonoCube>(linkCubes));
        }
        else
        {
            GAudio.PlaySFX("SFX/cursor10", false);
            for (int i = 0; i < linkCubes.Count; i++)
            {
                linkCubes[i].errorAndResetNormal();
            }
        }
        linkCubes.Clear();
    }

    void castSpell(string spellKey, List<MonoCube> payment)
    {
        GAudio.PlaySFX("SFX/decision3", false);
        selectedSpells.Add(spellKey);
        for (int i = 0; i < payment.Count; i++)
        {
            // Each paid cube is rerolled to a random element from 0 to 3, possibly the same
            // element.
            payment[i].changeElement(Random.Range(0, 4));
        }
        battleUI.addSpellLabelEffect(spellKey, null);
    }

    void pickCube(MonoCube cube)
    {
        int element = cube.cubeSerial;
        // The summon keys set a fixed element. remove adds 1 to 3 and wraps, so the element always
        // changes: for example, element 3 plus 2 gives 1. Any other key leaves the element as it
        // was, and the count is still reduced.
        switch (pickSkill.key)
        {
            case "summon_earth": element = 0; break;
            case "summon_water": element = 1; break;
            case "summon_fire": element = 2; break;
            case "summon_wind": element = 3; break;
            case "remove": element = (cube.cubeSerial + Random.Range(1, 4)) % 4; break;
        }
        GAudio.PlaySFX("SFX/decision3", false);
        cube.changeElement(element);
        pickSkill.value_01 -= 1f;
        pickSkill = null;
    }

    void resetLink()
    {
        for (int i = 0; i < linkCubes.Count; i++)
        {
            linkCubes[i].resetNormal();
        }
        linkCubes.Clear();
    }

    // the cubes that pay a spell's cost, or null when the board lacks them
    List<MonoCube> findCubes(SpellData spell)
    {
        if (spell == null)
        {
            return null;
        }
        int[] need = { spell.earthCost, spell.waterCost, spell.fireCost, spell.windCost };
        List<MonoCube> payment = new List<MonoCube>();
        for (int i = 0; i < cubes.Length; i++)
        {
            // Greedy scan in board order: a cube is taken while its element is still needed. For
            // example, a cost of 2 earth and 1 fire on a board with one earth leaves need[0] at 1,
            // so the result is null.
            if (need[cubes[i].cubeSerial] > 0)
            {
                need[cubes[i].cubeSerial]--;
                payment.Add(cubes[i]);
            }
        }
        return need[0] + need[1] + need[2] + need[3] == 0 ? payment : null;
    }
}
