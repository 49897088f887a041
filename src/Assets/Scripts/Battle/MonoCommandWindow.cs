/*
 * Drives the battle command window, a single panel that shows one of three pages: the player's
 * spells, the player's active skills, or the stats of a chosen role. openWindow activates the
 * object, selects the page and slides it in from x = 720; clicks are ignored until the slide ends
 * and setWindowState switches to the update state. Each page's labels, items, scrollbar and button
 * handlers are filled lazily in Update the first time that page is shown, guarded by a per-page
 * flag. Update also resizes and moves the active page's scrollbar thumb every frame. Spell, skill
 * and close actions are passed on to MonoCubeManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonoCommandWindow : MonoBehaviour {

    /// <summary>
    /// Page identifiers, stored in windowType and compared against it by isPageOpening and every
    /// switch in Update.
    /// </summary>
    public const int TYPE_SPELL = 0;
    public const int TYPE_SKILL = 1;
    public const int TYPE_INFO = 2;

    /// <summary>
    /// While windowState is STATE_ANIMATING, onButtonClick returns at once, so no button works
    /// during a slide in or out.
    /// </summary>
    const int STATE_ANIMATING = 0;
    const int STATE_UPDATE = 1;

    public GameObject spellWindowObj;
    public GTouchScroll spellTouchScroll;
    public GameObject spellScrollBarObj;
    public UIWidget spellScrollbarBGWidget;
    public UIWidget spellScrollbarFGWidget;
    public GScrollView spellScrollView;
    public UIButton spellCloseButton;
    public UILabel spellCloseLabel;

    public GameObject skillWindowObj;
    public GTouchScroll skillTouchScroll;
    public GameObject skillScrollBarObj;
    public UIWidget skillScrollbarBGWidget;
    public UIWidget skillScrollbarFGWidget;
    public GScrollView skillScrollView;
    public UILabel skillInfoLabel;
    public UIButton skillCastButton;
    public UIButton skillCloseButton;
    public UILabel skillCastLabel;
    public UILabel skillCloseLabel;

    public GameObject infoWindowObj;
    public GTouchScroll infoTouchScroll;
    public GameObject infoScrollBarObj;
    public UIWidget infoScrollbarBGWidget;
    public UIWidget infoScrollbarFGWidget;
    public GScrollView infoScrollView;
    public UIButton infoCloseButton;
    public UILabel infoCloseLabel;

    public UILabel infoNameLabel;
    public UILabel infoHPLabel;
    public UILabel infoElementLabel;
    public UILabel infoExpLabel;
    public UILabel infoAtkLabel;
    public UILabel infoDefLabel;
    public UILabel infoSpdLabel;
    public UILabel infoHPValueLabel;
    public UILabel infoElementValueLabel;
    public UILabel infoExpValueLabel;
    public UILabel infoAtkValueLabel;
    public UILabel infoDefValueLabel;
    public UILabel infoSpdValueLabel;

    /// <summary>
    /// Per-page lazy-init flags, each set on that page's first Update. Only isInfoInit is ever
    /// cleared again, by setInfoTarget, so the info page rebuilds for each new target.
    /// </summary>
    bool isSpellInit, isSkillInit, isInfoInit;

    int windowType;
    int windowState;

    /// <summary>
    /// Scrollbar thumb height with no overscroll, computed once at page init as the visible share
    /// of the content times the track height.
    /// </summary>
    float spellScrollBarOriginHeight;
    float skillScrollBarOriginHeight;
    float infoScrollBarOriginHeight;

    RoleProperty infoTarget;

    /// <summary>
    /// Created by the first refreshSpellItems call from the scroll view's visual items. Later calls
    /// reuse each item's spellItem by index instead of allocating new ones.
    /// </summary>
    List<MonoCommandItem> spellWindowItems;

    /// <summary>
    /// Assigned on every Update, so Window stays null until this component has updated at least
    /// once while active.
    /// </summary>
    static MonoCommandWindow _window;
    public static MonoCommandWindow Window { get { return _window; } }

    public bool isOpening()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// True only when the window is visible and currently showing the given page.
    /// </summary>
    public bool isPageOpening(int type)
    {
        return gameObject.activeSelf && type == windowType;
    }

    public void openWindow(int type)
    {
        // The object is activated before anything else so the page children and the actions
        // started below run on an active object.
        gameObject.SetActive(true);
        windowType = type;
        windowState = STATE_ANIMATING;
        spellWindowObj.SetActive(windowType == TYPE_SPELL);
        skillWindowObj.SetActive(windowType == TYPE_SKILL);
        infoWindowObj.SetActive(windowType == TYPE_INFO);

        if (windowType == TYPE_SPELL)
        {
            refreshSpellItems();
        }
        // Before the skill page's first Update the skill items don't exist yet, and that init
        // calls refreshSelectSkill itself, so reopening is the only case handled here.
        if (windowType == TYPE_SKILL && isSkillInit)
        {
            refreshSelectSkill();
        }

        // Parks the window off-screen at x = 720. After a 0.01 second delay, delayMove slides it
        // in; the callback names delayMove by its string, so renaming that method breaks the call.
        transform.localPosition = new Vector3(720f, transform.localPosition.y, transform.localPosition.z);
        CocosAction.RunAction(gameObject, CCSequence.Create(
            CCDelayTime.Create(0.01f),
            CCCallFunc.Create(gameObject, "delayMove")));
    }

    void delayMove()
    {
        // Eases to x = 0 over 0.2 seconds with rate 2, then calls setWindowState with STATE_UPDATE
        // so buttons start responding.
        CocosAction.RunAction(gameObject, CCSequence.Create(
            CCEaseOut.Create(CCMoveTo.Create(gameObject, 0.2f, new Vector3(0f, transform.localPosition.y, transform.localPosition.z), CCCoordinate.Local), 2f),
            CCCallFunc.Create(gameObject, "setWindowState", STATE_UPDATE)
        ));
    }

    /// <summary>
    /// Clearing isInfoInit makes the next Update on the info page rebuild every label and the skill
    /// list for the new target.
    /// </summary>
    public void setInfoTarget(RoleProperty target)
    {
        infoTarget = target;
        isInfoInit = false;
    }

    /// <summary>
    /// Rebuilds the spell list order from each spell's current state in MonoCubeManager. Selected
    /// spells come first, then usable ones, then disabled ones. Example with keys A usable, B
    /// selected, C usable, D disabled: [A], then [B,A], then C is inserted at j=1 giving [B,C,A],
    /// then [B,C,A,D]. Usable spells therefore end up in reverse key order.
    /// </summary>
    public void refreshSpellItems()
    {
        RoleProperty player = MonoBattle.Battle.getPlayer();
        List<string> spellKeys = player.getAllSpells();

        // The spellItem objects are only allocated on the first call, before any visual items
        // exist to hold them.
        List<MonoCommandItem.SpellItem> possibles = null;
        if (spellWindowItems == null)
        {
            possibles = new List<MonoCommandItem.SpellItem>();
            for (int i = 0; i < spellKeys.Count; i++)
            {
                possibles.Add(new MonoCommandItem.SpellItem());
            }
        }

        List<MonoCommandItem.SpellItem> spells = new List<MonoCommandItem.SpellItem>();
        for (int i = 0; i < spellKeys.Count; i++)
        {
            SpellData data = GameSystem.GetSpellData(spellKeys[i]);
            MonoCommandItem.SpellItem item;

            if (spellWindowItems == null)
            {
                item = possibles[i];
            }
            else
            {
                item = spellWindowItems[i].spellItem;
            }
            item.spell = data;
            item.spellState = MonoCubeManager.Manager.checkSpellState(spellKeys[i]);

            // A state matching none of the three cases is left out of the list shown.
            switch (item.spellState)
            {
                case MonoCommandItem.SPELL_SELECTED:
                    spells.Insert(0, item);
                    break;

                case MonoCommandItem.SPELL_USABLE:
                    int j = 0;
                    // Skips past the selected block so usable items always sit right after it.
                    while (j < spells.Count && spells[j].spellState == MonoCommandItem.SPELL_SELECTED)
                    {
                        j++;
                    }
                    spells.Insert(j, item);
                    break;

                case MonoCommandItem.SPELL_DISABLE:
                    spells.Add(item);
                    break;
            }
        }
        spellScrollView.setItemData(spells.ToArray());

        // The click handler is attached once, when the visual items are first collected. Repeated
        // refreshes only swap the data behind them.
        if (spellWindowItems == null)
        {
            spellWindowItems = new List<MonoCommandItem>();
            GameObject[] localItems = spellScrollView.getVisualItems();
            for (int i = 0; i < localItems.Length; i++)
            {
                spellWindowItems.Add(localItems[i].GetComponent<MonoCommandItem>());
                UIEventListener.Get(spellWindowItems[i].btnSelectObj).onClick = onSpellItemPressed;
            }
        }
    }

    /// <summary>
    /// Finds the visual item whose select button was clicked and forwards that spell's key to
    /// MonoCubeManager. Disabled items and clicks while another page is showing do nothing.
    /// </summary>
    void onSpellItemPressed(GameObject btnObj)
    {
        if (windowType != TYPE_SPELL)
        {
            return;
        }
        for (int i = 0; i < spellWindowItems.Count; i++)
        {
            if (btnObj == spellWindowItems[i].btnSelectObj && spellWindowItems[i].spellItem.spellState != MonoCommandItem.SPELL_DISABLE)
            {
                MonoCubeManager.Manager.selectSpell(spellWindowItems[i].spellItem.spell.key);
                break;
            }
        }
    }

    void Update()
    {
        _window = this;
        switch (windowType)
        {
            case TYPE_SPELL:
                // First frame on the spell page. The scrollbar is shown only when the content is
                // taller than the touch range, for example range 400, content 1000 and track 300
                // give a thumb of 120.
                if (!isSpellInit)
                {
                    isSpellInit = true;
                    float range = spellTouchScroll.getTouchRange().height;
                    if (spellTouchScroll.scrollSize.y > range)
                    {
                        spellScrollBarObj.SetActive(true);
                        spellScrollBarOriginHeight = (range / spellTouchScroll.scrollSize.y) * spellScrollbarBGWidget.height;
                    }
                    else
                    {
                        spellScrollBarObj.SetActive(false);
                    }

                    UIEventListener.Get(spellCloseButton.gameObject).onClick = onButtonClick;
                    spellCloseLabel.text = GameSystem.GetText("TEXT_BTN_CLOSE");
                }
                break;

            case TYPE_SKILL:
                if (!isSkillInit)
                {
                    isSkillInit = true;
                    RoleProperty player = MonoBattle.Battle.getPlayer();
                    List<ActiveSkill> skills = player.getAllSkills();
                    // The prototype's toggle is set not to start active while the items are
                    // generated and is restored afterward.
                    MonoCommandItem item = skillScrollView.prototypeItem.GetComponent<MonoCommandItem>();
                    item.toggle.startsActive = false;
                    skillScrollView.setItemData(skills.ToArray());
                    item.toggle.startsActive = true;

                    float range = skillTouchScroll.getTouchRange().height;
                    if (skillTouchScroll.scrollSize.y > range)
                    {
                        skillScrollBarObj.SetActive(true);
                        skillScrollBarOriginHeight = (range / skillTouchScroll.scrollSize.y) * skillScrollbarBGWidget.height;
                    }
                    else
                    {
                        skillScrollBarObj.SetActive(false);
                    }

                    UIEventListener.Get(skillCastButton.gameObject).onClick = onButtonClick;
                    UIEventListener.Get(skillCloseButton.gameObject).onClick = onButtonClick;
                    skillCastLabel.text = GameSystem.GetText("TEXT_BTN_CAST");
                    skillCloseLabel.text = GameSystem.GetText("TEXT_BTN_CLOSE");

                    // Needs an active toggle in group 1 among the new items, because
                    // refreshSelectSkill reads it.
                    refreshSelectSkill();
                }
                break;

            case TYPE_INFO:
                if (!isInfoInit)
                {
                    isInfoInit = true;
                    // HP, attack, defence and speed are truncated to int for display; HP shows as
                    // current/max.
                    infoNameLabel.text = infoTarget.Data.Name;
                    infoHPLabel.text = GameSystem.GetText("TEXT_HP");
                    infoElementLabel.text = GameSystem.GetText("TEXT_ELEMENT");
                    infoExpLabel.text = GameSystem.GetText("TEXT_EXP");
                    infoAtkLabel.text = GameSystem.GetText("TEXT_ATTACK");
                    infoDefLabel.text = GameSystem.GetText("TEXT_DEFENCE");
                    infoSpdLabel.text = GameSystem.GetText("TEXT_SPEED");

                    infoHPValueLabel.text = ((int)infoTarget.CurrentHP).ToString() + "/" + ((int)infoTarget.MaxHP).ToString();
                    // Void is checked first; otherwise each of Earth, Water, Fire and Wind found
                    // in elementHit is appended in that order, joined by "、". For example, Earth
                    // plus Fire gives the earth text, then "、", then the fire text.
                    if (infoTarget.elementHit == Element.Void)
                    {
                        infoElementValueLabel.text = GameSystem.GetText("TEXT_ELEMENT_VOID");
                    }
                    else
                    {
                        string eleStr = string.Empty;
                        bool isExist = false;
                        if (GameSystem.ContainsElement(infoTarget.elementHit, Element.Earth))
                        {
                            eleStr += GameSystem.GetText("TEXT_ELEMENT_EARTH");
                            isExist = true;
                        }
                        if (GameSystem.ContainsElement(infoTarget.elementHit, Element.Water))
                        {
                            if (isExist)
                            {
                                eleStr += "、";
                            }
                            eleStr += GameSystem.GetText("TEXT_ELEMENT_WATER");
                            isExist = true;
                        }
                        if (GameSystem.ContainsElement(infoTarget.elementHit, Element.Fire))
                        {
                            if (isExist)
                            {
                                eleStr += "、";
                            }
                            eleStr += GameSystem.GetText("TEXT_ELEMENT_FIRE");
                            isExist = true;
                        }
                        if (GameSystem.ContainsElement(infoTarget.elementHit, Element.Wind))
                        {
                            if (isExist)
                            {
                                eleStr += "、";
                            }
                            eleStr += GameSystem.GetText("TEXT_ELEMENT_WIND");
                        }
                        infoElementValueLabel.text = eleStr;
                    }
                    infoExpValueLabel.text = infoTarget.Data.exp.ToString();
                    infoAtkValueLabel.text = ((int)infoTarget.Attack).ToString();
                    infoDefValueLabel.text = ((int)infoTarget.Defence).ToString();
                    infoSpdValueLabel.text = ((int)infoTarget.Speed).ToString();

                    infoScrollView.setItemData(infoTarget.Data.skills.ToArray());

                    float range = infoTouchScroll.getTouchRange().height;
                    if (infoTouchScroll.scrollSize.y > range)
                    {
                        infoScrollBarObj.SetActive(true);
                        infoScrollBarOriginHeight = (range / infoTouchScroll.scrollSize.y) * infoScrollbarBGWidget.height;
                    }
                    else
                    {
                        infoScrollBarObj.SetActive(false);
                    }

                    UIEventListener.Get(infoCloseButton.gameObject).onClick = onButtonClick;
                    infoCloseLabel.text = GameSystem.GetText("TEXT_BTN_CLOSE");
                }
                break;
        }
        #region 滚动条设置
        // Picks the widgets of whichever page is showing. For an unknown type scrollBarObj stays
        // null and the thumb is left alone.
        GameObject scrollBarObj = null;
        GTouchScroll touchScroll = null;
        UIWidget bgWidget = null;
        UIWidget fgWidget = null;
        float originHeight = 0f;
        switch (windowType)
        {
            case TYPE_SPELL:
                scrollBarObj = spellScrollBarObj;
                touchScroll = spellTouchScroll;
                bgWidget = spellScrollbarBGWidget;
                fgWidget = spellScrollbarFGWidget;
                originHeight = spellScrollBarOriginHeight;
                break;

            case TYPE_SKILL:
                scrollBarObj = skillScrollBarObj;
                touchScroll = skillTouchScroll;
                bgWidget = skillScrollbarBGWidget;
                fgWidget = skillScrollbarFGWidget;
                originHeight = skillScrollBarOriginHeight;
                break;

            case TYPE_INFO:
                scrollBarObj = infoScrollBarObj;
                touchScroll = infoTouchScroll;
                bgWidget = infoScrollbarBGWidget;
                fgWidget = infoScrollbarFGWidget;
                originHeight = infoScrollBarOriginHeight;
                break;
        }
        if (scrollBarObj != null && scrollBarObj.activeSelf)
        {
            // The thumb height used for offsetHeight here is last frame's, which is why
            // offsetHeight is computed again after resizing.
            float scrollY = touchScroll.getAnchorScrollY();
            float offsetHeight = bgWidget.height - fgWidget.height;
            // Overscroll past either end shrinks the thumb by the overshoot times the free track.
            // With origin 120, track 300 and scrollY -0.1: 120 - 0.1 * 180 = 102.
            if (scrollY < 0f)
            {
                fgWidget.height = (int)(originHeight - Mathf.Abs(scrollY) * offsetHeight);
            }
            else if (scrollY > 1f)
            {
                fgWidget.height = (int)(originHeight - (scrollY - 1f) * offsetHeight);
            }
            else
            {
                fgWidget.height = (int)originHeight;
            }
            offsetHeight = bgWidget.height - fgWidget.height;
            // Clamped scrollY 0 puts the thumb centre at +offset/2 and 1 at -offset/2. In the
            // example above, 0.5 * (300 - 102) = 99.
            fgWidget.transform.localPosition = new Vector3(0f, (0.5f - Mathf.Clamp01(scrollY)) * offsetHeight, 0f);
        }
        #endregion
    }

    /// <summary>
    /// All close buttons share one path; cast is the only other button handled. Both are ignored
    /// while the window is sliding.
    /// </summary>
    void onButtonClick(GameObject btnObj)
    {
        if (windowState != STATE_UPDATE)
        {
            return;
        }
        if (btnObj == spellCloseButton.gameObject || btnObj == infoCloseButton.gameObject || btnObj == skillCloseButton.gameObject)
        {
            GAudio.PlaySFX("SFX/cursor10", false);
            closeWindow();
        }
        else if (btnObj == skillCastButton.gameObject)
        {
            GAudio.PlaySFX("SFX/decision3", false);
            // Casts the skill of the active toggle in group 1, then refreshes so the cast button,
            // info text and cube selection reflect the remaining uses.
            MonoCommandItem item = UIToggle.GetActiveToggle(1).GetComponent<MonoCommandItem>();
            MonoCubeManager.Manager.onActiveSkillCast(item.targetSkill);
            refreshSelectSkill();
        }
    }

    /// <summary>
    /// Reacts only when a toggle turns on, so the matching switch-off of the previous toggle plays
    /// no sound and triggers no refresh.
    /// </summary>
    void onSkillSelect(MonoCommandItem item)
    {
        if (item.toggle.value)
        {
            GAudio.PlaySFX("SFX/cursor3", false);
            refreshSelectSkill();
        }
    }

    /// <summary>
    /// Shows the state of the skill in the active toggle of group 1 and reports the selection to
    /// MonoCubeManager. It assumes that group has an active toggle. When value_01 is zero or below,
    /// casting is disabled and the out text is shown.
    /// </summary>
    void refreshSelectSkill()
    {
        MonoCommandItem item = UIToggle.GetActiveToggle(1).GetComponent<MonoCommandItem>();
        item.refreshSkillItem();
        if (item.targetSkill.value_01 <= 0f)
        {
            skillCastButton.isEnabled = false;
            skillInfoLabel.text = GameSystem.GetText("TEXT_SKILL_OUT");
        }
        else
        {
            skillCastButton.isEnabled = true;
            // Summon and remove skills show the pick text; a resonance skill shows the exist text
            // when the player already has a buff with the same key. Any other key leaves the
            // previous text in the label.
            switch (item.targetSkill.key)
            {
                case "summon_earth":
                case "summon_water":
                case "summon_fire":
                case "summon_wind":
                    skillInfoLabel.text = GameSystem.GetText("TEXT_SKILL_PICK");
                    break;

                case "remove":
                    skillInfoLabel.text = GameSystem.GetText("TEXT_SKILL_PICK");
                    break;

                case "resonance_fire_earth":
                case "resonance_earth_wind":
                case "resonance_wind_water":
                case "resonance_water_fire":
                case "resonance_fire_wind":
                case "resonance_earth_water":
                    RoleProperty player = MonoBattle.Battle.getPlayer();
                    if (player.hasBuff(item.targetSkill.key))
                    {
                        skillInfoLabel.text = GameSystem.GetText("TEXT_SKILL_EXIST");
                    }
                    else
                    {
                        skillInfoLabel.text = GameSystem.GetText("TEXT_SKILL_USE");
                    }
                    break;
            }
        }

        MonoCubeManager.Manager.onActiveSkillSelect(item.targetSkill);

        // Stopping running actions first keeps quick successive selections from stacking slides.
        // The label then restarts from x = 720 and moves to 0 over 0.2 seconds.
        CocosAction.StopAllActions(skillInfoLabel.gameObject);
        skillInfoLabel.transform.localPosition = new Vector3(720f, 0f, 0f);
        CocosAction.RunAction(skillInfoLabel.gameObject, CCMoveTo.Create(skillInfoLabel.gameObject, 0.2f, Vector3.zero, CCCoordinate.Local));
    }

    /// <summary>
    /// Run by name at the end of the slide-in started by delayMove.
    /// </summary>
    void setWindowState(int state)
    {
        this.windowState = state;
    }

    /// <summary>
    /// Notifies MonoCubeManager with the page being closed, blocks buttons by returning to the
    /// animating state, slides out to x = 720 over 0.2 seconds, then deactivates the object. The
    /// page flags are kept, so reopening a page skips its init except the info page after a new
    /// target.
    /// </summary>
    void closeWindow()
    {
        MonoCubeManager.Manager.onCommandWindowClose(this.windowType);
        this.windowState = STATE_ANIMATING;
        CocosAction.RunAction(gameObject, CCSequence.Create(
            CCEaseOut.Create(CCMoveTo.Create(gameObject, 0.2f, new Vector3(720f, transform.localPosition.y, transform.localPosition.z), CCCoordinate.Local), 2f),
            CCSetActive.Create(gameObject, false)));
    }
}
