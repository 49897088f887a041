using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ElementalCraft.Host
{
	// The host's part: what the scene files and the player would do. It builds objects, steps frames,
	// and turns typed commands into taps and drags.
	public static class Host
	{
		/// <summary>
		/// Scene name to builder. Engine.sceneBuilder looks names up here, so a scene must be added
		/// before it is loaded.
		/// </summary>
		public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static TextWriter output = Console.Out;

		// a fresh world: the engine reset, the save in the given file, the scene builders registered
		public static void Start(string savePath, string firstScene)
		{
			// The reset comes first so that the save path, placeholder and builder set below
			// belong to the fresh engine.
			Engine.Reset();
			PlayerPrefs.path = savePath;
			Resources.placeholder = Blank;
			Engine.sceneBuilder = name =>
			{
				// An unknown name prints a note rather than throwing.
				if (scenes.TryGetValue(name, out Action build)) build();
				else output.WriteLine("(no scene " + name + ")");
			};
			// Registration has to come before LoadScene, or the first scene's name would find no
			// builder.
			Scenes.Register();
			UnityEngine.SceneManagement.SceneManager.LoadScene(firstScene);
			Engine.Frame();
		}

		// missing art: blank sounds, skybox materials and terrains
		static Object Blank(string path)
		{
			if (path.StartsWith("BGM/") || path.StartsWith("SFX/")) return new AudioClip { name = path };
			if (path.StartsWith("SkyBox/")) return new Material((Shader)null) { name = path };
			// Any other path returns null. A terrain is a new empty object, registered under its
			// full path.
			if (!path.StartsWith("Terrain/")) return null;
			// Substring(8) drops the 8-character "Terrain/" prefix, so "Terrain/Hill" names the
			// object "Hill".
			GameObject terrain = new GameObject(path.Substring(8));
			Engine.RegisterAsset(path, terrain);
			return terrain;
		}

		// the camera a scene sees through: orthographic, one world unit a screen pixel, centre at the origin
		public static Camera MainCamera(string name = "Main Camera")
		{
			Camera cam = new GameObject(name).AddComponent<Camera>();
			cam.tag = "MainCamera";
			cam.orthographic = true;
			// Half the screen height as orthographic size makes the view exactly Screen.height
			// world units tall, so 1080 pixels show 1080 units.
			cam.orthographicSize = Screen.height / 2f;
			// At z -100 the camera sits in front of objects at z 0.
			cam.transform.position = new Vector3(0, 0, -100);
			return cam;
		}

		public static GameObject Child(Transform parent, string name, Vector3 localPosition = default(Vector3))
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = localPosition;
			return go;
		}

		public static T Child<T>(Transform parent, string name, Vector3 localPosition = default(Vector3)) where T : Component
		{
			return Child(parent, name, localPosition).AddComponent<T>();
		}

		// a touch area of the given size, centred on its object
		public static GTouch Touch(GameObject go, float width, float height, GameObject callBackTarget = null)
		{
			GTouch touch = go.GetComponent<GTouch>() ?? go.AddComponent<GTouch>();
			touch.touchSize = new Vector2(width, height);
			touch.touchAlign = GTouch.Align.MidCenter;
			touch.callBackTarget = callBackTarget;
			return touch;
		}

		// fills each unset public GameObject or Component field with a new child object of that type
		public static T Fill<T>(T component) where T : Component
		{
			foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				// Fields that already hold a live object are kept. The cast to Object brings in
				// Unity's null check, so a destroyed object counts as unset.
				if (f.GetValue(component) as Object != null) continue;
				if (f.FieldType == typeof(GameObject))
					f.SetValue(component, Child(component.transform, f.Name));
				else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType != typeof(Transform))
					f.SetValue(component, Child(component.transform, f.Name).AddComponent(f.FieldType));
			}
			return component;
		}

		public static Vector2 ScreenPoint(GameObject go)
		{
			GTouch touch = go.GetComponent<GTouch>();
			Camera cam = (touch != null ? touch.useCamera : null) ?? Camera.main;
			// With a collider the point is the centre of the collider's bounds; otherwise it is
			// the centre of the touch range.
			if (touch != null && touch.useCollider)
			{
				Collider collider = touch.touchCollider ?? go.GetComponent<Collider>();
				return cam.WorldToScreenPoint(collider.bounds.center);
			}
			Vector3 world = go.transform.position;
			if (touch != null)
			{
				Rect r = touch.getTouchRange();
				Vector3 s = go.transform.lossyScale;
				// Moves from the object's origin to the centre of its touch range along the
				// camera's axes, scaled by lossyScale. A range starting at x -50 with width 100
				// has its centre at 0.
				world += cam.transform.right * (r.x + r.width / 2) * s.x + cam.transform.up * (r.y + r.height / 2) * s.y;
			}
			return cam.WorldToScreenPoint(world);
		}

		// the active object so named, or the button or touch area around the active label showing that text
		public static GameObject Target(string name)
		{
			// An active object with that exact name wins. Otherwise the first active label showing
			// that text is used, climbing to its nearest ancestor that can take a tap.
			GameObject go = Engine.Find(name);
			if (go != null && go.activeInHierarchy) return go;
			foreach (GameObject root in Engine.rootObjects)
				foreach (UILabel label in root.GetComponentsInChildren<UILabel>())
					if (label.text == name)
						for (Transform t = label.transform; t != null; t = t.parent)
							if (t.GetComponent<UIButton>() != null || t.GetComponent<GTouch>() != null || t.GetComponent<UIEventListener>() != null || t.GetComponent<UIToggle>() != null) return t.gameObject;
			return null;
		}

		// presses and releases the touch area, or clicks the NGUI button, of the object so named
		public static bool Tap(string name)
		{
			GameObject go = Target(name);
			if (go == null) return false;
			// GTouch areas get a real screen tap; anything else goes through UICamera.Click
			// followed by one frame.
			if (go.GetComponent<GTouch>() != null)
			{
				Engine.Tap(ScreenPoint(go));
				return true;
			}
			bool clicked = UICamera.Click(go);
			Engine.Frame();
			return clicked;
		}

		public static bool Drag(string name, float dx, float dy, int steps = 10)
		{
			GameObject go = Target(name);
			if (go == null) return false;
			Vector2 p = ScreenPoint(go);
			Engine.Press(p.x, p.y);
			Engine.Frame();
			for (int i = 1; i <= steps; i++)
			{
				// Moves in equal steps, one frame each, and ends exactly at p + (dx, dy). With dx
				// 100 over 10 steps it moves 10 pixels a frame.
				Engine.Move(p.x + dx * i / steps, p.y + dy * i / steps);
				Engine.Frame();
			}
			Engine.Release(p.x + dx, p.y + dy);
			Engine.Frame();
			Engine.Frame();
			return true;
		}

		// the active labels' texts, as the screen shows them
		public static List<string> Show()
		{
			List<string> lines = new List<string>();
			foreach (GameObject root in Engine.rootObjects)
				foreach (UILabel label in root.GetComponentsInChildren<UILabel>())
					if (label.enabled && label.alpha > 0 && !string.IsNullOrEmpty(label.text)) lines.Add(label.name + ": " + label.text);
			return lines;
		}

		// runs one typed command; false when it asks to quit
		public static bool Command(string line)
		{
			// The line splits into at most two parts, so the argument keeps its inner spaces and
			// names may contain them.
			string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			string arg = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "wait":
					Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture));
					break;
				case "tap":
					if (!Tap(arg)) output.WriteLine("(nothing to tap named " + arg + ")");
					break;
				case "drag":
					string[] d = arg.Split(' ');
					// The last two words are DX and DY and everything before them is the name, so
					// "drag Fire Stone 30 -20" drags "Fire Stone" by (30, -20). Numbers use the
					// invariant culture, so the decimal point is always ".".
					if (d.Length < 3 || !Drag(string.Join(" ", d, 0, d.Length - 2), float.Parse(d[d.Length - 2], CultureInfo.InvariantCulture), float.Parse(d[d.Length - 1], CultureInfo.InvariantCulture)))
						output.WriteLine("(nothing to drag named " + arg + ")");
					break;
				case "hold":
					string[] h = arg.Split(' ');
					float seconds = 0;
					// Hold splits the same way: the final word is the seconds and the rest is the
					// name. An unparsable time or an unknown name both print the note.
					GameObject held = h.Length >= 2 && float.TryParse(h[h.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? Target(string.Join(" ", h, 0, h.Length - 1)) : null;
					if (held == null) { output.WriteLine("(nothing to hold named " + arg + ")"); break; }
					Vector2 p = ScreenPoint(held);
					Engine.Press(p.x, p.y);
					// The press stays down through the whole Engine.Run before it is released.
					Engine.Run(seconds);
					Engine.Release(p.x, p.y);
					Engine.Frame();
					break;
				case "type":
					TouchScreenKeyboard.Type(arg);
					Engine.Frame();
					break;
				case "back":
					Input.PressBack();
					Engine.Frame();
					break;
				case "show":
					output.WriteLine("[" + Engine.currentScene + "]");
					foreach (string l in Show()) output.WriteLine("  " + l);
					break;
				case "quit":
					return false;
				default:
					output.WriteLine("commands: wait SECONDS | tap NAME | hold NAME SECONDS | drag NAME DX DY | type TEXT | back | show | quit");
					break;
			}
			return true;
		}
	}
}
