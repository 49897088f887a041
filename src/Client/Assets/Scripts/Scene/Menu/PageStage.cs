/*
 * Drives a two-level stage picker. The main level is a column of main stages, one per entry in the
 * current save's progress list. Picking one shows a scrollable column of its sub-stages drawn from
 * a pool, and picking a sub-stage switches to the Battle scene. The integer stagePage gates input:
 * click and update handlers act only in the main or sub state. Every transition first sets the
 * animating state, then hands a method name to an enter or exit animation that calls back to
 * advance the flow. A difficulty toggle flips between normal and hard and refreshes the new
 * markers. The page-level animate in and out hooks store a callback and call it once the item
 * animations finish.
 */
using UnityEngine;

public class PageStage : PageLevel
{
	/// <summary>
	/// States for stagePage. While it equals PAGE_ANIMATING, clicks and the difficulty toggle are
	/// ignored and isPageAnimating reports true.
	/// </summary>
	private const int PAGE_ANIMATING = 0;
	private const int PAGE_MAIN = 1;
	private const int PAGE_SUB = 2;
	
	public GameObject mainStageObj;
	public MonoMenuItem mainItemPrototype;
	
	public GameObject subStageObj;
	public MonoMenuItem subItemPrototype;
	public GTouchScroll subItemTouchScroll;
	
	public UIWidget itemRangeWidget;
	
	public GameObject backButtonObj;
	public UILabel backButtonLabel;
	
	public GTouch difficultyTouch;
	public UIWidget normalWidget;
	public UIWidget hardWidget;
	public UILabel normalLabel;
	public UILabel hardLabel;
	
	private int	stagePage;
	/// <summary>
	/// Holds the main or sub state saved when a difficulty toggle starts, so reverseDifficultyEnd
	/// can restore it.
	/// </summary>
	private int tempStagePage;
	private MonoMenuItem[] mainStageItems;
	private MonoMenuItem[] subStageItems;
	
	private GGameObjectPool subItemsPool;
	
	/// <summary>
	/// Callback and argument passed in by onPageAnimateIn or onPageAnimateOut, called by the
	/// matching end method once the items finish moving.
	/// </summary>
	private CCCallFunc.CallbackWithParam tempCallback;
	private object tempParam;
	
