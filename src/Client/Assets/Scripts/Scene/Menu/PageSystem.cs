/*
 * Runs the in-game system menu. It has a fixed column of save, load and return-home buttons, plus
 * a column of three save slots reached from save or load. The integer systemState gates input,
 * with save and load kept as separate states so one slot handler serves both. Every transition
 * sets the animating state and passes a callback method name to an animation or a popup, and the
 * named method sets the next state. A confirmed save writes the slot and the file. A confirmed
 * load copies the slot into the current data, saves, and reloads the Menu scene. Confirming return
 * stops the music and opens Home.
 */
using UnityEngine;
using System.Collections.Generic;

public class PageSystem : PageLevel
{
	/// <summary>
	/// While systemState is STATE_ANIMATING, the click handlers and the back key do nothing; this
	/// also covers the time a confirmation popup is open.
	/// </summary>
	private const int STATE_ANIMATING = 0;
	private const int STATE_SYSTEM = 1;
	private const int STATE_SAVE = 2;
	private const int STATE_LOAD = 3;
	
	public GameObject systemItemsObj;
	public MonoMenuItem systemItemPrototype;
	
	public GameObject saveDataItemsObj;
	public UIWidget saveDataItemRangeWidget;
	public MonoSaveDataItem saveDataItemPrototype;
	
	public GameObject backButtonObj;
	public UILabel backButtonLabel;
	
	private int systemState;
	private MonoMenuItem[] systemItems;
	private MonoSaveDataItem[] saveDataItems;
	
	private CCCallFunc.CallbackWithParam tempCallback;
	private object tempParam;
	/// <summary>
	/// The slot chosen before a popup opens, read by onSaveCheck or onLoadCheck when the popup
	/// answers.
	/// </summary>
	private MonoSaveDataItem tempSaveDataItem;
	
	protected override void onPageInitialize()
	{
		List<string> strItems = new List<string>();
		strItems.Add("TEXT_BTN_SAVE_GAME");
		strItems.Add("TEXT_BTN_LOAD_GAME");
		strItems.Add("TEXT_BTN_BACK_HOME");
		
		this.systemItems = new MonoMenuItem[strItems.Count];
		
		float gap = 50.0f;
		// Laid out downward from the top. Example: three items 100 tall with a gap of 50 start
		// offY at (300 + 100) / 2 = 200, placing the items at 150, 0 and -150.
		float offY = (systemItemPrototype.itemWidget.height * strItems.Count + gap * (strItems.Count - 1)) * 0.5f;
		for(int i = 0; i < this.systemItems.Length; i++)
		{
			if(i == 0)
			{
				this.systemItems[i] = systemItemPrototype;
			}
			else
			{
				GameObject item = GameObject.Instantiate(systemItemPrototype.gameObject);
				item.transform.SetParent(systemItemPrototype.transform.parent);
				item.transform.localScale = systemItemPrototype.transform.localScale;
				this.systemItems[i] = item.GetComponent<MonoMenuItem>();
			}
			
			UIEventListener.Get(systemItems[i].itemButton.gameObject).onClick = this.onSystemButtonClick;
			// The text key doubles as the identifier that onSystemButtonClick switches on.
			systemItems[i].nameKey = strItems[i];
			systemItems[i].nameLabel.text = GameSystem.GetText(strItems[i]);
		
            offY -= systemItems[i].itemWidget.height * 0.5f;
			systemItems[i].transform.localPosition = new Vector3(0, offY, 0);
			offY -= systemItems[i].itemWidget.height * 0.5f;
			offY -= gap;
		}
		
		this.saveDataItems = new MonoSaveDataItem[3];
		
		saveDataItemRangeWidget.ResetAndUpdateAnchors();
		// Fits three slots into the range, capped at 100. For example, a range 700 tall with slots
		// 150 tall gives (700 - 450) / 4 = 62.5.
		gap = (saveDataItemRangeWidget.height - saveDataItemPrototype.rootWidget.height * saveDataItems.Length) / (saveDataItems.Length + 1);
		gap = Mathf.Min(100.0f, gap);
		offY = (saveDataItemPrototype.rootWidget.height * saveDataItems.Length + gap * (saveDataItems.Length - 1)) * 0.5f;
		
		for(int i = 0; i < this.saveDataItems.Length; i++)
		{
			if(i == 0)
			{
				this.saveDataItems[i] = saveDataItemPrototype;
			}
			else
			{
				GameObject item = GameObject.Instantiate(saveDataItemPrototype.gameObject);
				item.transform.SetParent(saveDataItemPrototype.transform.parent);
				item.transform.localScale = saveDataItemPrototype.transform.localScale;
				this.saveDataItems[i] = item.GetComponent<MonoSaveDataItem>();
			}
			
			// The slot index used with SetSaveData and GetSaveData.
			saveDataItems[i].itemIndex = i;
			UIEventListener.Get(saveDataItems[i].itemButton.gameObject).onClick = this.onSaveDataButtonClick;
		
            offY -= saveDataItems[i].rootWidget.height * 0.5f;
			this.saveDataItems[i].transform.localPosition = new Vector3(0, offY, 0);
			offY -= this.saveDataItems[i].rootWidget.height * 0.5f;
			offY -= gap;
		}
		
		// The back button goes to the slot handler, which checks it only after no slot matched, so
		// it acts only in the save or load state.
		UIEventListener.Get(backButtonObj).onClick = this.onSaveDataButtonClick;
		backButtonLabel.text = GameSystem.GetText("TEXT_BTN_BACK");
		
		systemState = STATE_SYSTEM;
	}
	
