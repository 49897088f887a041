using System;
using UnityEngine;

namespace ElementalCraft.Host
{
	// what each scene file would hold, built in code and wired as the scene wires it
	public static partial class Scenes
	{
		public static void Register()
		{
			Host.scenes["Init"] = BuildInit;
			Host.scenes["Load"] = BuildLoad;
			Host.scenes["Home"] = BuildHome;
			Host.scenes["Menu"] = BuildMenu;
			Host.scenes["Battle"] = BuildBattle;
		}

		// a list item: its widget on itself, a button (the item, tapped by its name), labels
		public static T Item<T>(T item, string name) where T : MonoBehaviour
		{
			item.name = name;
			item.gameObject.AddComponent<UIWidget>().height = 80;
			Host.Fill(item);
			foreach (var f in typeof(T).GetFields())
			{
				if (f.FieldType == typeof(UIWidget)) f.SetValue(item, item.GetComponent<UIWidget>());
				if (f.FieldType == typeof(UIButton)) f.SetValue(item, item.gameObject.AddComponent<UIButton>());
			}
			return item;
		}

		static MonoVolume Volume(MonoVolume volume, float y)
		{
			volume.transform.localPosition = new Vector3(0, y, 0);
			volume.barRangeSize = new Vector2(400, 40);
			volume.focusSize = new Vector2(40, 40);
			Host.Fill(volume);
			Host.Touch(volume.barRangeTouch.gameObject, 400, 40).name = volume.name;
			Host.Touch(volume.fullscreenTouch.gameObject, Screen.width * 2, Screen.height * 2);
			return volume;
		}

		// Home: the title list, three save slots, options with two sliders and the login hint, the staff roll
		public static void BuildHome()
		{
			Host.MainCamera();
			MonoHome home = new GameObject("Home").AddComponent<MonoHome>();
			home.monoPopup = Popup(home.transform);
			home.worldCamera = Host.Child<Camera>(home.transform, "WorldCamera");
			home.selectItemPrototype = Item(Host.Child<MonoMenuItem>(home.transform, "Selection"), "Selection");
			home.saveDataItemPrototype = Item(Host.Child<MonoSaveDataItem>(home.transform, "Slot"), "Slot");
			home.optionMusicVolume = Volume(Host.Child<MonoVolume>(home.transform, "MusicVolume"), 100);
			home.optionSoundVolume = Volume(Host.Child<MonoVolume>(home.transform, "SoundVolume"), 0);
			home.staffScroll = Host.Child<GTouchScroll>(home.transform, "Staff");
			home.worldObj = new GameObject("World");
			Host.Fill(home);
			foreach (var f in typeof(MonoHome).GetFields())
			{
				Component c = f.GetValue(home) as Component;
				GameObject page = f.Name.StartsWith("option") ? home.pageSettingObj : f.Name.StartsWith("staff") ? home.pageStaffObj : null;
				if (c != null && page != null) c.transform.SetParent(page.transform, false);
			}
			home.selectItemPrototype.transform.SetParent(home.pageSelectionObj.transform, false);
			home.saveDataItemPrototype.transform.SetParent(home.pageLoadDataObj.transform, false);
			home.optionSoundTouch = Host.Touch(home.optionSoundVolume.barRangeTouch.gameObject, 400, 40);
			Host.Touch(home.optionLoginHintTouch.gameObject, 400, 40).name = "LoginHint";
			home.optionLoginHintTouch.transform.localPosition = new Vector3(0, -100, 0);
			home.backButtonObj.name = "Back";
			home.backButtonLabel.transform.SetParent(home.backButtonObj.transform, false);
			foreach (GameObject go in new[] { home.backButtonObj, home.pageSettingObj, home.pageStaffObj }) go.AddComponent<UIWidget>();
			// the credits scroll up inside the clip panel, the staff touch area over it
			GameObject credits = Host.Child(home.staffClipPanel.transform, "Credits");
			foreach (var f in typeof(MonoHome).GetFields())
				if (f.Name.StartsWith("staff") && f.FieldType == typeof(UILabel)) ((UILabel)f.GetValue(home)).transform.SetParent(credits.transform, false);
			home.staffSpecialValueLabel.transform.localPosition = new Vector3(0, -900, 0);
			home.staffClipPanel.baseClipRegion = new Vector4(0, 0, 600, 400);
			home.staffScroll.scrollTargets = new[] { new GTouchScroll.ScrollObject { target = credits } };
			home.staffScroll.scrollAxisY = true;
			home.staffScroll.touchAlign = GTouch.Align.TopCenter;
		}

		// a popup window with its mask, content, message, buttons and checkbox
		public static MonoPopup Popup(Transform parent)
		{
			MonoPopup popup = Host.Fill(Host.Child<MonoPopup>(parent, "Popup"));
			popup.btnYesLabel.transform.SetParent(popup.yesButton.transform, false);
			popup.btnNoLabel.transform.SetParent(popup.noButton.transform, false);
			popup.btnOKLabel.transform.SetParent(popup.okButton.transform, false);
			return popup;
		}

		// Boot: the logo on a white background, a fullscreen touch to skip it, the sign-in prompt
		public static void BuildInit()
		{
			Host.MainCamera();
			MonoInit init = new GameObject("Init").AddComponent<MonoInit>();
			init.popupWindow = Popup(init.transform);
			Host.Fill(init);
			init.whiteBGSprite.name = "Logo";
			Host.Touch(init.fullscreenTouch.gameObject, Screen.width, Screen.height).name = "Fullscreen";
			EventDelegate onCheck = new EventDelegate(init, "onLoginHintCheckBoxChanged");
			onCheck.parameters[0].obj = init.popupWindow.checkBoxToggle;
			onCheck.parameters[0].field = "value";
			EventDelegate.Add(init.popupWindow.checkBoxToggle.onChange, onCheck);
		}

		// Load: the loading label, then the next scene
		public static void BuildLoad()
		{
			Host.MainCamera();
			Host.Fill(new GameObject("Load").AddComponent<MonoLoad>());
		}

		// the action library's example scene: the script and its two targets; prints their positions
		public static void RunActionExample(float seconds)
		{
			Engine.Reset();
			Debug.logger = s => Console.WriteLine("log: " + s);
			Camera cam = Host.MainCamera();
			GameObject target1 = new GameObject("Target1"), target2 = new GameObject("Target2");
			CocosActionExampleScript script = new GameObject("Example").AddComponent<CocosActionExampleScript>();
			script.actionTarget1 = target1;
			script.actionTarget2 = target2;
			for (float t = 0; t < seconds; t += 0.5f)
			{
				Engine.Run(0.5f);
				Console.WriteLine(string.Format("t={0:F1} {1} {2} {3} / {4} {5} {6}", Time.time,
					target1.name, target1.transform.localPosition, target1.transform.localEulerAngles,
					target2.name, target2.transform.localPosition, target2.transform.localEulerAngles));
			}
		}
	}
}
