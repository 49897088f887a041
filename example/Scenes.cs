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
		}

		// a popup window with its mask, content, message, buttons and checkbox
		public static MonoPopup Popup(Transform parent)
		{
			MonoPopup popup = Host.Fill(Host.Child<MonoPopup>(parent, "Popup"));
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
