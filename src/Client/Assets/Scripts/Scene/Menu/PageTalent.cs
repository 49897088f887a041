/*
 * Shows a talent tree whose clickable nodes mirror the save's current graph, a list of talent
 * names. A click toggles one node, adds or removes its name in that graph and its converted entry
 * in the player's talent list, then resets the player and refreshes the point label and the menu's
 * player info. Each fade sets an animating state that blocks input until an end method, called by
 * name, runs the stored callback.
 */
using UnityEngine;

public class PageTalent : PageLevel
{
	private const int STATE_ANIMATING = 0;
	private const int STATE_TALENT = 1;

	public MonoTalentNode[] talentNodes;
	public int lineWidth = 6;
	public UILabel pointLabel;
	public GameObject favoriteButtonObj;
	public MonoFavoriteMenu favoriteMenu;

	/// <summary>
	/// Clicks and the favorite button work only in STATE_TALENT; both fades hold STATE_ANIMATING
	/// until their end method runs.
	/// </summary>
	private int talentState;
	/// <summary>
	/// Kept from the latest fade call and invoked by its end method; a new fade before the old one
	/// ends replaces them.
	/// </summary>
	private CCCallFunc.CallbackWithParam tempCallback;
	private object tempParam;

	protected override void onPageInitialize()
	{
		for(int i = 0; i < talentNodes.Length; i++)
		{
			for(int j = 0; j < talentNodes[i].links.Length; j++)
			{
				MonoTalentNode.TalentLink link = talentNodes[i].links[j];
				link.linkLine.setWiringLine(talentNodes[i], link.linkNode, link.linkType, lineWidth);
			}
		}

		favoriteMenu.init();
		UIEventListener.Get(favoriteButtonObj).onClick = this.onFavoriteButtonClick;
		refreshTalentGraph();
		talentState = STATE_TALENT;
	}

	/// <summary>
	/// Treats currentGraph.graph as the record: node visuals follow name membership, and
	/// player.talents is rebuilt from it so that no stale entries remain.
	/// </summary>
	public void refreshTalentGraph()
	{
		SaveData data = GameSystem.CurrentData;

		for(int i = 0; i < talentNodes.Length; i++)
		{
			talentNodes[i].setTalentActive(data.currentGraph.graph.Contains(talentNodes[i].talentName));
		}

		data.player.talents.Clear();
		for(int i = 0; i < data.currentGraph.graph.Count; i++)
		{
			data.player.talents.Add(GameSystem.TalentLinkToData(data.currentGraph.graph[i]));
		}

		onTalentChanged();
	}

	private int getTalentPoint()
	{
		// Free points: with totalTalent 10 and 3 talents held, 7 remain, and activation needs at
		// least one.
		return GameSystem.CurrentData.totalTalent - GameSystem.CurrentData.player.talents.Count;
	}

	private void onTalentChanged()
	{
		GameSystem.CurrentData.player.reset();
		pointLabel.text = getTalentPoint().ToString();
		MonoMenu.Menu().refreshPlayerInfo();
	}

	private void onNodeTouch(MonoTalentNode node)
	{
		SaveData data = GameSystem.CurrentData;

		// Root nodes never toggle and make no sound.
		if(node.nodeType == MonoTalentNode.Type.Root)
			return;

		if(!node.isTalentActive())
		{
			if(getTalentPoint() <= 0 || !node.isTalentActivable())
			{
				GAudio.PlaySFX("SFX/cursor10", false);
				return;
			}

			GAudio.PlaySFX("SFX/decision3", false);
			node.setTalentActive(true);
			data.currentGraph.graph.Add(node.talentName);
			data.player.talents.Add(GameSystem.TalentLinkToData(node.talentName));
		}
		else
		{
			if(!node.isTalentDeactivable())
			{
				GAudio.PlaySFX("SFX/cursor10", false);
				return;
			}

			GAudio.PlaySFX("SFX/cursor10", false);
			node.setTalentActive(false);
			data.currentGraph.graph.Remove(node.talentName);
			data.player.talents.Remove(GameSystem.TalentLinkToData(node.talentName));
		}

		onTalentChanged();
	}

	private void onFavoriteButtonClick(GameObject btnObj)
	{
		if(talentState != STATE_TALENT || favoriteMenu.isMenuOpening())
			return;

		GAudio.PlaySFX("SFX/decision3", false);
		favoriteMenu.open(this);
	}

	protected override void onPageUpdate()
	{
		if(talentState != STATE_TALENT || favoriteMenu.isMenuOpening())
			return;

		for(int i = 0; i < talentNodes.Length; i++)
		{
			if(talentNodes[i].nodeTouch != null && talentNodes[i].nodeTouch.getState() == GTouch.TOUCH_CLICK)
			{
				onNodeTouch(talentNodes[i]);
				// At most one clicked node is handled per frame.
				break;
			}
		}
	}

	protected override void onPageAnimateIn(CCCallFunc.CallbackWithParam callback, object param)
	{
		this.tempCallback = callback;
		this.tempParam = param;
		this.talentState = STATE_ANIMATING;
		// Refreshes before the fade so the nodes and label match the current save when the page
		// appears.
		refreshTalentGraph();

		rootWidget.alpha = 0;
		// The end step is found by its method name string, so renaming onPageAnimateInEnd means
		// changing this string too.
		CocosAction.RunAction(gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.3f, rootWidget, 0, 1),
			CCCallFunc.Create(gameObject, "onPageAnimateInEnd")));
	}

	private void onPageAnimateInEnd()
	{
		this.talentState = STATE_TALENT;
		this.tempCallback(this.tempParam);

		// Tutorial 6 plays only the first time; the flag is set before playing.
		if(!GameSystem.CurrentData.tutorialFlags[6])
		{
			GameSystem.CurrentData.tutorialFlags[6] = true;
			MonoMenu.Menu().playTutorial(6, null);
		}
	}

	protected override void onPageAnimateOut(CCCallFunc.CallbackWithParam callback, object param)
	{
		this.tempCallback = callback;
		this.tempParam = param;
		this.talentState = STATE_ANIMATING;

		if(favoriteMenu.isMenuOpening())
		{
			favoriteMenu.close();
		}

		CocosAction.RunAction(gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.3f, rootWidget, 1, 0),
			CCCallFunc.Create(gameObject, "onPageAnimateOutEnd")));
	}

	private void onPageAnimateOutEnd()
	{
		this.talentState = STATE_TALENT;
		this.tempCallback(this.tempParam);
	}

	public override bool isPageAnimating()
	{
		return talentState == STATE_ANIMATING;
	}
}
