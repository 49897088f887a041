/*
 * Data classes for spells, talents, stages and roles, plus the runtime buff record. Localized text
 * is held in zhtw and enus fields and chosen on each read by GameSystem.Language, where 0 picks
 * zhtw and any other value picks enus. ActiveSkill and BuffProperty copy value_01 to value_03 from
 * GameSystem's talent or spell data when they are constructed.
 */
using UnityEngine;
using System.Collections.Generic;

#region System Struct

public class SpellData {
    public string key;
    public int earthCost;
    public int waterCost;
    public int fireCost;
    public int windCost;
    public float value_01;
    public float value_02;
    public float value_03;

    public string name_zhtw;
    public string secondName_zhtw;
    public string description_zhtw;
    public string insert_zhtw;
    public string replace_zhtw;

    public string name_enus;
    public string secondName_enus;
    public string description_enus;
    public string insert_enus;
    public string replace_enus;

    public string Name {
        get {
            return GameSystem.Language == 0 ? name_zhtw : name_enus;
        }
    }
    public string SecondName {
        get {
            return GameSystem.Language == 0 ? secondName_zhtw : secondName_enus;
        }
    }

    /// <summary>
    /// Builds the spell text for the current language. The talent-specific insert and replace texts
    /// are used only when master is non-null and has a talent keyed like this spell; otherwise both
    /// stay empty.
    /// </summary>
    public string getDescription(RoleProperty master)
    {
        string insert = string.Empty;
        string replace = string.Empty;

        bool talented = master == null ? false : master.hasTalent(key);
        if (talented == true) {
            insert = GameSystem.Language == 0 ? insert_zhtw : insert_enus;
            replace = GameSystem.Language == 0 ? replace_zhtw : replace_enus;
        }
        string desc = GameSystem.Language == 0 ? description_zhtw : description_enus;
        // Without a talent, insert is empty, so every [insert] marker simply vanishes.
        desc = desc.Replace("[insert]", insert);

        var startTag = "[replace]";
        var endTag = "[/replace]";

        // Example: "Hit [insert]foe[replace]once[/replace]" with talent insert "X" and replace
        // "twice" becomes "Hit Xfoetwice"; without the talent it becomes "Hit foeonce".
        if (talented == true) {
            var startIndex = desc.IndexOf(startTag);
            if (startIndex != -1) {
                var endIndex = desc.IndexOf(endTag);
                // The span runs from the first start tag through the end of the first end tag, and
                // Replace then swaps every identical occurrence of that span.
                var oldText = desc.Substring(startIndex, endIndex - startIndex + endTag.Length);
                desc = desc.Replace(oldText, replace);
            }
        }
        else {
            // replace is empty on this path, so only the tags are removed and the text between
            // them is kept.
            desc = desc.Replace(startTag, replace);
            desc = desc.Replace(endTag, replace);
        }
        return desc;
    }
}

public class TalentLinkData
{
    public string key;
    public string effectKey;
    public string[] links;
}

public class TalentData
{
    public string key;
    public float value_01;
    public float value_02;
    public float value_03;

    public string name_zhtw;
    public string description_zhtw;
    public string skillDescription_zhtw;

    public string name_enus;
    public string description_enus;
    public string skillDescription_enus;

    public string Name {
        get {
            return GameSystem.Language == 0 ? name_zhtw : name_enus;
        }
    }
    public string Description {
        get {
            return GameSystem.Language == 0 ? description_zhtw : description_enus;
        }
    }
    public string SkillDescription {
        get {
            return GameSystem.Language == 0 ? skillDescription_zhtw : skillDescription_enus;
        }
    }
}

public class ActiveSkill
{
    public string key;
    public float value_01;
    public float value_02;
    public float value_03;

    public ActiveSkill(string key)
    {
        this.key = key;
        // The values come from talent data, not spell data, for the given key.
        var t = GameSystem.GetTalentData(key);
        this.value_01 = t.value_01;
        this.value_02 = t.value_02;
        this.value_03 = t.value_03;
    }
}

public class StageData
{
    public string rewardSpell;
    public int[] normalMonsters;
    public int[] hardMonsters;

    public string name_zhtw;
    public string name_enus;

    public string Name {
        get {
            return GameSystem.Language == 0 ? name_zhtw : name_enus;
        }
    }
}

public class RoleData
{
    // Base

    public int serial;
    public string module;
    public string name_zhtw;
    public string name_enus;

    public string Name {
        get {
            return GameSystem.Language == 0 ? name_zhtw : name_enus;
        }
    }

    public Element element;
    public float hp;
    public float atk;
    public float def;
    public float spd;
    public int exp;

    // Skill
    public List<Skill> skills;

    /// <summary>
    /// A linear search that returns the first skill with a matching key, or null when none matches.
    /// </summary>
    public Skill getSkill(string key)
    {
        for (int i = 0; i < skills.Count; i++) {
            if (skills[i].key == key) {
                return skills[i];
            }
        }
        return null;
    }

    public class Skill {
        public string key;
        public int cooldown;
        public string conditionTarget;
        public float conditionHPGrater;
        public float conditionHPLess;
        public int priority;
    }
}

#endregion System Struct

#region Runtime Struct

public class BuffProperty
{
    public string key;
    public int turns;

    public float value_01;
    public float value_02;
    public float value_03;

    public bool flag;
    public string[] strValues;

    public RoleProperty caster;

    public BuffProperty()
    {
    }

    /// <summary>
    /// With no target, the values always come from spell data.
    /// </summary>
    public BuffProperty(string spellKey) : this(null, spellKey)
    {
    }

    /// <summary>
    /// The buff starts at one turn. If target has a talent with the same key, the talent's three
    /// values are used; otherwise the spell's values are used.
    /// </summary>
    public BuffProperty(RoleProperty target, string spellKey)
    {
        this.key = spellKey;
        this.turns = 1;

        if (target != null && target.hasTalent(spellKey) == true) {
            var talentData = GameSystem.GetTalentData(spellKey);
            value_01 = talentData.value_01;
            value_02 = talentData.value_02;
            value_03 = talentData.value_03;
        }
        else {
            var spell = GameSystem.GetSpellData(spellKey);
            value_01 = spell.value_01;
            value_02 = spell.value_02;
            value_03 = spell.value_03;
        }
    }
}
#endregion Runtime Struct