	protected override void onPageInitialize()
	{
		// Copies the saved difficulty choice into the live setting before the new markers are
		// evaluated below.
		GameSystem.Sys().stageDifficulty = GameSystem.CurrentData.difficultySelect;
		
		mainStageItems = new MonoMenuItem[GameSystem.CurrentData.progress.Count];
		
		// Anchors are refreshed so width and height are current before the collider is sized and
		// the gap is derived from them.
		itemRangeWidget.ResetAndUpdateAnchors();
		itemRangeWidget.GetComponent<BoxCollider>().size = new Vector3(itemRangeWidget.width, itemRangeWidget.height, 0.0f);
		
		// Spaces the items evenly inside the range. Min only caps the gap at 50, so it goes
		// negative when the items do not fit. Example: a range 600 tall with three items 100 tall
		// gives gap = (600 - 300) / 4 = 75, capped to 50. offY then starts at -(300 + 100) / 2 =
		// -200, so the items land at -150, 0 and 150, centred on zero with item 0 lowest.
		float gap = (itemRangeWidget.height - mainItemPrototype.itemWidget.height * mainStageItems.Length) / (mainStageItems.Length + 1);
		gap = Mathf.Min(50.0f, gap);
		float offY = -(mainItemPrototype.itemWidget.height * mainStageItems.Length + gap * (mainStageItems.Length - 1)) * 0.5f;
		
		for(int i = 0; i < mainStageItems.Length; i++)
		{
			// The prototype itself serves as the first item; the others are clones under the same
			// parent with the same scale.
			if(i == 0)
			{
				mainStageItems[i] = mainItemPrototype;
			}
			else
			{
				GameObject item = GameObject.Instantiate(mainItemPrototype.gameObject);
				item.transform.SetParent(mainItemPrototype.transform.parent);
				item.transform.localScale = mainItemPrototype.transform.localScale;
				mainStageItems[i] = item.GetComponent<MonoMenuItem>();
			}
			mainStageItems[i].gameObject.SetActive(true);
			
			// Stage numbers passed to GameSystem are 1-based, hence i + 1.
			mainStageItems[i].newTextObj.SetActive(GameSystem.IsMainStageNew(i + 1));
			mainStageItems[i].newTextTask.Run("Flash");
			
			UIEventListener.Get(mainStageItems[i].itemButton.gameObject).onClick = this.onMainStageButtonClick;
			mainStageItems[i].nameKey = (i + 1).ToString();

            // Sub index 0 fetches the entry that supplies the main stage's name.
            StageData data = GameSystem.GetStageData(i + 1, 0);
            mainStageItems[i].nameLabel.text = data.Name;
		
            offY += mainStageItems[i].itemWidget.height * 0.5f;
			mainStageItems[i].transform.localPosition = new Vector3(0, offY, 0);
			offY += mainStageItems[i].itemWidget.height * 0.5f;
			offY += gap;
		}
		
		// Sub items come from a pool because their count changes per main stage. Seven are created
		// up front, and their flash task is started once here.
		this.subItemsPool = GGameObjectPool.CreatePrototypeUsual(subItemPrototype.gameObject);
		this.subItemsPool.extend(7);
		for(int i = 0; i < this.subItemsPool.getUnusingObjs().Count; i++)
		{
			this.subItemsPool.getUnusingObjs()[i].GetComponent<MonoMenuItem>().newTextTask.Run("Flash");
		}
		
		// Empty rather than null, so reverseDifficulty's loop works before any main stage has been
		// opened.
		this.subStageItems = new MonoMenuItem[0];
		
		// The back button shares the sub-stage handler. That handler checks it only after no sub
		// item matched, so the back button is also ignored outside PAGE_SUB.
		UIEventListener.Get(backButtonObj).onClick = this.onSubStageButtonClick;
		backButtonLabel.text = GameSystem.GetText("TEXT_BTN_BACK");
		
		// The toggle appears only when hard mode is flagged and not locked. Its active state later
		// decides whether the difficulty animations run.
		difficultyTouch.gameObject.SetActive(GameSystem.CurrentData.difficultyHardFlag && !GameSystem.IsDifficultyHardLocked());
		normalLabel.text = GameSystem.GetText("TEXT_DIFFICULTY_NORMAL");
		hardLabel.text = GameSystem.GetText("TEXT_DIFFICULTY_HARD");
		
		this.stagePage = PAGE_MAIN;
	}
	
