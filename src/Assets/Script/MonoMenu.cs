/*
 * Runs the main menu scene: fades in from a full-screen cover, builds a bottom row of three
 * function tabs that switch between level pages, and shows the player's level, experience and
 * stats. A state value routes Update to tab handling or to dismissing a tutorial overlay, and
 * timed action sequences switch that state between phases. After the opening fade, the menu may
 * show a talent or difficulty tutorial once, recorded in the save data's tutorial flags. nextScene
 * fades to an opaque cover before the scene is loaded. A static reference to the instance is set
 * in Start so other code can reach it through Menu.
 */
using UnityEngine;

public class MonoMenu : MonoBehaviour {

    /// <summary>
    /// Input is ignored during fades and in the delay after a tutorial appears.
    /// </summary>
    private const int STATE_ANIMATING = 0;
    private const int STATE_MENU = 1;
    private const int STATE_TUTORIAL = 2;


    public MenuFunctionItem functionItemPrototype;
    public PageLevel[] menuPages;
    public GameObject touchMaskObj;
    public UISprite fullscreenSprite;
    public MonoPopup monoPopup;
    public UILabel lvLabel;
    public UILabel expLabel;
    public UILabel hpLabel;
    public UILabel atkLabel;
    public UILabel defLabel;
    public UILabel spdLabel;
    public UILabel lvValueLabel;
    public UILabel expValueLabel;
    public UISprite expValueSprite;
    public UILabel hpValueLabel;
    public UILabel atkValueLabel;
    public UILabel defValueLabel;
    public UILabel spdValueLabel;
    public UIWidget tutorialRootWidget;
    public GTouch tutorialTouch;
    public GameObject tutorialTalent01Obj;
    public GameObject tutorialTalent02Obj;
    public GameObject tutorialDifficultyObj;
    public UILabel tutorialTalent01Label;
    public UILabel tutorialTalent02Label;
    public UILabel tutorialDifficultyLabel;

    private MenuFunctionItem[] functionItems;

    /// <summary>
    /// Set in Start, so Menu returns null before this scene's Start has run.
    /// </summary>
    private static MonoMenu _menu;
    private int menuState;
    private CCFiniteTimeAction tutorialTouchAction;

    public static MonoMenu Menu()
    {
        return _menu;
    }

    /// <summary>
    /// Fades the full-screen sprite from 0 to 1 over 0.4 s, then onScreenFadeEnd loads the scene,
    /// so the switch happens behind an opaque cover.
    /// </summary>
    public void nextScene(string scene)
    {
        fullscreenSprite.gameObject.SetActive(true);
        fullscreenSprite.alpha = 0;
        CocosAction.RunAction(gameObject,
            CCSequence.Create(
                CCNGUIAlphaTo.Create(0.4f, fullscreenSprite, 0, 1),
                CCCallFunc.Create(gameObject, "onScreenFadeEnd", scene)
            )
        );
    }

    private void onScreenFadeEnd(string scene)
    {
        GameSystem.LoadScene(scene);
    }

    private void setMenuState(int state)
    {
        this.menuState = state;
    }

    /// <summary>
    /// Shows tutorial overlay 5, 6 or 7 and builds the action to run when the player taps to
    /// dismiss it. Other indices still show the root overlay, but no sub-panel.
    /// </summary>
    public void playTutorial(int index, CCCallFunc callback)
    {
        tutorialRootWidget.gameObject.SetActive(true);
        menuState = STATE_ANIMATING;

        tutorialRootWidget.alpha = 0;
        // Taps only count after the 0.4 s fade-in plus a 1 s delay, when the state becomes
        // TUTORIAL.
        CocosAction.RunAction(tutorialRootWidget.gameObject,
            CCSequence.Create(
                CCNGUIAlphaTo.Create(0.4f, tutorialRootWidget, 0, 1),
                CCDelayTime.Create(1),
                CCCallFunc.Create(gameObject, "setMenuState", STATE_TUTORIAL)
            )
        );

        // Each known case wraps the given callback in a sequence that hides its own panel first.
        // Update runs the result after fading the overlay out.
        tutorialTouchAction = callback;
        switch (index)
        {
            case 5: // tutorial_talent_01
                tutorialTalent01Obj.SetActive(true);
                tutorialTouchAction = CCSequence.Create(
                    CCSetActive.Create(tutorialTalent01Obj, false),
                    tutorialTouchAction
                );
                break;
            case 6: // tutorial_talent_02
                tutorialTalent02Obj.SetActive(true);
                tutorialTouchAction = CCSequence.Create(
                    CCSetActive.Create(tutorialTalent02Obj, false),
                    tutorialTouchAction
                );
                break;
            case 7: // tutorial_difficulty
                tutorialDifficultyObj.SetActive(true);
                tutorialTouchAction = CCSequence.Create(
                    CCSetActive.Create(tutorialDifficultyObj, false),
                    tutorialTouchAction
                );
                break;
        }
    }

