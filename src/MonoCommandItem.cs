/*
 * Fills one row of a GScrollView list for the battle command window, in one of three layouts
 * chosen by itemType. The layouts are a castable spell with its element costs, an active skill
 * with its remaining uses, or read-only info about a role's skill with its trigger condition and
 * cooldown. The scroll view positions rows through the height and top-y overrides, and each layout
 * sets rootWidget.height from where its description label ends. Skill rows register onSkillSelect
 * on MonoCommandWindow.Window for their toggle.
 */
using UnityEngine;

public class MonoCommandItem : GScrollView.MonoVisualItem
{
    public enum Type
    {
        Spell, Skill, Info,
    }

    /// <summary>
    /// Values of SpellItem.spellState: disabled shows disabelObj and selected shows focusObj.
    /// </summary>
    public const int SPELL_USABLE = 0;
    public const int SPELL_SELECTED = 1;
    public const int SPELL_DISABLE = 2;

    public Type itemType;
    public UIWidget rootWidget;
    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public GameObject[] cubeObjs;
    public UILabel[] cubeCostLabels;

    public GameObject disabelObj;
    public GameObject focusObj;
    public GameObject btnSelectObj;
    public UIToggle toggle;
    public UILabel remainUseLabel;

    public UILabel conditionLabel;
    public UILabel cooldownLabel;

    [HideInInspector]
    public SpellItem spellItem;

    [HideInInspector]
    public ActiveSkill targetSkill;

    public override float getItemLocalHeight()
    {
        // The row height for the scroll view comes from rootWidget, which setItemData resizes.
        return rootWidget.height;
    }

    public override float getItemLocalTopY()
    {
        // The local y is treated as the row's top edge.
        return transform.localPosition.y;
    }