	private void onSystemButtonClick(GameObject btnObj)
	{
		if(this.systemState != STATE_SYSTEM)
			return;
		
		for(int i = 0; i < systemItems.Length; i++)
		{
			if(btnObj == systemItems[i].itemButton.gameObject)
			{
				switch(this.systemItems[i].nameKey)
				{
				case "TEXT_BTN_SAVE_GAME":
					GAudio.PlaySFX("SFX/decision3", false);
					systemState = STATE_ANIMATING;
					// The back button enters while the system items leave, then onSystemToSave
					// fills and shows the slots.
					backButtonAnimateIn();
					PageLevel.ItemEnterOutAnimation(this.systemItems, this.gameObject, "onSystemToSave");
					break;
				case "TEXT_BTN_LOAD_GAME":
					GAudio.PlaySFX("SFX/decision3", false);
					systemState = STATE_ANIMATING;
					backButtonAnimateIn();
					PageLevel.ItemEnterOutAnimation(this.systemItems, this.gameObject, "onSystemToLoad");
					break;
				case "TEXT_BTN_BACK_HOME":
					GAudio.PlaySFX("SFX/decision8", false);
					systemState = STATE_ANIMATING;
					// The popup replies to onReturnCheck, where selection 0, the first button,
					// means yes.
					MonoPopup.Pop().popup(GameSystem.GetText("TEXT_POPUP_RETURN") + "\n" + GameSystem.GetText("TEXT_POPUP_MISS_ATTENTION"),
						new string[]{GameSystem.GetText("TEXT_BTN_YES"), GameSystem.GetText("TEXT_BTN_NO")},
						this.gameObject, "onReturnCheck");
					break;
				}
				break;
			}
		}
	}
	