    /// <summary>
    /// Works out experience within the current level. For example, with TalentExp 150, level start
    /// 100 and next level 250, the label shows "50/150" and the bar is filled to about 0.33. A
    /// non-positive span means the top level, shown as "Max" with a full bar.
    /// </summary>
    public void refreshPlayerInfo()
    {
        RoleProperty player = GameSystem.CurrentData.player;

        int lv = GameSystem.GetLevel(player.TalentExp);
        lvValueLabel.text = lv.ToString();
        int currentExp = GameSystem.GetCurrentAllExp(lv);
        int nextExp = GameSystem.GetNextAllExp(lv) - currentExp;
        int currentExpIsNow = player.TalentExp - currentExp;

        expValueLabel.text = nextExp <= 0 ? "Max" : currentExpIsNow + "/" + nextExp;
        expValueSprite.fillAmount = nextExp <= 0 ? 1 : (float)currentExpIsNow / nextExp;
        hpValueLabel.text = ((int)player.MaxHP).ToString();
        atkValueLabel.text = ((int)player.Attack).ToString();
        defValueLabel.text = ((int)player.Defence).ToString();
        spdValueLabel.text = ((int)player.Speed).ToString();

        // The talent tab, index 1, shows a badge with the number of unspent talents; the badge is
        // hidden when none are left.
        int availableTalent = GameSystem.CurrentData.totalTalent - player.talents.Count;
        if (availableTalent <= 0) {
            functionItems[1].countObj.SetActive(false);
        } else {
            functionItems[1].countObj.SetActive(true);
            functionItems[1].countLabel.text = availableTalent.ToString();
        }
    }

	void Start () {
        // Start does the scene setup: it sets the singleton, resets the player, builds the tabs
        // and labels, then begins the fade-in. refreshPlayerInfo depends on functionItems, so it
        // runs only after the tab loop.
        GameSystem.Sys().develop = false;

        _menu = this;
        monoPopup.init();
        GameSystem.CurrentData.player.reset();

        // Menu Function item init
        string[] funcNames = new string[] { "TEXT_PAGE_STAGE", "TEXT_PAGE_TALENT", "TEXT_PAGE_SYSTEM" };
        functionItems = new MenuFunctionItem[funcNames.Length];
        // Splits the UI root's manual width evenly between the three tabs. For example, a width of
        // 720 gives 240 per tab.
        int itemWidth = UIRoot.list[0].manualWidth / functionItems.Length;
        for (int i = 0; i < functionItems.Length; i++)
        {
            if (i == 0) {
                functionItems[i] = functionItemPrototype;
            } else {
                GameObject newObj = Instantiate(functionItemPrototype.gameObject);
                newObj.transform.SetParent(functionItemPrototype.transform.parent);
                newObj.transform.localScale = functionItemPrototype.transform.localScale;
                functionItems[i] = newObj.GetComponent<MenuFunctionItem>();
            }

            functionItems[i].itemFocusObj.SetActive(i == 0);
            // The talent tab gets a mask while the save has no talents; Update also rejects
            // presses on it in that case.
            functionItems[i].itemMaskObj.SetActive(i == 1 && !(GameSystem.CurrentData.totalTalent > 0));
            functionItems[i].rootWidget.width = itemWidth;
            functionItems[i].countObj.SetActive(false);
            // Centres the row on the parent. With three items, the offsets are -1, 0 and +1
            // widths, so a width of 240 gives x = -240, 0 and 240.
            functionItems[i].transform.localPosition = new Vector3((i - 0.5f * (functionItems.Length - 1)) * itemWidth, 0, 0);
            functionItems[i].itemLabel.text = GameSystem.GetText(funcNames[i]);
        }

        // Player info init
        lvLabel.text = GameSystem.GetText("TEXT_LEVEL");
        expLabel.text = GameSystem.GetText("TEXT_EXP");
        hpLabel.text = GameSystem.GetText("TEXT_HP");
        atkLabel.text = GameSystem.GetText("TEXT_ATTACK");
        defLabel.text = GameSystem.GetText("TEXT_DEFENCE");
        spdLabel.text = GameSystem.GetText("TEXT_SPEED");

        refreshPlayerInfo();

        // Tutorial init
        tutorialTalent01Obj.SetActive(false);
        tutorialTalent02Obj.SetActive(false);
        tutorialDifficultyObj.SetActive(false);
        tutorialTalent01Label.text = GameSystem.GetText("TEXT_TUTORIAL_TALENT_01");
        tutorialTalent02Label.text = GameSystem.GetText("TEXT_TUTORIAL_TALENT_02");
        tutorialDifficultyLabel.text = GameSystem.GetText("TEXT_TUTORIAL_DIFFICULTY");

        // Input stays off until onMenuStartEnd decides between a tutorial and normal menu use.
        menuState = STATE_ANIMATING;

        GAudio.PlayBGM("BGM/冒険のはじまり");
        PageLevel.InitPage(menuPages, 0);
        PageLevel.ChangePage(menuPages[0]);

        // The touch mask blocks input under the fade; onMenuStartEnd removes it.
        touchMaskObj.SetActive(true);
        fullscreenSprite.gameObject.SetActive(true);
        fullscreenSprite.alpha = 1;
        CocosAction.RunAction(gameObject,
            CCSequence.Create(
                CCNGUIAlphaTo.Create(0.4f, fullscreenSprite, 1, 0),
                CCSetActive.Create(fullscreenSprite.gameObject, false),
                CCCallFunc.Create(gameObject, "onMenuStartEnd", null)
            )
        );
	}