	private void onMainStageButtonClick(GameObject btnObj)
	{
		if(this.stagePage != PAGE_MAIN)
			return;
		
		for(int i = 0; i < mainStageItems.Length; i++)
		{
			if(btnObj == mainStageItems[i].itemButton.gameObject)
			{
				// Returns every pooled item before taking new ones, so switching main stages
				// reuses the same objects.
				this.subItemsPool.recycleAll();
				
				GAudio.PlaySFX("SFX/decision3", false);
				
				this.subStageItems = new MonoMenuItem[GameSystem.CurrentData.progress[i]];
				
				float gap = 20.0f;
				// Uses a fixed gap of 20, with one gap also before the first item and after the
				// last. Example: two items 100 tall give totH = 200 + 60 = 260 and offY = -130.
				// Item 0 then sits at -130 + 50 + 20 = -60 and item 1 at 60, leaving 20 spare at
				// the top.
				float totH = subItemPrototype.itemWidget.height * subStageItems.Length + gap * (subStageItems.Length + 1);
				float offY = -totH * 0.5f;
				
				for(int idx = 0; idx < this.subStageItems.Length; idx++)
				{
					this.subStageItems[idx] = this.subItemsPool.getObject().GetComponent<MonoMenuItem>();
					
					this.subStageItems[idx].newTextObj.SetActive(GameSystem.IsSubStageNew(i + 1, idx + 1));
					
					UIEventListener.Get(this.subStageItems[idx].itemButton.gameObject).onClick = this.onSubStageButtonClick;
					this.subStageItems[idx].nameKey = (idx + 1).ToString();
					StageData sdata = GameSystem.GetStageData(i + 1, idx + 1);
					this.subStageItems[idx].nameLabel.text = sdata.Name;
					
					offY += this.subStageItems[idx].itemWidget.height * 0.5f + gap;
					this.subStageItems[idx].transform.localPosition = new Vector3(0, offY, 0);
					offY += this.subStageItems[idx].itemWidget.height * 0.5f;
				}
				
				this.subItemTouchScroll.scrollSize = new Vector2(itemRangeWidget.width, totH);
				// Vertical scrolling is enabled only when the list is taller than the visible
				// range. The anchor is reset so each new list starts at its origin.
				this.subItemTouchScroll.scrollAxisY = totH > itemRangeWidget.height;
				this.subItemTouchScroll.setAnchorScrollY(0);
				
				// Stored 1-based, so reverseDifficulty and later scenes know which main stage is
				// open.
				GameSystem.Sys().mainStage = i + 1;
				stagePage = PAGE_ANIMATING;
				
				// The state stays animating until onMainToSub runs and then onMainToSubEnd sets
				// PAGE_SUB.
				PageLevel.ItemEnterOutAnimation(this.mainStageItems, this.gameObject, "onMainToSub");
				break;
			}
		}
	}
	
	private void onSubStageButtonClick(GameObject btnObj)
	{
		if(this.stagePage != PAGE_SUB)
			return;
		
		for(int i = 0; i < this.subStageItems.Length; i++)
		{
			if(btnObj == this.subStageItems[i].itemButton.gameObject)
			{
				GAudio.PlaySFX("SFX/decision8", false);
				GameSystem.Sys().subStage = i + 1;
				// The state is never reset after this, so no further click or toggle is handled
				// while the scene changes.
				this.stagePage = PAGE_ANIMATING;
				
				GAudio.StopBGM(0.4f);
				MonoMenu.Menu().nextScene("Battle");
				
				// Returning here skips the back-button check below.
				return;
			}
		}

		if(btnObj == backButtonObj)
		{
			backToMain();
		}
	}
	
	private void backToMain()
	{
		GAudio.PlaySFX("SFX/cursor10", false);
		stagePage = PAGE_ANIMATING;
		// The back button slides out in parallel with the sub items; onSubToMain then restores the
		// main list.
		backButtonAnimateOut();
		PageLevel.ItemEnterOutAnimation(this.subStageItems, this.gameObject, "onSubToMain");
	}
	
	private void onMainToSub()
	{
		// Runs after the main items have left: swaps the visible containers, then brings in the
		// back button and the sub items.
		mainStageObj.SetActive(false);
		
		subStageObj.SetActive(true);
		
		backButtonObj.SetActive(true);
		backButtonAnimateIn();
		
		PageLevel.ItemEnterInAnimation(this.subStageItems, this.gameObject, "onMainToSubEnd");
	}
	
	private void onMainToSubEnd()
	{
		this.stagePage = PAGE_SUB;
	}
	
	private void onSubToMain()
	{
		mainStageObj.SetActive(true);
		
		subStageObj.SetActive(false);
		
		backButtonObj.SetActive(false);
		
		PageLevel.ItemEnterInAnimation(this.mainStageItems, this.gameObject, "onSubToMainEnd");
	}
	
	private void onSubToMainEnd()
	{
		this.stagePage = PAGE_MAIN;
	}
	