	private void onSaveDataButtonClick(GameObject btnObj)
	{
		if(this.systemState != STATE_SAVE && this.systemState != STATE_LOAD)
			return;
		
		for(int i = 0; i < saveDataItems.Length; i++)
		{
			if(btnObj == saveDataItems[i].itemButton.gameObject)
			{
				if(this.systemState == STATE_SAVE)
				{
					GAudio.PlaySFX("SFX/decision3", false);
					systemState = STATE_ANIMATING;
					tempSaveDataItem = this.saveDataItems[i];
					// An occupied slot asks before overwriting; an empty one saves at once through
					// the same path as a yes.
					if(this.saveDataItems[i].saveDataTemp.isSaved())
					{
						MonoPopup.Pop().popup(GameSystem.GetText("TEXT_POPUP_SAVE_DATA"),
							new string[]{GameSystem.GetText("TEXT_BTN_YES"), GameSystem.GetText("TEXT_BTN_NO")},
							this.gameObject, "onSaveCheck");
					}
					else
					{
						onSaveCheck(0);
					}
				}
				else if(this.systemState == STATE_LOAD && this.saveDataItems[i].saveDataTemp.isSaved())
				{
					// Only occupied slots reach here in the load state; an empty slot does nothing
					// and leaves the state unchanged.
					GAudio.PlaySFX("SFX/decision3", false);
					systemState = STATE_ANIMATING;
					tempSaveDataItem = this.saveDataItems[i];
					MonoPopup.Pop().popup(GameSystem.GetText("TEXT_POPUP_LOAD_DATA")
						+ "\n"
						+ GameSystem.GetText("TEXT_POPUP_MISS_ATTENTION"),
						new string[]{GameSystem.GetText("TEXT_BTN_YES"), GameSystem.GetText("TEXT_BTN_NO")},
						this.gameObject, "onLoadCheck");
				}
				break;
			}
		}
		
		if(btnObj == this.backButtonObj)
		{
			backToSystem();
		}
	}
	
	private void backToSystem()
	{
		GAudio.PlaySFX("SFX/cursor10", false);
		systemState = STATE_ANIMATING;
		backButtonAnimateOut();
		// The slots leave while the back button fades; onAnyToSystem then brings the system list
		// back.
		PageLevel.ItemEnterOutAnimation(this.saveDataItems, this.gameObject, "onAnyToSystem");
	}
	
	private void onSaveCheck(int selection)
	{
		if(selection == 0)
		{
			// Stamps the time, stores the data in the slot, refreshes the slot's display, then
			// writes the file. Either answer returns to the slot list in the save state.
			GameSystem.CurrentData.setTimeStampNow();
			GameSystem.SetSaveData(tempSaveDataItem.itemIndex, GameSystem.CurrentData);
			tempSaveDataItem.setData(GameSystem.CurrentData);
			GameSystem.SaveFile();
		}
		
		systemState = STATE_SAVE;
	}
	
	private void onLoadCheck(int selection)
	{
		if(selection == 0)
		{
			// The slot overwrites the current data, the file is written and the Menu scene
			// reloaded, with the state left animating.
			GameSystem.CurrentData.copyFrom(GameSystem.GetSaveData(tempSaveDataItem.itemIndex));
			GameSystem.SaveFile();
			
			MonoMenu.Menu().nextScene("Menu");
		}
		else
		{
			systemState = STATE_LOAD;
		}
	}
	
	private void onReturnCheck(int selection)
	{
		if(selection == 0)
		{
			GAudio.StopBGM(0.4f);
			MonoMenu.Menu().nextScene("Home");
		}
		else
		{
			systemState = STATE_SYSTEM;
		}
	}
	
	/// <summary>
	/// Shared by the return from the slot list and by onPageAnimateIn.
	/// </summary>
	private void onAnyToSystem()
	{
		systemItemsObj.SetActive(true);
		saveDataItemsObj.SetActive(false);
		backButtonObj.SetActive(false);
		systemState = STATE_ANIMATING;
		
		PageLevel.ItemEnterInAnimation(this.systemItems, this.gameObject, "onAnyToSystemEnd");
	}
	
	private void onAnyToSystemEnd()
	{
		systemState = STATE_SYSTEM;
		
		// A callback exists only when a page animation stored one. Clearing it means a later
		// return from the slot list does not call it again.
		if(this.tempCallback != null)
			this.tempCallback(this.tempParam);
		
		this.tempCallback = null;
		this.tempParam = null;
	}
	
	private void onSystemToSave()
	{
		onSaveDataItemsIn("onSaveEnd");
	}
	
	private void onSystemToLoad()
	{
		onSaveDataItemsIn("onLoadEnd");
	}
	
