/*
 * Runs the title screen. Start builds the menu rows and save-slot rows, fills in the option and
 * staff labels, then plays an intro sequence whose last step calls changePage(PAGE_SELECTION).
 * homePage holds the current page and also works as an input lock: while it is PAGE_ANIMATING, the
 * click handlers and the per-page input in Update do nothing. A page change runs out and then in:
 * pageAnimateOut stores the target in pageTemp, its end callback calls pageAnimateIn, and that
 * method's end callback copies pageTemp into homePage. Continuing, starting or loading a game
 * fills the GameSystem save data, fades the screen and loads the "Menu" scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonoHome : MonoBehaviour 
{
	/// <summary>
	/// Page ids stored in homePage. PAGE_ANIMATING is a busy state rather than a page, and
	/// changePage and pageAnimateIn ignore it as a target.
	/// </summary>
	public const int	PAGE_ANIMATING	= 0;
	public const int 	PAGE_SELECTION 	= 1;
	public const int 	PAGE_LOAD_DATA	= 2;
	public const int	PAGE_OPTION		= 3;
	public const int	PAGE_STAFF		= 4;

	/// <summary>
	/// Menu key compared in onSelectionButtonClicked. Unlike every other key, it is shown as the
	/// label text directly rather than looked up through GameSystem.GetText.
	/// </summary>
	private const string TEXT_TEST_GAME = "後期測試";
	
	public MonoPopup	monoPopup;
	
	public GameObject pageSelectionObj;
	public GameObject pageLoadDataObj;
	public GameObject pageSettingObj;
	public GameObject pageStaffObj;

	public MonoMenuItem selectItemPrototype;
	
	public MonoSaveDataItem saveDataItemPrototype;

	public GameObject backButtonObj;
	public UILabel backButtonLabel;

	public UISprite fullscreenSprite;
	public UIWidget selectionWidget;
	public UIWidget logoWidget;
	public GameObject logoPositionObj;

	public Camera worldCamera;
	public GameObject worldObj;

	public UIWidget optionMusicWidget;
	public UIWidget optionSoundWidget;
	public UIWidget optionLoginHintWidget;
	public UIWidget optionLanguageWidget;
	public UILabel optionMusicLabel;
	public UILabel optionSoundLabel;
	public UILabel optionLanguageLabel;
	public MonoVolume optionMusicVolume;
	public MonoVolume optionSoundVolume;
	public UILabel optionMusicVolumeLabel;
	public UILabel optionSoundVolumeLabel;
	public GTouch optionSoundTouch;
	public GTouch optionLoginHintTouch;
	public GameObject optionLoginHintCheckObj;
	public UILabel optionLoginHintLabel;

	public GTouchScroll staffScroll;
	public UIPanel staffClipPanel;
	public UILabel staffDesignLabel;
	public UILabel staffProgramLabel;
	public UILabel staffArtLabel;
	public UILabel staffMusicLabel;
	public UILabel staffSoundLabel;
	public UILabel staffSpecialLabel;
	public UILabel staffSpecialValueLabel;
	
	/// <summary>
	/// Current page, or PAGE_ANIMATING while a transition or confirmation popup is pending. The
	/// click handlers and Update check it before acting.
	/// </summary>
	private int homePage = PAGE_ANIMATING;
	/// <summary>
	/// Target page carried from the exit animation's callback to the enter animation's callback.
	/// </summary>
	private int pageTemp;
	
	private MonoMenuItem[] selectItems;
	private MonoSaveDataItem[] saveDataItems;
	/// <summary>
	/// Slot chosen in onLoadButtonClicked. onLoadCheck reads it once the popup is answered.
	/// </summary>
	private MonoSaveDataItem tempSaveDataItem;
	
	private static Dictionary<string, int> hh;
	
	private void Start()
	{
		monoPopup.init();
		
		// The background object is registered with GameSystem and kept across scene loads, so it
		// still exists after the switch to Menu.
		GameSystem.Sys().worldBackgroundObj = worldObj;
		
		Object.DontDestroyOnLoad(GameSystem.Sys().worldBackgroundObj);
		
		// Menu entries in display order. Continue is added only when an autosave exists, and shop
		// only when CONST.FUNCTION_IAB is set, so there are four to six rows.
		List<string> selectionStrings = new List<string>();
		if(GameSystem.AutoSaveData != null) selectionStrings.Add("TEXT_CONTINUE_GAME");
		selectionStrings.Add("TEXT_NEW_GAME");
		selectionStrings.Add("TEXT_LOAD_GAME");
		selectionStrings.Add("TEXT_OPTION");
		if(CONST.FUNCTION_IAB) selectionStrings.Add("TEXT_SHOP");
		selectionStrings.Add("TEXT_STAFF");
		
		selectItems = new MonoMenuItem[selectionStrings.Count];
		
		selectionWidget.ResetAndUpdateAnchors();
		// Gap between rows is the height left after stacking every item, spread over the gaps and
		// clamped at 0 on overflow. The operands are ints, so the division truncates. E.g. widget
		// 500, four items of 90: (500-360)/3 = 46.
		float interval = (Mathf.Max(selectionWidget.height - selectItemPrototype.itemWidget.height * selectItems.Length, 0))/(selectItems.Length - 1);
		float heightRecord = 0;
		// Rows stack downward from y=0. Each center sits half its height below the running cursor,
		// then the cursor moves past the other half plus the gap. Heights 80, gap 60 give centers
		// -40, -180, -320.
		for(int ti = 0; ti < selectItems.Length; ti++)
		{
			// The prototype itself becomes the first row. Clones take its parent and scale so they
			// lay out in the same space.
			if(ti == 0) selectItems[ti] = selectItemPrototype;
			else
			{
				GameObject go = Instantiate(selectItemPrototype.gameObject);
				go.transform.SetParent(selectItemPrototype.transform.parent);
				go.transform.localScale = selectItemPrototype.transform.localScale;
				selectItems[ti] = go.GetComponent<MonoMenuItem>();
			}
			selectItems[ti].nameKey = selectionStrings[ti];
			selectItems[ti].nameLabel.text = selectionStrings[ti] == TEXT_TEST_GAME ? TEXT_TEST_GAME : GameSystem.GetText(selectionStrings[ti]);
			// Every row shares one handler, which finds the row by comparing button objects and
			// then switches on nameKey.
			UIEventListener.Get(selectItems[ti].itemButton.gameObject).onClick = onSelectionButtonClicked;
			
			heightRecord -= selectItems[ti].itemWidget.height * 0.5f;
			selectItems[ti].transform.localPosition = new Vector3(0, heightRecord, 0);
			heightRecord -= selectItems[ti].itemWidget.height * 0.5f;
			heightRecord -= interval;
		}
		
		// Three save slots with a fixed 25-unit gap, using the same stacking as the menu.
		// itemIndex later picks the save passed to GameSystem.GetSaveData.
		saveDataItems = new MonoSaveDataItem[3];
		interval = 25;
		heightRecord = 0;
		for(int ti = 0; ti < saveDataItems.Length; ti++)
		{
			if(ti == 0) saveDataItems[ti] = saveDataItemPrototype;
			else
			{
				GameObject go = Instantiate(saveDataItemPrototype.gameObject);
				go.transform.SetParent(saveDataItemPrototype.transform.parent);
				go.transform.localScale = saveDataItemPrototype.transform.localScale;
				saveDataItems[ti] = go.GetComponent<MonoSaveDataItem>();
			}
			
			saveDataItems[ti].itemIndex = ti;
			UIEventListener.Get(saveDataItems[ti].itemButton.gameObject).onClick = onLoadButtonClicked;
			
			heightRecord -= saveDataItems[ti].rootWidget.height * 0.5f;
			saveDataItems[ti].transform.localPosition = new Vector3(0, heightRecord, 0);
			heightRecord -= saveDataItems[ti].rootWidget.height * 0.5f;
			heightRecord -= interval;
		}
		
		
		// The back button stays hidden until a sub-page animates it in.
		UIEventListener.Get(backButtonObj).onClick = onButtonClicked;
		backButtonLabel.text = GameSystem.GetText("TEXT_BTN_BACK");
		backButtonObj.SetActive(false);
		
		optionMusicLabel.text = GameSystem.GetText("TEXT_MUSIC_VOLUME");
		optionSoundLabel.text = GameSystem.GetText("TEXT_SOUND_VOLUME");
		optionLoginHintLabel.text = GameSystem.GetText("TEXT_DONT_HINT");
		optionLanguageLabel.text = GameSystem.GetText("TEXT_LANGUAGE");
		
		// Sliders start from the current audio volumes. While the options page is idle, Update
		// writes their positions back every frame.
		setVolumeValue(optionMusicVolume, optionMusicVolumeLabel, GAudio.GetBGMVolume());
		setVolumeValue(optionSoundVolume, optionSoundVolumeLabel, GAudio.GetSFXVolume());
		
		optionLoginHintCheckObj.SetActive(GameSystem.Sys().loginDontHintFlag);

		
		// Option rows are spread evenly by setting both anchors to the same relative height: row i
		// of n sits at 1 - (i+1)/(n+1). With four rows that gives 0.8, 0.6, 0.4 and 0.2. The login
		// hint row takes part only when CONST.FUNCTION_GPGS is set.
		List<UIWidget> optionList = new List<UIWidget>();
		optionList.Add(optionMusicWidget);
		optionList.Add(optionSoundWidget);
		if(CONST.FUNCTION_GPGS) optionList.Add(optionLoginHintWidget);
		else optionLoginHintWidget.gameObject.SetActive(false);
		optionList.Add(optionLanguageWidget);
		for(int ti = 0; ti < optionList.Count; ti++)
		{
			float value = 1 - 1/(float)(optionList.Count + 1) * (ti+1);
			optionList[ti].topAnchor.relative = value;
			optionList[ti].bottomAnchor.relative = value;
		}
		
		
		staffDesignLabel.text = GameSystem.GetText("TEXT_DESIGN");
		staffProgramLabel.text = GameSystem.GetText("TEXT_PROGRAM");
		staffArtLabel.text = GameSystem.GetText("TEXT_ART");
		staffMusicLabel.text = GameSystem.GetText("TEXT_BGM");
		staffSoundLabel.text = GameSystem.GetText("TEXT_SFX");
		staffSpecialLabel.text = GameSystem.GetText("TEXT_THANKS");
		
		staffScroll.setAnchorPointY(0);
		// Scroll length reaches from the scroll origin down past staffSpecialValueLabel, measured
		// in the scroll's local space, plus a 10-unit margin.
		float offset = staffScroll.transform.InverseTransformPoint(staffSpecialValueLabel.transform.position).y;
		staffScroll.scrollSize.y = Mathf.Abs(offset) + staffSpecialValueLabel.height + 10;
		
		GAudio.PlayBGM("BGM/Little_braver");
		// Input stays locked until the intro's final callback.
		homePage = PAGE_ANIMATING;
		
		pageSelectionObj.SetActive(false);
		pageLoadDataObj.SetActive(false);
		pageSettingObj.SetActive(false);
		pageStaffObj.SetActive(false);
		
		fullscreenSprite.gameObject.SetActive(true);
		fullscreenSprite.alpha = 1;
		
		logoWidget.gameObject.SetActive(true);
		logoWidget.alpha = 0;
		logoWidget.transform.localScale = new Vector3(5, 5, 5);
		logoWidget.transform.localPosition = Vector3.zero;
		
		worldCamera.transform.localEulerAngles = new Vector3(-75, 0, 0);
		// Field of view goes from 60 at aspect 0.5625 to 45 at aspect 0.75 and is clamped outside
		// that range. E.g. aspect 0.65625 gives t = 0.5, so the field of view is 52.5.
		worldCamera.fieldOfView = Mathf.Lerp(60, 45, Mathf.InverseLerp(0.5625f, 0.75f, worldCamera.aspect));
		
		// Intro: fade out the full-screen cover, tilt the camera from -75 to 15 degrees, shrink
		// the logo from scale 5 to 1 while it fades in, slide it to logoPositionObj, then open
		// selection. homePage is still PAGE_ANIMATING here, so changePage goes straight to
		// pageAnimateIn.
		CocosAction.RunAction(gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.4f, fullscreenSprite, 1, 0),
			CCSetActive.Create(fullscreenSprite.gameObject, false),
			CCDelayTime.Create(0.5f),
			CCEaseExponentialIn.Create(CCRotateTo.Create(worldCamera.gameObject, 1.5f, new Vector3(15, 0, 0), CCCoordinate.Local)),
			CCDelayTime.Create(0.5f),
			CCSpawn.Create(
				CCEaseIn.Create(CCScaleTo.Create(logoWidget.gameObject, 0.5f, Vector3.one), 2),
				CCNGUIAlphaTo.Create(0.4f, logoWidget, 0, 1)
			),
			CCDelayTime.Create(0.6f),
			CCEaseExponentialOut.Create(CCMoveTo.Create(logoWidget.gameObject, 0.6f, logoPositionObj.transform.localPosition, CCCoordinate.Local)),
			CCCallFunc.Create(gameObject, "changePage", PAGE_SELECTION)
		));
	}

	/// <summary>
	/// Locks input, stops music over 0.4 s and fades the cover in, then loads Menu from the
	/// callback. Callers must set GameSystem data before calling this.
	/// </summary>
	private void enterMenuScene()
	{
		GAudio.StopBGM(0.4f);
		homePage = PAGE_ANIMATING;
		fullscreenSprite.gameObject.SetActive(true);
		fullscreenSprite.alpha = 0;
		CocosAction.RunAction(gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.4f, fullscreenSprite, 0, 1),
			CCCallFunc.Create(gameObject, "onEnterMenuSceneEnd")
		));
	}

	private void onEnterMenuSceneEnd()
	{
		GameSystem.LoadScene("Menu");
	}
	
	private void onSelectionButtonClicked(GameObject btnObj)
	{
		// Clicks during transitions or while a popup is open are dropped here.
		if(homePage != PAGE_SELECTION) return;
		
		for(int ti = 0; ti < selectItems.Length; ti++)
		{
			if(btnObj == selectItems[ti].itemButton.gameObject)
			{
				switch(selectItems[ti].nameKey)
				{
				case "TEXT_CONTINUE_GAME":
					GAudio.PlaySFX("SFX/decision8", false);
					// Continue copies the autosave into the current data. This row exists only if
					// an autosave was present at Start.
					GameSystem.CurrentData.copyFrom(GameSystem.AutoSaveData);
					enterMenuScene();
					break;
				case "TEXT_NEW_GAME":
					GAudio.PlaySFX("SFX/decision8", false);
					// Input is locked while the overwrite prompt is up. With no autosave there is
					// nothing to overwrite, so the code proceeds as if "yes" (index 0) were
					// chosen.
					homePage = PAGE_ANIMATING;
					if(GameSystem.AutoSaveData != null)
					{
						MonoPopup.Pop().popup(GameSystem.GetText("TEXT_POPUP_WRITE_AUTO"), new string[] {GameSystem.GetText("TEXT_BTN_YES"), GameSystem.GetText("TEXT_BTN_NO")}, gameObject, "onWriteAutoCheck");
					} else onWriteAutoCheck(0);
					break;
                // Same flow as a new game, but the callback installs GameSystem.TestSaveData.
                case TEXT_TEST_GAME:
                    GAudio.PlaySFX("SFX/decision8", false);
                    homePage = PAGE_ANIMATING;
                    if (GameSystem.AutoSaveData != null)
                    {
                        MonoPopup.Pop().popup(GameSystem.GetText("TEXT_POPUP_WRITE_AUTO"), new string[] { GameSystem.GetText("TEXT_BTN_YES"), GameSystem.GetText("TEXT_BTN_NO") }, gameObject, "onWriteAutoCheckForTest");
                    }
                    else onWriteAutoCheckForTest(0);
                    break;
				case "TEXT_LOAD_GAME":
					GAudio.PlaySFX("SFX/decision3", false);
					changePage(PAGE_LOAD_DATA);
					break;
				case "TEXT_OPTION":
					GAudio.PlaySFX("SFX/decision3", false);
					changePage(PAGE_OPTION);
					break;
				case "TEXT_STAFF":
					GAudio.PlaySFX("SFX/decision3", false);
					changePage(PAGE_STAFF);
					break;
				default:
					break;
				}
				// Stop scanning after the matching row.
				break;
			}
		}
	}
	
	/// <summary>
	/// selection is the popup button index from {yes, no}. 0 replaces current and autosave data
	/// with new SaveData objects and leaves the scene. Any other value unlocks the selection page.
	/// </summary>
	private void onWriteAutoCheck(int selection)
	{
		if(selection == 0)
		{
			GameSystem.CurrentData = new SaveData();
			GameSystem.AutoSaveData = new SaveData();
			enterMenuScene();
			
		} else {
			homePage = PAGE_SELECTION;
		}
	}

    private void onWriteAutoCheckForTest(int selection)
    {
        if (selection == 0)
        {
            // Assigns GameSystem.TestSaveData to both the current data and the autosave data.
            GameSystem.CurrentData = GameSystem.TestSaveData;
            GameSystem.AutoSaveData = GameSystem.TestSaveData;
            enterMenuScene();
        }
        else
        {
            homePage = PAGE_SELECTION;
        }
    }
	
	private void onLoadButtonClicked(GameObject btnObj)
	{
		// Only reacts while the load page is idle. Slots whose data reports isSaved() false ignore
		// clicks.
		if(homePage != PAGE_LOAD_DATA) return;
		
		for(int ti = 0; ti < saveDataItems.Length; ti++)
		{
			if(btnObj == saveDataItems[ti].itemButton.gameObject)
			{
				if(saveDataItems[ti].saveDataTemp.isSaved())
				{
					GAudio.PlaySFX("SFX/decision3", false);
					homePage = PAGE_ANIMATING;
					tempSaveDataItem = saveDataItems[ti];
					// The confirmation joins the load message and the autosave-overwrite message
					// on two lines.
					MonoPopup.Pop().popup(GameSystem.GetText("TEXT_POPUP_LOAD_DATA") + "\n" + GameSystem.GetText("TEXT_POPUP_WRITE_AUTO"), new string[] {GameSystem.GetText("TEXT_BTN_YES"), GameSystem.GetText("TEXT_BTN_NO")}, gameObject, "onLoadCheck");
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Shared by the back button and the Android back key. It slides the back button away while the
	/// current page animates out toward selection.
	/// </summary>
	private void backToSelection()
	{
		GAudio.PlaySFX("SFX/cursor10", false);
		backButtonAnimateOut();
		changePage(PAGE_SELECTION);
	}

	private void onLoadCheck(int selection)
	{
		if(selection == 0)
		{
			// "Yes" copies the chosen slot into the current data and calls SaveFile before
			// leaving. Any other answer unlocks the load page again.
			GameSystem.CurrentData.copyFrom(GameSystem.GetSaveData(tempSaveDataItem.itemIndex));
			GameSystem.SaveFile();
			enterMenuScene();
		} else 
		{
			homePage = PAGE_LOAD_DATA;
		}
	}
	
	private void onButtonClicked(GameObject btnObj)
	{
		if(btnObj == backButtonObj)
		{
            // Back clicks on the selection page or during PAGE_ANIMATING fall through and do
            // nothing.
            switch (homePage)
            {
                case PAGE_LOAD_DATA:
                case PAGE_OPTION:
                case PAGE_STAFF:
                    backToSelection(); 
                    break;
            }
		}
	}
	
	/// <summary>
	/// The button starts 150 units left of x=0 and transparent. After 0.2 s it fades in while
	/// easing to x=0, keeping its y. Stopping actions first keeps an unfinished animate-out from
	/// hiding it afterwards.
	/// </summary>
	private void backButtonAnimateIn()
	{
		backButtonObj.SetActive(true);
		Vector3 position = backButtonObj.transform.localPosition;
		position.x = 0;
		backButtonObj.transform.localPosition = position + new Vector3(-150, 0, 0);
		UIWidget label = backButtonObj.GetComponent<UIWidget>();
		label.alpha = 0;
		CocosAction.StopAllActions(backButtonObj);
		CocosAction.RunAction(backButtonObj, CCSequence.Create(
			CCDelayTime.Create(0.2f),
			CCSpawn.Create(
				CCNGUIAlphaTo.Create(0.2f, label, 0, 1),
				CCEaseOut.Create(CCMoveTo.Create(backButtonObj, 0.2f, position, CCCoordinate.Local), 2)
			)
		));
	}
	
	/// <summary>
	/// Slides 150 units left while fading out, deactivates, then restores the starting position so
	/// the next animate-in reads the same y.
	/// </summary>
	private void backButtonAnimateOut()
	{
		Vector3 position = backButtonObj.transform.localPosition;
		UIWidget label = backButtonObj.GetComponent<UIWidget>();
		CocosAction.StopAllActions(backButtonObj);
		CocosAction.RunAction(backButtonObj, CCSequence.Create(
			CCSpawn.Create(
				CCNGUIAlphaTo.Create(0.2f, label, 1, 0),
				CCEaseOut.Create(CCMoveBy.Create(backButtonObj, 0.2f, new Vector3(-150, 0, 0), CCCoordinate.Local), 2)
			),
			CCSetActive.Create(backButtonObj, false),
			CCSetPosition.Create(backButtonObj, position, CCCoordinate.Local)
		));
	}
	
	/// <summary>
	/// From an idle page, the current page animates out first. From PAGE_ANIMATING, which in this
	/// class happens only for the intro callback, the target animates in directly.
	/// </summary>
	private void changePage(int page)
	{
		if(page == PAGE_ANIMATING) return;
		if(homePage == PAGE_ANIMATING) pageAnimateIn(page);
		else pageAnimateOut(page);
	}
	
	private void pageAnimateIn(int page)
	{
		if(page == PAGE_ANIMATING) return;
		// Only the target page's object is active.
		pageSelectionObj.SetActive(page == PAGE_SELECTION);
		pageLoadDataObj.SetActive(page == PAGE_LOAD_DATA);
		pageSettingObj.SetActive(page == PAGE_OPTION);
		pageStaffObj.SetActive(page == PAGE_STAFF);
		pageTemp = page;
		
		// Stays locked until onPageAnimateInEnd.
		homePage = PAGE_ANIMATING;
		
		switch(page)
		{
		case PAGE_SELECTION:
			PageLevel.ItemEnterInAnimation(selectItems, gameObject, "onPageAnimateInEnd");
			break;
		case PAGE_LOAD_DATA:
			// Slots are refreshed from GameSystem each time the page opens. Slots past the end of
			// the list get a new SaveData, and their isSaved() result decides whether they
			// respond.
			List<SaveData> saveDatas = GameSystem.GetAllSaveDatas();
			for(int ti = 0; ti < saveDataItems.Length; ti++)
			{
				if(ti < saveDatas.Count) saveDataItems[ti].setData(saveDatas[ti]);
				else saveDataItems[ti].setData(new SaveData());
			}
			backButtonAnimateIn();
			PageLevel.ItemEnterInAnimation(saveDataItems, gameObject, "onPageAnimateInEnd");
			break;
		case PAGE_OPTION:
			backButtonAnimateIn();
			PageLevel.ItemEnterInAnimation(new UIWidget[] {pageSettingObj.GetComponent<UIWidget>()}, gameObject, "onPageAnimateInEnd");
			break;
		case PAGE_STAFF:
			backButtonAnimateIn();
			PageLevel.ItemEnterInAnimation(new UIWidget[] {pageStaffObj.GetComponent<UIWidget>()}, gameObject, "onPageAnimateInEnd");
			break;
		}
	}
	
	private void onPageAnimateInEnd()
	{
		// The page becomes interactive only after its enter animation finishes.
		homePage = pageTemp;
	}
	
	private void pageAnimateOut(int nextPage)
	{
		// Stores the target and locks input, then plays the exit animation for the page being
		// left.
		pageTemp = nextPage;
		int nowPage = homePage;
		homePage = PAGE_ANIMATING;
		switch(nowPage)
		{
		case PAGE_SELECTION:
			PageLevel.ItemEnterOutAnimation(selectItems, gameObject, "onPageAnimateOutEnd");
			break;
		case PAGE_LOAD_DATA:
			PageLevel.ItemEnterOutAnimation(saveDataItems, gameObject, "onPageAnimateOutEnd");
			break;
		case PAGE_OPTION:
			// Leaving the options page calls GameSystem.SaveSystemFile after the volume and hint
			// settings may have changed.
			GameSystem.SaveSystemFile();
			PageLevel.ItemEnterOutAnimation(new UIWidget[] {pageSettingObj.GetComponent<UIWidget>()}, gameObject, "onPageAnimateOutEnd");
			break;
		case PAGE_STAFF:
			PageLevel.ItemEnterOutAnimation(new UIWidget[] {pageStaffObj.GetComponent<UIWidget>()}, gameObject, "onPageAnimateOutEnd");
			break;
		}
	}
	
	private void onPageAnimateOutEnd()
	{
		// Chains into the enter animation of the stored target.
		pageAnimateIn(pageTemp);
	}
	
	private void Update()
	{
		// Per-page input runs only while that page is idle, since homePage is PAGE_ANIMATING
		// during transitions.
		switch(homePage)
		{
		case PAGE_LOAD_DATA:
		case PAGE_STAFF:
			if(GameSystem.AndroidBackKey())
			{
				backToSelection();
			}
			break;
		case PAGE_OPTION:
			// Slider positions are pushed to their labels and to the audio volumes every frame.
			setVolumeValue(optionMusicVolume, optionMusicVolumeLabel, optionMusicVolume.position);
			setVolumeValue(optionSoundVolume, optionSoundVolumeLabel, optionSoundVolume.position);
			GAudio.SetBGMVolume(optionMusicVolume.position);
			GAudio.SetSFXVolume(optionSoundVolume.position);
			// Plays a sample effect each frame the sound slider is pressed or dragged, so the new
			// volume can be heard.
			if(optionSoundTouch.getState() == GTouch.TOUCH_PRESS || optionSoundTouch.getState() == GTouch.TOUCH_DRAG)
			{
				GAudio.PlaySFX("SFX/cursor10", 1);
			}
			
			// The hint flag flips once per press, and the check mark mirrors it.
			if(optionLoginHintTouch.getState() == GTouch.TOUCH_PRESS)
			{
				GameSystem.Sys().loginDontHintFlag = !GameSystem.Sys().loginDontHintFlag;
				optionLoginHintCheckObj.SetActive(GameSystem.Sys().loginDontHintFlag);
				GAudio.PlaySFX("SFX/cursor7", false);
			}
			
            if (GameSystem.AndroidBackKey())
            {
                backToSelection();
            }
			break;
		default:
			break;
		}
		
		// Runs whenever the staff page object is active, including during its animations. The
		// scroll origin is set to the clip center plus offset, moved up by half the clip height
		// (w), which is the top edge of the visible region. The touch area matches the region's
		// size.
		if(pageStaffObj.activeSelf)
		{
			Vector2 pos = staffClipPanel.clipOffset + new Vector2(staffClipPanel.finalClipRegion.x, staffClipPanel.finalClipRegion.y);
			staffScroll.transform.localPosition = pos + new Vector2(0, staffClipPanel.finalClipRegion.w * 0.5f);
			staffScroll.touchSize = new Vector2(staffClipPanel.finalClipRegion.z, staffClipPanel.finalClipRegion.w);
		}
	}
	
	private void setVolumeValue(MonoVolume volume, UILabel label, float value)
	{
		volume.position = value;
		// The label reads back the slider's position rather than the input value. Zero or less
		// shows the mute text in NGUI red markup; otherwise a truncated percent shows, e.g. 0.456
		// becomes "45%".
		label.text = volume.position <= 0 ? "[FF0000]" + GameSystem.GetText("TEXT_MUTE") + "[-]" : (int)(volume.position * 100) + "%";
	}
}
