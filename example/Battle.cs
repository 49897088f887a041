/*
 * Builds the battle scene in code and registers the monster prefab it spawns. BuildBattle creates
 * the MonoBattle root and passes the built parts along: the world camera goes to the field and the
 * UI, and the finished UI goes to the cube manager, which also gets the command window. The UI and
 * command-window builders set fields by hand, call Host.Fill, and only then move or hide objects,
 * because those later steps read what the fields hold after Fill. Field names reached through
 * reflection must match the Mono classes: GetField returns null for an unknown name, and the
 * SetValue call then throws.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ElementalCraft.Host
{
	public static partial class Scenes
	{
		// how long each of the monsters' actions plays
		static readonly string[] actions = { "Stand", "Walk", "Attack", "Cast", "Hit", "Death", "Revive" };

		// Battle: the 3-D field seen by the world camera, the UI seen by the UI camera, the cube panel and its windows
		public static void BuildBattle()
		{
			RegisterMonster();
			Camera uiCamera = Host.MainCamera("UICamera");
			MonoBattle battle = new GameObject("Battle").AddComponent<MonoBattle>();
			battle.uiCamera = uiCamera;
			battle.monoPopup = Popup(battle.transform);
			battle.worldObj = new GameObject("World");
			battle.worldCamera = Host.Child<Camera>(battle.worldObj.transform, "WorldCamera", new Vector3(64, 5, 50));
			battle.skyboxCamera = Host.Child<Camera>(battle.worldObj.transform, "SkyboxCamera");
			battle.battleField = BuildField(battle.worldObj.transform, battle.worldCamera);
			battle.battleUI = BuildBattleUI(battle.transform, battle.worldCamera, uiCamera);
			// The cube manager takes the finished UI, so BuildBattleUI must run first or the
			// manager's battleUI would be null.
			battle.cubeManager = BuildCubes(battle.transform, battle.battleUI);
			battle.aimTask = Host.Child<CCTask>(battle.transform, "Aim");
			UIWidget aim = battle.aimTask.gameObject.AddComponent<UIWidget>();
			// the aim shows itself, then turns for ever
			CCTask.Action show = new CCTask.Action { classType = "CCSetActive", target = aim.gameObject, bools = new[] { true } };
			// Minus 90 degrees about z every second is one full turn every four seconds, with no
			// end.
			CCTask.Action spin = new CCTask.Action { classType = "CCRepeatForever", children = new List<CCTask.Action> { new CCTask.Action { classType = "CCRotateBy", target = aim.gameObject, duration = 1, vectors = new[] { new Vector3(0, 0, -90) } } } };
			// The single schedule named Aim runs the sequence, so the aim is made active before
			// the spin starts.
			battle.aimTask.schedules = new[] { new CCTask.Schedule { name = "Aim", action = new CCTask.Action { classType = "CCSequence", children = new List<CCTask.Action> { show, spin } } } };
			Host.Fill(battle);
		}

		// the monsters' prefab: a character with its view, touch collider, bar and effect places and timed actions
		static void RegisterMonster()
		{
			GameObject prefab = new GameObject("Monster");
			MonoCharacter chara = prefab.AddComponent<MonoCharacter>();
			chara.viewObj = Host.Child(prefab.transform, "View", new Vector3(0, 1, 0));
			chara.barPosObj = Host.Child(prefab.transform, "Bar", new Vector3(0, 2.5f, 0));
			chara.effectPosObj = Host.Child(prefab.transform, "Effect", new Vector3(0, 1, 0.5f));
			chara.charaAnimation = chara.viewObj.AddComponent<Animation>();
			// One empty clip per name in actions, stored under that name: Attack and Cast last 1.2
			// s, every other action 0.8 s.
			foreach (string action in actions) chara.charaAnimation.AddClip(new AnimationClip { name = action, length = action == "Attack" || action == "Cast" ? 1.2f : 0.8f }, action);
			GameObject touch = Host.Child(prefab.transform, "Touch", new Vector3(0, 1, 0));
			// A 2 x 2 x 2 box centred on Touch, which is one unit up, so it spans 0 to 2 on y from
			// the prefab's origin.
			touch.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
			chara.charaTouch = touch.AddComponent<GTouch>();
			chara.charaTouch.useCollider = true;
			chara.charaTouch.touchCollider = touch.GetComponent<BoxCollider>();
			chara.attackTiming = 0.5f;
			// Anything that spawns monsters has to ask for this exact key.
			Engine.RegisterAsset("BattleField/Monster", prefab);
		}

		/// <summary>
		/// Makes the field under World and has the world camera follow the field's Center, at (64,
		/// 0, 64), through a GFollower added to the camera's object.
		/// </summary>
		static MonoBattleField BuildField(Transform world, Camera worldCamera)
		{
			MonoBattleField field = Host.Child<MonoBattleField>(world, "Field");
			field.worldCamera = worldCamera;
			field.follower = worldCamera.gameObject.AddComponent<GFollower>();
			field.followTarget = Host.Child(field.transform, "Center", new Vector3(64, 0, 64));
			field.follower.followTarget = field.followTarget;
			field.normalLookAt = new Vector3(0, 1, 0);
			field.normalRelative = new Vector3(0, 4, -10);
			// Ten particle systems, Effect0 to Effect9, in index order.
			field.particleEffects = Enumerable.Range(0, 10).Select(i => Host.Child<ParticleSystem>(field.transform, "Effect" + i)).ToArray();
			return field;
		}

		/// <summary>
		/// Character info with its buff prototype, three buff-item prototypes, four cost slots, six
		/// tutorials and the result screen, then Fill and a regrouping pass.
		/// </summary>
		static MonoBattleUI BuildBattleUI(Transform parent, Camera worldCamera, Camera uiCamera)
		{
			MonoBattleUI ui = Host.Child<MonoBattleUI>(parent, "BattleUI");
			ui.worldCamera = worldCamera;
			ui.uiCamera = uiCamera;
			ui.characterInfoPrototype = Host.Fill(Host.Child<MonoCharacterInfo>(ui.transform, "CharacterInfo"));
			ui.characterInfoPrototype.buffItemPrototype = Host.Fill(Host.Child<MonoBuffItem>(ui.characterInfoPrototype.transform, "Buff"));
			// Each name must be a public MonoBattleUI field that accepts a MonoBuffItem.
			foreach (string name in new[] { "spellEffectItemPrototype", "buffEffectItemPrototype", "monsterSkillItem" })
				typeof(MonoBattleUI).GetField(name).SetValue(ui, Host.Fill(Host.Child<MonoBuffItem>(ui.transform, name)));
			// cubeValueLabels[i] is the costLabel child of cubeObjs[i], for Cost0 to Cost3.
			ui.cubeObjs = Enumerable.Range(0, 4).Select(i => Host.Child(ui.transform, "Cost" + i)).ToArray();
			ui.cubeValueLabels = ui.cubeObjs.Select(o => Host.Child<UILabel>(o.transform, "costLabel")).ToArray();
			ui.tutorialRootWidget = Host.Child<UIWidget>(ui.transform, "tutorialRootWidget");
			// The tutorial touch and the result touch are sized from Screen.width and
			// Screen.height at build time.
			ui.tutorialTouch = Host.Touch(Host.Child(ui.tutorialRootWidget.transform, "Tutorial"), Screen.width, Screen.height);
			string[] tutorials = { "UI", "Attack", "Spell01", "Spell02", "Monster", "Skill" };
			ui.tutorialObjs = tutorials.Select(t => Host.Child(ui.tutorialRootWidget.transform, "Tutorial" + t)).ToArray();
			// For "Spell01" this sets tutorialSpell01Label to the label of that name under
			// TutorialSpell01, so array order ties each label to its object.
			for (int i = 0; i < tutorials.Length; i++)
				typeof(MonoBattleUI).GetField("tutorial" + tutorials[i] + "Label").SetValue(ui, Host.Child<UILabel>(ui.tutorialObjs[i].transform, "tutorial" + tutorials[i] + "Label"));
			// Index 4 is "Monster", so the range object goes under TutorialMonster.
			ui.tutorialMonsterRangeObj = Host.Child(ui.tutorialObjs[4].transform, "tutorialMonsterRangeObj");
			ui.resultObj = Host.Child(ui.transform, "Result");
			ui.resultTouch = Host.Touch(Host.Child(ui.resultObj.transform, "ResultTouch"), Screen.width, Screen.height);
			Host.Fill(ui);
			// After Fill, each result, victory, lvup or failed component sitting directly under
			// the UI moves onto resultObj with its local position kept. Components on resultObj's
			// own object are skipped so it never becomes its own child, and ResultTouch, already
			// under resultObj, stays put.
			foreach (var f in typeof(MonoBattleUI).GetFields().Where(f => f.Name.StartsWith("result") || f.Name.StartsWith("victory") || f.Name.StartsWith("lvup") || f.Name.StartsWith("failed")))
				if (f.GetValue(ui) is Component c && c.gameObject != ui.resultObj && c.transform.parent == ui.transform) c.transform.SetParent(ui.resultObj.transform, false);
			return ui;
		}

		// a 4 x 4 board of element cubes 110 pixels apart, the mask, the three buttons and the command window
		static MonoCubeManager BuildCubes(Transform parent, MonoBattleUI ui)
		{
			MonoCubeManager manager = Host.Child<MonoCubeManager>(parent, "Cubes", new Vector3(0, -200, 0));
			manager.battleUI = ui;
			manager.cubes = Enumerable.Range(0, 16).Select(i =>
			{
				// Cube i goes to column i % 4 and row i / 4, so x runs -165 to 165 and y 165 down
				// to -165. For example, cube 6 lands at (55, 55).
				MonoCube cube = Host.Child<MonoCube>(manager.transform, "Cube" + i, new Vector3(-165 + 110 * (i % 4), 165 - 110 * (i / 4), 0));
				cube.rootWidget = cube.gameObject.AddComponent<UIWidget>();
				cube.elements = Enumerable.Range(0, 4).Select(e => Host.Child<UIWidget>(cube.transform, "Element" + e)).ToArray();
				// Each touch is 100 x 100, leaving 10 pixels between neighbours.
				cube.cubeTouch = Host.Touch(cube.gameObject, 100, 100);
				Host.Fill(cube);
				// This follows Host.Fill because it reads the three marks from the filled cube;
				// all of them start hidden.
				foreach (UIWidget mark in new[] { cube.selectedWidget, cube.errorWidget, cube.lineWidget }) mark.gameObject.SetActive(false);
				return cube;
			}).ToArray();
			manager.spellButtonObj = Host.Child(manager.transform, "Spells", new Vector3(400, 100, 0));
			manager.skillButtonObj = Host.Child(manager.transform, "Skills", new Vector3(400, 0, 0));
			manager.attackButtonObj = Host.Child(manager.transform, "Attack", new Vector3(400, -100, 0));
			// The window goes under the battle object, not the board, so it is free of the board's
			// 200-pixel offset.
			manager.commandWindow = BuildCommandWindow(parent);
			return Host.Fill(manager);
		}

		/// <summary>
		/// One page per type, each with a scroll and a prototype item and stored by name, then
		/// regrouped onto pages and buttons after Fill and hidden.
		/// </summary>
		static MonoCommandWindow BuildCommandWindow(Transform parent)
		{
			MonoCommandWindow window = Host.Child<MonoCommandWindow>(parent, "CommandWindow");
			foreach (string type in new[] { "spell", "skill", "info" })
			{
				GameObject page = Host.Child(window.transform, type + "Window");
				// A 700 x 500 touch aligned to its top centre, 250 pixels above the window's
				// origin.
				GTouchScroll scroll = Host.Child<GTouchScroll>(page.transform, type + "Scroll", new Vector3(0, 250, 0));
				scroll.touchSize = new Vector2(700, 500);
				scroll.touchAlign = GTouch.Align.TopCenter;
				GScrollView view = scroll.gameObject.AddComponent<GScrollView>();
				GameObject content = Host.Child(scroll.transform, "Content");
				scroll.scrollTargets = new[] { new GTouchScroll.ScrollObject { target = content } };
				MonoCommandItem item = Host.Child<MonoCommandItem>(content.transform, type + "Item");
				// Only "spell" and "skill" have their own cases; any other string, here "info",
				// gets Type.Info.
				item.itemType = type == "spell" ? MonoCommandItem.Type.Spell : type == "skill" ? MonoCommandItem.Type.Skill : MonoCommandItem.Type.Info;
				item.rootWidget = item.gameObject.AddComponent<UIWidget>();
				item.toggle = item.gameObject.AddComponent<UIToggle>();
				// All three prototypes share toggle group 1, and each starts active.
				item.toggle.group = 1;
				item.toggle.startsActive = true;
				item.cubeObjs = Enumerable.Range(0, 4).Select(i => Host.Child(item.transform, "Cost" + i)).ToArray();
				item.cubeCostLabels = item.cubeObjs.Select(o => Host.Child<UILabel>(o.transform, "costLabel")).ToArray();
				item.btnSelectObj = item.gameObject;
				view.prototypeItem = Host.Fill(item);
				// For "skill" these are skillWindowObj, skillTouchScroll and skillScrollView.
				typeof(MonoCommandWindow).GetField(type + "WindowObj").SetValue(window, page);
				typeof(MonoCommandWindow).GetField(type + "TouchScroll").SetValue(window, scroll);
				typeof(MonoCommandWindow).GetField(type + "ScrollView").SetValue(window, view);
			}
			Host.Fill(window);
			foreach (var f in typeof(MonoCommandWindow).GetFields())
			{
				// A field with none of the three prefixes gets no page and stays put, as does any
				// component already below some other object.
				GameObject page = f.Name.StartsWith("spell") ? window.spellWindowObj : f.Name.StartsWith("skill") ? window.skillWindowObj : f.Name.StartsWith("info") ? window.infoWindowObj : null;
				if (f.GetValue(window) is Component c && page != null && c.transform.parent == window.transform) c.transform.SetParent(page.transform, false);
			}
			// each button's label on the button (spellCloseLabel on spellCloseButton)
			foreach (var f in typeof(MonoCommandWindow).GetFields().Where(f => f.Name.EndsWith("Label")))
				if (typeof(MonoCommandWindow).GetField(f.Name.Replace("Label", "Button"))?.GetValue(window) is UIButton button) ((UILabel)f.GetValue(window)).transform.SetParent(button.transform, false);
			window.gameObject.SetActive(false);
			return window;
		}
	}
}
