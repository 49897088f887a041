/*
 * Builds the menu scene in code: a UI root, the MonoMenu with its popup and tab prototype, and
 * three pages in the order stage, talent, system. After Fill, BuildMenu gathers every tutorial
 * part under tutorialRootWidget and hides it. The talent page is laid out from
 * GameSystem.LoadTalentLinkData: the node with the most links sits on the left, its direct links
 * form a column, and each further node is placed one step right of the node that first reached it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ElementalCraft.Host
{
	public static partial class Scenes
	{
		// Menu: the three tabs, the player panel, the tutorials and the pages for stages, talents and the system
		public static void BuildMenu()
		{
			Host.MainCamera();
			new GameObject("UI Root").AddComponent<UIRoot>();
			MonoMenu menu = new GameObject("Menu").AddComponent<MonoMenu>();
			menu.monoPopup = Popup(menu.transform);
			MenuFunctionItem tab = Host.Child<MenuFunctionItem>(menu.transform, "Tab", new Vector3(0, 320, 0));
			tab.rootWidget = tab.gameObject.AddComponent<UIWidget>();
			tab.itemTouch = Host.Touch(tab.gameObject, 400, 60);
			Host.Fill(tab);
			// countLabel is moved onto countObj only after Host.Fill, when both fields are read.
			tab.countLabel.transform.SetParent(tab.countObj.transform, false);
			menu.functionItemPrototype = tab;
			// menuPages keeps this order: stage at 0, talent at 1, system at 2.
			menu.menuPages = new PageLevel[] { BuildStagePage(menu.transform), BuildTalentPage(menu.transform), BuildSystemPage(menu.transform) };
			Host.Fill(menu);
			// Every field starting with tutorial, except the root widget itself, moves under the
			// root. A component field moves its object, and any other value is cast to GameObject.
			foreach (var f in typeof(MonoMenu).GetFields())
				if (f.Name.StartsWith("tutorial") && f.Name != "tutorialRootWidget")
					((f.GetValue(menu) as Component)?.gameObject ?? (GameObject)f.GetValue(menu)).transform.SetParent(menu.tutorialRootWidget.transform, false);
			// These three labels must move after the loop, which has just put them under the root,
			// so that they end up on their own objects.
			menu.tutorialTalent01Label.transform.SetParent(menu.tutorialTalent01Obj.transform, false);
			menu.tutorialTalent02Label.transform.SetParent(menu.tutorialTalent02Obj.transform, false);
			menu.tutorialDifficultyLabel.transform.SetParent(menu.tutorialDifficultyObj.transform, false);
			// The loop has already moved the tutorial touch under the root; here it is sized to
			// the whole screen and renamed Tutorial.
			Host.Touch(menu.tutorialTouch.gameObject, Screen.width, Screen.height).name = "Tutorial";
			menu.tutorialRootWidget.gameObject.SetActive(false);
		}

		// a "Flash" schedule: the new-text mark fades out and in for ever
		static void Flash(MonoMenuItem item)
		{
			UIWidget mark = item.newTextObj.AddComponent<UIWidget>();
			CCTask.Action fade = new CCTask.Action { classType = "CCNGUIAlphaTo", duration = 0.5f, integers = new[] { 1 }, objects = new Object[] { mark }, floats = new[] { 1f, 0.3f } };
			CCTask.Action back = new CCTask.Action { classType = "CCNGUIAlphaTo", duration = 0.5f, integers = new[] { 1 }, objects = new Object[] { mark }, floats = new[] { 0.3f, 1f } };
			// Alpha goes from 1 to 0.3 in 0.5 s and back again in another 0.5 s, so each 1 s
			// sequence leaves the mark at full alpha before it repeats.
			CCTask.Action seq = new CCTask.Action { classType = "CCSequence", duration = 1, children = new List<CCTask.Action> { fade, back } };
			item.newTextTask.schedules = new[] { new CCTask.Schedule { name = "Flash", action = new CCTask.Action { classType = "CCRepeatForever", children = new List<CCTask.Action> { seq } } } };
		}

		static T Page<T>(Transform parent, string name) where T : PageLevel
		{
			T page = Host.Child<T>(parent, name);
			page.rootWidget = page.gameObject.AddComponent<UIWidget>();
			return page;
		}

		// a page's back button at the bottom left, its widget on itself and its label on it
		static GameObject BackButton(Transform page, string name, out UILabel label)
		{
			// (-500, -300) puts the button at the page's bottom left. The label comes back through
			// out, so callers can store it straight into their backButtonLabel field.
			GameObject back = Host.Child(page, name, new Vector3(-500, -300, 0));
			back.AddComponent<UIWidget>();
			label = Host.Child<UILabel>(back.transform, "backButtonLabel");
			return back;
		}

		static PageStage BuildStagePage(Transform parent)
		{
			PageStage page = Page<PageStage>(parent, "PageStage");
			page.mainStageObj = Host.Child(page.transform, "MainStages");
			page.mainItemPrototype = Item(Host.Child<MonoMenuItem>(page.mainStageObj.transform, "MainStage"), "MainStage");
			page.subStageObj = Host.Child(page.transform, "SubStages");
			page.subItemTouchScroll = Host.Child<GTouchScroll>(page.subStageObj.transform, "SubStageScroll");
			page.subItemPrototype = Item(Host.Child<MonoMenuItem>(page.subItemTouchScroll.transform, "SubStage"), "SubStage");
			Flash(page.mainItemPrototype);
			Flash(page.subItemPrototype);
			page.subItemTouchScroll.touchSize = new Vector2(600, 500);
			// The prototype's parent is the SubStageScroll object, so the scroll moves itself
			// together with every sub stage item under it.
			page.subItemTouchScroll.scrollTargets = new[] { new GTouchScroll.ScrollObject { target = page.subItemPrototype.transform.parent.gameObject } };
			// A 200 x 60 touch at (-500, 250), holding the Normal and Hard widgets and their
			// labels.
			page.difficultyTouch = Host.Touch(Host.Child(page.transform, "Difficulty", new Vector3(-500, 250, 0)), 200, 60);
			page.difficultyTouch.gameObject.AddComponent<UIWidget>();
			page.normalWidget = Host.Child<UIWidget>(page.difficultyTouch.transform, "Normal");
			page.hardWidget = Host.Child<UIWidget>(page.difficultyTouch.transform, "Hard");
			page.normalLabel = Host.Child<UILabel>(page.normalWidget.transform, "normalLabel");
			page.hardLabel = Host.Child<UILabel>(page.hardWidget.transform, "hardLabel");
			page.backButtonObj = BackButton(page.transform, "StageBack", out page.backButtonLabel);
			page.itemRangeWidget = Host.Child<UIWidget>(page.transform, "ItemRange");
			page.itemRangeWidget.height = 500;
			page.itemRangeWidget.gameObject.AddComponent<BoxCollider>();
			return page;
		}

		static PageSystem BuildSystemPage(Transform parent)
		{
			PageSystem page = Page<PageSystem>(parent, "PageSystem");
			page.systemItemsObj = Host.Child(page.transform, "SystemItems");
			page.systemItemPrototype = Item(Host.Child<MonoMenuItem>(page.systemItemsObj.transform, "SystemItem"), "SystemItem");
			page.saveDataItemsObj = Host.Child(page.transform, "SaveDataItems");
			page.saveDataItemPrototype = Item(Host.Child<MonoSaveDataItem>(page.saveDataItemsObj.transform, "Slot"), "Slot");
			page.saveDataItemRangeWidget = Host.Child<UIWidget>(page.saveDataItemsObj.transform, "SlotRange");
			page.saveDataItemRangeWidget.height = 500;
			page.backButtonObj = BackButton(page.transform, "SystemBack", out page.backButtonLabel);
			return page;
		}

		// one node per row of TalentLink.json, linked as its LINK column says
		static PageTalent BuildTalentPage(Transform parent)
		{
			PageTalent page = Page<PageTalent>(parent, "PageTalent");
			// Keyed by talent name; each entry lists the names it links to. Every listed name must
			// also be a key, or the lookups below throw KeyNotFoundException.
			Dictionary<string, TalentLinkData> links = GameSystem.LoadTalentLinkData();
			Dictionary<string, MonoTalentNode> nodes = new Dictionary<string, MonoTalentNode>();
			Transform graph = Host.Child(page.transform, "Graph").transform;
			Transform lines = Host.Child(page.transform, "Lines").transform;
			// the root (the node with the most links) on the left, each chain from it on its own row
			string root = links.Values.OrderByDescending(l => l.links.Length).First().key;
			Dictionary<string, Vector3> places = new Dictionary<string, Vector3> { { root, new Vector3(-560, 0, 0) } };
			Queue<string> open = new Queue<string>(links[root].links);
			// The root's direct links form a column 90 to its right: row 0 at y 150, row 1 at 50,
			// row 2 at -50, and so on.
			for (int row = 0; row < links[root].links.Length; row++) places[links[root].links[row]] = new Vector3(-470, 150 - 100 * row, 0);
			// Breadth-first from the root: an unplaced link goes 90 to the right of whichever node
			// reaches it first, and placed nodes never move. With a chain root, A, B and A in row
			// 0, B lands at (-380, 150).
			while (open.Count > 0)
			{
				string k = open.Dequeue();
				foreach (string l in links[k].links.Where(l => !places.ContainsKey(l)))
				{
					places[l] = places[k] + new Vector3(90, 0, 0);
					open.Enqueue(l);
				}
			}
			// Every key needs a place, so a talent that cannot be reached from the root makes
			// places[data.key] throw.
			foreach (TalentLinkData data in links.Values)
			{
				MonoTalentNode node = Host.Child<MonoTalentNode>(graph, data.key, places[data.key]);
				node.talentName = data.key;
				node.nodeType = data.key == root ? MonoTalentNode.Type.Root : MonoTalentNode.Type.Child;
				node.gameObject.AddComponent<BoxCollider>().size = new Vector3(60, 60, 1);
				node.gameObject.AddComponent<UIWidget>();
				Host.Fill(node);
				nodes[data.key] = node;
			}
			Dictionary<string, MonoTalentWiringLine> wires = new Dictionary<string, MonoTalentWiringLine>();
			foreach (MonoTalentNode node in nodes.Values)
				node.links = links[node.talentName].links.Select(k =>
				{
					// The smaller name by string.Compare goes first, so the link A to B and the
					// link B to A both map to "A-B" and share one wiring line.
					string pair = string.Compare(k, node.talentName) < 0 ? k + "-" + node.talentName : node.talentName + "-" + k;
					if (!wires.TryGetValue(pair, out MonoTalentWiringLine line))
					{
						wires[pair] = line = Host.Child<MonoTalentWiringLine>(lines, pair);
						// Only a newly made line gets a Line sprite child; a reused line keeps the
						// one it already has.
						line.linePrototypeSprite = Host.Child<UISprite>(line.transform, "Line");
					}
					return new MonoTalentNode.TalentLink { linkNode = nodes[k], linkLine = line };
				}).ToArray();
			page.talentNodes = nodes.Values.ToArray();
			page.favoriteButtonObj = Host.Child(page.transform, "Favorites", new Vector3(500, -300, 0));
			page.favoriteMenu = BuildFavoriteMenu(page.transform);
			Host.Fill(page);
			return page;
		}

		// six favourite slots in a toggle group, with save, load, rename and close
		static MonoFavoriteMenu BuildFavoriteMenu(Transform parent)
		{
			MonoFavoriteMenu favorites = Host.Child<MonoFavoriteMenu>(parent, "FavoriteMenu");
			favorites.contentObj = Host.Child(favorites.transform, "Content");
			MonoFavoriteItem item = Host.Child<MonoFavoriteItem>(favorites.contentObj.transform, "Favorite", new Vector3(-250, 200, 0));
			item.toggle = item.gameObject.AddComponent<UIToggle>();
			item.toggle.group = 10;
			item.favoriteNameLabel = Host.Child<UILabel>(item.transform, "favoriteNameLabel");
			// talentValue0 to talentValue9 on each slot.
			item.talentValues = Enumerable.Range(0, 10).Select(i => Host.Child<UILabel>(item.transform, "talentValue" + i)).ToArray();
			favorites.itemPrototype = item;
			foreach (string name in new[] { "save", "load", "rename", "close" })
			{
				// For "save" this sets saveButton and saveBtnLabel, with the label made under the
				// button; both fields must exist on MonoFavoriteMenu.
				UIButton button = Host.Child<UIButton>(favorites.contentObj.transform, name + "Button");
				typeof(MonoFavoriteMenu).GetField(name + "Button").SetValue(favorites, button);
				typeof(MonoFavoriteMenu).GetField(name + "BtnLabel").SetValue(favorites, Host.Child<UILabel>(button.transform, name + "BtnLabel"));
			}
			return Host.Fill(favorites);
		}
	}
}