    public override void setItemLocalTopY(float y)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
    }

    public override void setItemData(object data)
    {
        // data must be the type that matches itemType, namely SpellItem, ActiveSkill or
        // RoleData.Skill; otherwise the cast throws.
        switch (itemType)
        {
            case Type.Spell:
                spellItem = (SpellItem)data;
                nameLabel.text = spellItem.spell.Name;
                descriptionLabel.text = spellItem.spell.getDescription(MonoBattle.Battle.getPlayer());
                disabelObj.SetActive(spellItem.spellState == SPELL_DISABLE);
                focusObj.SetActive(spellItem.spellState == SPELL_SELECTED);
                // The description sits below the row top at a negative y, so minus y, plus its
                // height, plus 10 of padding spans to its bottom: y -60 and height 80 give 150.
                rootWidget.height = (int)(-descriptionLabel.transform.localPosition.y + descriptionLabel.height + 10);

                int count = 0;
                // Costs are read by index: 0 earth, 1 water, 2 fire, 3 wind. At least four cubes
                // are needed; any extra cubes get cost 0 and are hidden.
                for (int i = cubeObjs.Length - 1; i >= 0; i--)
                {
                    int cost = 0;
                    switch (i)
                    {
                        case 0: cost = spellItem.spell.earthCost; break;
                        case 1: cost = spellItem.spell.waterCost; break;
                        case 2: cost = spellItem.spell.fireCost; break;
                        case 3: cost = spellItem.spell.windCost; break;
                    }

                    if (cost <= 0) cubeObjs[i].SetActive(false);
                    else
                    {
                        cubeObjs[i].SetActive(true);
                        // Visible cubes pack leftward from cube 3's spot, 65 apart. Example: wind
                        // 3, fire 1, water 0 and earth 2 put wind at cube 3's x, fire 65 to the
                        // left and earth 130 to the left, with water hidden. Cube 3 only ever
                        // moves by zero, so its position stays a fixed anchor.
                        cubeObjs[i].transform.localPosition = cubeObjs[3].transform.localPosition + new Vector3(count * -65, 0, 0);
                        ++count;
                        cubeCostLabels[i].text = cost.ToString();
                    }
                }
                break;
            case Type.Skill:
                targetSkill = (ActiveSkill)data;
                refreshSkillItem();
                break;
            case Type.Info:
                RoleData.Skill roleskill = (RoleData.Skill)data;
                SpellData spell = GameSystem.GetSpellData(roleskill.key);
                nameLabel.text = spell.Name;
                descriptionLabel.text = spell.getDescription(null);

                string spellCondition = string.Empty;
                switch (roleskill.conditionTarget)
                {
                    case "self":
                        // Full-range HP bounds, or a non-positive priority, give the plain self
                        // text. An upper bound alone gives SELF_02 with the bound as a percent, so
                        // 0.3 shows 30. Both bounds give SELF_03. A lower bound with no upper
                        // bound matches no branch and leaves the text empty.
                        if (roleskill.priority <= 0 || (roleskill.conditionHPGrater <= 0 && roleskill.conditionHPLess >= 1))
                            spellCondition = GameSystem.GetText("TEXT_SKILL_SELF_01");
                        else if (roleskill.conditionHPGrater <= 0 && roleskill.conditionHPLess < 1)
                        {
                            spellCondition = GameSystem.GetText("TEXT_SKILL_SELF_02");
                            spellCondition = spellCondition.Replace("[x]", ((int)(roleskill.conditionHPLess * 100)).ToString());
                        }
                        else if (roleskill.conditionHPGrater > 0 && roleskill.conditionHPLess < 1)
                        {
                            spellCondition = GameSystem.GetText("TEXT_SKILL_SELF_03");
                            spellCondition = spellCondition.Replace("[x]", ((int)(roleskill.conditionHPGrater * 100)).ToString());
                            spellCondition = spellCondition.Replace("[y]", ((int)(roleskill.conditionHPLess * 100)).ToString());
                        }
                        break;
                    case "another":
                        // Above zero, the HP limit is shown as a percent; otherwise the second
                        // text is used.
                        if (roleskill.conditionHPLess > 0)
                        {
                            spellCondition = GameSystem.GetText("TEXT_SKILL_ANOTHER_01");
                            spellCondition = spellCondition.Replace("[x]", ((int)(roleskill.conditionHPLess * 100)).ToString());
                        }
                        else if (roleskill.conditionHPLess <= 0)
                        {
                            spellCondition = GameSystem.GetText("TEXT_SKILL_ANOTHER_02");
                        }
                        break;
                    case "player":
                        // 玩家不需要这些提示
                        break;
                }
                // The text is wrapped in NGUI color markup even when empty, as it is for player
                // skills.
                conditionLabel.text = "[EEFF58]" + spellCondition + "[-]";

                string spellCooldown = string.Empty;
                if (roleskill.cooldown <= 0)
                {
                    spellCooldown = GameSystem.GetText("TEXT_SKILL_COOLDOWN_01");
                }
                else
                {
                    spellCooldown = GameSystem.GetText("TEXT_SKILL_COOLDOWN_02");
                    spellCooldown = spellCooldown.Replace("[x]", roleskill.cooldown.ToString());
                }
                cooldownLabel.text = "[58FFE3]" + spellCooldown + "[-]";

                // Uses the same height rule as for spells, with the absolute y.
                rootWidget.height = (int)(Mathf.Abs(descriptionLabel.transform.localPosition.y) + descriptionLabel.height + 10);
                break;
        }
    }

    public void refreshSkillItem()
    {
        TalentData talent = GameSystem.GetTalentData(targetSkill.key);
        nameLabel.text = talent.Name;
        descriptionLabel.text = talent.SkillDescription;
        remainUseLabel.text = GameSystem.GetText("TEXT_SKILL_REMAIN").Replace("[value]", ((int)targetSkill.value_01).ToString());
        // Binds by method name to onSkillSelect on the command window, passing this row as its
        // first parameter whenever the toggle changes.
        EventDelegate delegateTo = new EventDelegate(MonoCommandWindow.Window, "onSkillSelect");
        delegateTo.parameters[0].obj = this;
        EventDelegate.Add(toggle.onChange, delegateTo);
        rootWidget.height = (int)(-descriptionLabel.transform.localPosition.y + descriptionLabel.height + 10);
    }

    public class SpellItem
    {
        /// <summary>
        /// Holds one of the SPELL_ constants.
        /// </summary>
        public int spellState;
        public SpellData spell;
    }
}