	private void backButtonAnimateIn()
	{
		// The current position is taken as the resting one, so backButtonAnimateOut must have put
		// the button back there. The button starts 150 to the left and transparent, then fades in
		// and eases back over 0.2 seconds.
		backButtonObj.SetActive(true);
		Vector3 posInit = backButtonObj.transform.localPosition;
		backButtonObj.transform.localPosition = posInit + new Vector3(-150, 0, 0);
		UIWidget ui = backButtonObj.GetComponent<UIWidget>();
		ui.alpha = 0;
						
		CocosAction.RunAction(backButtonObj,
			CCSpawn.Create(
				CCNGUIAlphaTo.Create(0.2f, ui, 0f, 1f),
				CCEaseOut.Create(CCMoveTo.Create(backButtonObj, 0.2f, posInit, CCCoordinate.Local), 2)));
	}
	
	private void backButtonAnimateOut()
	{
		Vector3 posInit = backButtonObj.transform.localPosition;
		UIWidget ui = backButtonObj.GetComponent<UIWidget>();
		
		// After fading and sliding left, the button is hidden and returned to its start position,
		// which backButtonAnimateIn reads next time.
		CocosAction.RunAction(backButtonObj,
			CCSequence.Create(
				CCSpawn.Create(
					CCNGUIAlphaTo.Create(0.2f, ui, 1f, 0f),
					CCEaseOut.Create(CCMoveBy.Create(backButtonObj, 0.2f, new Vector3(-150, 0, 0), CCCoordinate.Local), 2)
				),
				CCSetActive.Create(backButtonObj, false),
				CCSetPosition.Create(backButtonObj, posInit, CCCoordinate.Local)));
	}

	protected override void onPageAnimateIn(CCCallFunc.CallbackWithParam callback, object param)
	{
		this.tempCallback = callback;
		this.tempParam = param;
		// The page always opens on the main list, whatever view it was left in.
		this.mainStageObj.SetActive(true);
		this.subStageObj.SetActive(false);
		this.backButtonObj.SetActive(false);
		this.stagePage = PAGE_ANIMATING;
		
		if(this.difficultyTouch.gameObject.activeSelf)
		{
			this.difficultyAnimateIn(GameSystem.Sys().stageDifficulty);
		}
		
		PageLevel.ItemEnterInAnimation(this.mainStageItems, this.gameObject, "onPageAnimateInEnd");
	}
	
	private void onPageAnimateInEnd()
	{
		this.stagePage = PAGE_MAIN;
		// Called without a null check, so onPageAnimateIn must be given a callback.
		tempCallback(tempParam);
	}

	protected override void onPageAnimateOut(CCCallFunc.CallbackWithParam callback, object param)
	{
		this.tempCallback = callback;
		this.tempParam = param;
		
		if(this.difficultyTouch.gameObject.activeSelf)
		{
			this.difficultyAnimateOut(GameSystem.Sys().stageDifficulty);
		}
		
		// Only the list currently shown is animated out; the back button leaves too when the sub
		// list is up.
		if(this.stagePage == PAGE_MAIN)
		{
			this.stagePage = PAGE_ANIMATING;
			PageLevel.ItemEnterOutAnimation(this.mainStageItems, this.gameObject, "onPageAnimateOutEnd");
		}
		else if(this.stagePage == PAGE_SUB)
		{
			this.stagePage = PAGE_ANIMATING;
			this.backButtonAnimateOut();
			PageLevel.ItemEnterOutAnimation(this.subStageItems, this.gameObject, "onPageAnimateOutEnd");
		}
	}
	
	private void onPageAnimateOutEnd()
	{
		// Resets to main so the next showing starts from the main list.
		this.stagePage = PAGE_MAIN;
		tempCallback(tempParam);
	}
	