	/// <summary>
	/// Each of the three slots gets a stored save. Missing ones are created and registered at that
	/// index first, so GetSaveData(itemIndex) later finds an entry.
	/// </summary>
	private void onSaveDataItemsIn(string end)
	{
		this.systemItemsObj.SetActive(false);
		this.saveDataItemsObj.SetActive(true);
		
		List<SaveData> datas = GameSystem.GetAllSaveDatas();
		for(int i = 0; i < saveDataItems.Length; i++)
		{
			SaveData data;
			if(i < datas.Count)
			{
				data = datas[i];
			}
			else
			{
				data = new SaveData();
				GameSystem.SetSaveData(i, data);
			}
			this.saveDataItems[i].setData(data);
		}
		
		PageLevel.ItemEnterInAnimation(this.saveDataItems, this.gameObject, end);
	}
	
	private void onSaveEnd()
	{
		systemState = STATE_SAVE;
	}
	
	private void onLoadEnd()
	{
		systemState = STATE_LOAD;
	}
	
	private void backButtonAnimateIn()
	{
		backButtonObj.SetActive(true);
		Vector3 posInit = backButtonObj.transform.localPosition;
		backButtonObj.transform.localPosition = posInit + new Vector3(-150, 0, 0);
		UIWidget ui = backButtonObj.GetComponent<UIWidget>();
		ui.alpha = 0;
						
		CocosAction.RunAction(backButtonObj,
			CCSequence.Create(CCDelayTime.Create(0.2f), // wait for other items
			CCSpawn.Create(
				CCNGUIAlphaTo.Create(0.2f, ui, 0f, 1f),
				CCEaseOut.Create(CCMoveTo.Create(backButtonObj, 0.2f, posInit, CCCoordinate.Local), 2))));
	}
	
	private void backButtonAnimateOut()
	{
		Vector3 posInit = backButtonObj.transform.localPosition;
		UIWidget ui = backButtonObj.GetComponent<UIWidget>();
		
		CocosAction.RunAction(backButtonObj,
			CCSequence.Create(
				CCSpawn.Create(
					CCNGUIAlphaTo.Create(0.2f, ui, 1f, 0f),
					CCEaseOut.Create(CCMoveBy.Create(backButtonObj, 0.2f, new Vector3(-150, 0, 0), CCCoordinate.Local), 2)
				),
				CCSetActive.Create(backButtonObj, false),
				CCSetPosition.Create(backButtonObj, posInit, CCCoordinate.Local)));
	}

	protected override void onPageAnimateIn (CCCallFunc.CallbackWithParam callback, object param)
	{
		this.tempCallback = callback;
		this.tempParam = param;
		
		// Always reopens on the system list and calls the stored callback when its items finish.
		this.onAnyToSystem();
	}

	protected override void onPageAnimateOut(CCCallFunc.CallbackWithParam callback, object param)
	{
		this.tempCallback = callback;
		this.tempParam = param;
		
		MonoBehaviour[] items = null;
		
		// Whichever list is visible animates out; from the slot list the back button leaves too.
		if(this.systemState == STATE_SYSTEM)
		{
			items = this.systemItems;
		}
		else if(this.systemState == STATE_SAVE || this.systemState == STATE_LOAD)
		{
			items = this.saveDataItems;
			this.backButtonAnimateOut();
		}
		
		systemState = STATE_ANIMATING;
		PageLevel.ItemEnterOutAnimation(items, this.gameObject, "onPageAnimateOutEnd");
	}
	
	private void onPageAnimateOutEnd()
	{
		// Resets to system so the next showing starts from the system list, which onAnyToSystem
		// reactivates.
		systemState = STATE_SYSTEM;
		
		if(tempCallback != null)
			this.tempCallback(tempParam);
	}
	
	private void setState(int state)
	{
		systemState = state;
	}

	protected override void onPageUpdate ()
	{
		// The Android back key only acts in the slot list, returning to the system buttons.
		if(GameSystem.AndroidBackKey())
		{
			if(this.systemState == STATE_SAVE || this.systemState == STATE_LOAD)
			{
				backToSystem();
			}
		}
	}
	
	public override bool isPageAnimating ()
	{
		return systemState == STATE_ANIMATING;
	}
}