    /// <summary>
    /// Shows at most one tutorial per entry, talent first, and sets its flag before playing it so
    /// it is not shown again. With no tutorial due, the menu accepts input at once.
    /// </summary>
    void onMenuStartEnd()
    {
        touchMaskObj.SetActive(false);
        if (GameSystem.CurrentData.totalTalent > 0 && !GameSystem.CurrentData.tutorialFlags[5]) {
            GameSystem.CurrentData.tutorialFlags[5] = true;
            playTutorial(5, null);
        } else if (GameSystem.CurrentData.difficultyHardFlag && !GameSystem.IsDifficultyHardLocked() && !GameSystem.CurrentData.tutorialFlags[7]) {
            GameSystem.CurrentData.tutorialFlags[7] = true;
            playTutorial(7, null);
        } else {
            menuState = STATE_MENU;
        }
    }

	void Update ()
    {
        switch (menuState)
        {
            case STATE_TUTORIAL:
                // A press starts the fade-out and moves to ANIMATING, so further presses do
                // nothing. The menu state is set before tutorialTouchAction runs.
                if(tutorialTouch.getState() == GTouch.TOUCH_PRESS) {
                    menuState = STATE_ANIMATING;
                    CocosAction.RunAction(tutorialRootWidget.gameObject,
                        CCSequence.Create(
                            CCNGUIAlphaTo.Create(0.4f, tutorialRootWidget, 1, 0),
                            CCSetActive.Create(tutorialRootWidget.gameObject, false),
                            CCCallFunc.Create(gameObject, "setMenuState", STATE_MENU),
                            tutorialTouchAction
                        )
                    );
                }
                break;
            case STATE_MENU:
                bool isAnimating = false;
                // Tab changes are refused while any page is animating. menuPages is indexed by tab
                // number, so it must have at least as many entries as there are tabs.
                for (int i = 0; i < functionItems.Length; i++) {
                    if (menuPages[i].isPageAnimating()) {
                        isAnimating = true;
                        break;
                    }
                }
                for (int i = 0; i < functionItems.Length; i++)
                {
                    // A press only counts when the tab is not already focused, no page is
                    // animating, and it is not the talent tab while no talents exist.
                    if (functionItems[i].itemTouch.getState() == GTouch.TOUCH_PRESS && !functionItems[i].itemFocusObj.activeSelf && !isAnimating &&
                        !(i == 1 && GameSystem.CurrentData.totalTalent <= 0))
                    {
                        // Moves the focus marker to the pressed tab only, then switches page;
                        // break handles one press per frame.
                        for (int j = 0; j < functionItems.Length; j++) {
                            functionItems[j].itemFocusObj.SetActive(i == j);
                        }
                        GAudio.PlaySFX("SFX/cursor3", false);
                        PageLevel.ChangePage(menuPages[i]);
                        break;
                    }
                }
                break;
        }
    }
}