	private void difficultyAnimateIn(int difficulty, string next = "")
	{
		// Difficulty 0 shows the normal widget; any other value shows the hard one.
		UIWidget uiShow = difficulty == 0 ? normalWidget : hardWidget;
		UIWidget uiHide = difficulty == 0 ? hardWidget : normalWidget;
		uiHide.gameObject.SetActive(false);
		uiShow.gameObject.SetActive(true);
		
		Vector3 posInit = difficultyTouch.transform.localPosition;
		difficultyTouch.transform.localPosition = posInit + new Vector3(-150, 0, 0);
		UIWidget ui = difficultyTouch.GetComponent<UIWidget>();
		ui.alpha = 0;
						
		// Slides and fades in from 150 to the left, then calls the method named by next on this
		// object.
		CocosAction.RunAction(difficultyTouch.gameObject,
			CCSequence.Create(
				CCSpawn.Create(
					CCNGUIAlphaTo.Create(0.2f, ui, 0f, 1f),
					CCEaseOut.Create(CCMoveTo.Create(difficultyTouch.gameObject, 0.2f, posInit, CCCoordinate.Local), 2)
				),
				CCCallFunc.Create(this.gameObject, next)
			));
	}
	
	private void difficultyAnimateOut(int difficulty, string next = "")
	{
		UIWidget uiShow = difficulty == 0 ? normalWidget : hardWidget;
		UIWidget uiHide = difficulty == 0 ? hardWidget : normalWidget;
		uiHide.gameObject.SetActive(false);
		uiShow.gameObject.SetActive(true);
		
		Vector3 posInit = difficultyTouch.transform.localPosition;
		UIWidget ui = difficultyTouch.GetComponent<UIWidget>();
		
		// The position is restored after the fade so the next animate-in starts from the resting
		// spot. The widget stays active at alpha 0.
		CocosAction.RunAction(difficultyTouch.gameObject,
			CCSequence.Create(
				CCSpawn.Create(
					CCNGUIAlphaTo.Create(0.2f, ui, 1f, 0f),
					CCEaseOut.Create(CCMoveBy.Create(difficultyTouch.gameObject, 0.2f, new Vector3(-150, 0, 0), CCCoordinate.Local), 2)
				),
				CCSetPosition.Create(difficultyTouch.gameObject, posInit, CCCoordinate.Local),
				CCCallFunc.Create(this.gameObject, next)
			));
	}

	protected override void onPageUpdate ()
	{
		// The Android back key only acts while the sub list is shown.
		if(GameSystem.AndroidBackKey())
		{
			if(this.stagePage == PAGE_SUB)
			{
				backToMain();
			}
		}

		if(this.stagePage == PAGE_MAIN || this.stagePage == PAGE_SUB)
		{
			// A press while idle saves the current view and blocks input. It then chains the
			// out-animation, reverseDifficulty, the in-animation and reverseDifficultyEnd.
			if(this.difficultyTouch.getState() == GTouch.TOUCH_PRESS)
			{
				GAudio.PlaySFX("SFX/cursor3", false);
				tempStagePage = stagePage;
				this.stagePage = PAGE_ANIMATING;
				this.difficultyAnimateOut(GameSystem.Sys().stageDifficulty, "reverseDifficulty");
			}
		}
	}
	
	private void reverseDifficulty()
	{
		// Flips 0 and 1 (any other value becomes 0) and stores the choice in the current save
		// data.
		GameSystem.Sys().stageDifficulty = GameSystem.Sys().stageDifficulty == 0 ? 1 : 0;
		GameSystem.CurrentData.difficultySelect = GameSystem.Sys().stageDifficulty;
		
		// The new markers are re-evaluated after the flip; sub items use the main stage last
		// opened.
		for(int i = 0; i < this.mainStageItems.Length; i++)
		{
			mainStageItems[i].newTextObj.SetActive(GameSystem.IsMainStageNew(i + 1));
		}
		for(int i = 0; i < this.subStageItems.Length; i++)
		{
			subStageItems[i].newTextObj.SetActive(GameSystem.IsSubStageNew(GameSystem.Sys().mainStage, i + 1));
		}
		
		this.difficultyAnimateIn(GameSystem.Sys().stageDifficulty, "reverseDifficultyEnd");
	}
	
	private void reverseDifficultyEnd()
	{
		// Restores the main or sub state saved when the toggle was pressed.
		this.stagePage = tempStagePage;
	}

	public override bool isPageAnimating ()
	{
		return this.stagePage == PAGE_ANIMATING;
	}
}
