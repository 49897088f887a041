using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ElementalCraft.Host
{
	// the framework's components that no game scene holds, each on its own object with its fields set as a scene sets them
	public static partial class Scenes
	{
		// one scene of them all: the stick pushed, the dialogue typing, the list scrolled; prints what each produced
		public static void RunComponentExample(float seconds)
		{
			Engine.Reset();
			Camera cam = Host.MainCamera();
			GameObject scene = new GameObject("Components");
			scene.SetActive(false);
			Listener listener = Host.Child<Listener>(scene.transform, "Listener");
			GTouchStick stick = Stick(scene.transform);
			GDialogue dialogue = Dialogue(scene.transform, "Hello,[/br]<k>world</k>!", true);
			dialogue.typeEndListener = listener.gameObject;
			dialogue.typeEndCallback = "onTypeEnd";
			GCurveRenderer curve = Curve(scene.transform);
			GCameraClipping clipping = Clipping(scene.transform, cam);
			GOrthographic ortho = Orthographic(scene.transform);
			GImage image = Image(scene.transform);
			GPhysic body = Physic(scene.transform);
			GPathRecorder walker = PathRecorder(scene.transform);
			NGUIScrollView list = MenuList(scene.transform);
			scene.SetActive(true);
			Engine.Frame();

			GScenario.Perform(new Wait(), listener.gameObject, "onScenarioEnd", "after 1 s");
			walker.startRecordPath();
			CocosAction.RunAction(walker.gameObject, CCMoveBy.Create(1, new Vector3(10, 0, 0)));
			list.setItemData(Enumerable.Range(0, 20).Select(i => new Entry { text = i == 0 ? "Header" : "No." + i }).ToArray());
			Vector2 centre = Host.ScreenPoint(stick.gameObject);
			Engine.Press(centre.x, centre.y);
			for (float t = 0; t < seconds; t += Engine.frameTime)
			{
				float done = Mathf.Min(t, 1);
				Engine.Move(centre.x + 30 * done, centre.y + 40 * done);
				list.scrollView.transform.localPosition = new Vector3(0, 150 * done, 0);
				Engine.Frame();
			}

			Console.WriteLine(string.Format("GTouchStick: angle {0:F1}, distance {1:F1}", stick.getAngle(), stick.getDistance()));
			Console.WriteLine("GDialogue: typed \"" + string.Concat(dialogue.GetComponentsInChildren<TextMesh>().Select(t => t.text)) + "\" on " + dialogue.getLineCount() + " lines, then " + string.Join(", ", listener.heard.Where(h => h.StartsWith("onType"))));
			Console.WriteLine("GCurveRenderer: " + curve.GetComponent<MeshFilter>().mesh.vertices.Length + " vertices, the free node at " + curve.nodes[1].position);
			Console.WriteLine("GCameraClipping: camera rect " + clipping.clippingCamera.rect);
			Console.WriteLine(string.Format("GOrthographic: size {0:F1}, corner at {1}", ortho.GetComponent<Camera>().orthographicSize, ortho.anchorSettings[0].anchorTarget.transform.position));
			Console.WriteLine("GImage: quad " + image.GetComponent<MeshFilter>().mesh.bounds.size);
			Console.WriteLine("GPhysic: body at " + body.transform.position);
			Console.WriteLine("GPathRecorder: halfway along the path " + walker.getLerpPoint(0.5f));
			Console.WriteLine("GScenario: " + string.Join(", ", listener.heard.Where(h => h.StartsWith("onScenario"))));
			Console.WriteLine("GMenuList: shows " + string.Join(", ", list.getVisualItems().Where(i => i.gameObject.activeSelf).Select(i => i.GetComponent<UILabel>().text)));
		}

		// a stick 200 pixels wide: 50 pixels at the most, 5 of dead zone
		public static GTouchStick Stick(Transform scene)
		{
			GTouchStick stick = Host.Child<GTouchStick>(scene, "Stick");
			Host.Touch(stick.gameObject, 200, 200);
			stick.stickMaxRadius = 50;
			stick.stickDeadZone = 5;
			return stick;
		}

		// a 60 x 100 text box drawn through GDialogueDynamicFont: 10-pixel characters, ASCII 6 wide, CJK 10 wide; <k> words in red
		public static GDialogue Dialogue(Transform scene, string text, bool typing)
		{
			TextMesh prefab = Host.Child<TextMesh>(scene, "Glyphs");
			prefab.font = new Font();
			prefab.fontSize = 10;
			prefab.characterSize = 10;
			GDialogue dialogue = Host.Child<GDialogue>(scene, "Dialogue");
			GDialogueDynamicFont font = dialogue.gameObject.AddComponent<GDialogueDynamicFont>();
			font.textFontPrefab = prefab;
			dialogue.dialogueFont = font;
			dialogue.dialogueSize = new Vector2(60, 100);
			dialogue.dialogueAdjust = GDialogue.Adjust.Left;
			dialogue.dialogueAlign = GDialogue.Align.Top;
			dialogue.keyWordDefines = new[] { new GDialogue.KeyWordDefine { tagHeader = "<k>", tagFooter = "</k>", keyWordColor = Color.red } };
			dialogue.useTyping = typing;
			dialogue.typeTimePerWord = 0.1f;
			dialogue.contentText = text;
			dialogue.autoSetContentText = true;
			return dialogue;
		}

		// a ribbon 10 wide from a white node up 100 to a black one, waving 20 pixels every 2 seconds from its fixed start
		public static GCurveRenderer Curve(Transform scene)
		{
			GCurveRenderer curve = Host.Child<GCurveRenderer>(scene, "Curve");
			curve.nodes = new[]
			{
				new GCurveRenderer.Node { position = new Vector2(0, 0), lineWidth = 10, color = Color.white },
				new GCurveRenderer.Node { position = new Vector2(0, 100), lineWidth = 10, color = Color.black, connectPointNumber = 1, controlPoint = new Vector2(0.5f, 0.5f) },
			};
			curve.swingType = GCurveRenderer.SwingType.Wave;
			curve.isStartNodeConstrained = true;
			curve.duration = 2;
			curve.radius = 20;
			return curve;
		}

		// a camera showing a 160 x 180 window of the target camera's view
		public static GCameraClipping Clipping(Transform scene, Camera target)
		{
			GCameraClipping clipping = Host.Child<GCameraClipping>(scene, "Clip");
			clipping.clippingTarget = target;
			clipping.clippingSize = new Vector2(160, 180);
			return clipping;
		}

		// a camera fitting 960 x 640 to the screen's width, a corner object kept at its top right
		public static GOrthographic Orthographic(Transform scene)
		{
			Camera cam = Host.Child<Camera>(scene, "Camera");
			cam.orthographic = true;
			GOrthographic ortho = cam.gameObject.AddComponent<GOrthographic>();
			ortho.targetResolution = new Vector2(960, 640);
			ortho.fillType = GOrthographic.FillType.FillWidth;
			ortho.anchorSettings = new[] { new GOrthographic.AnchorSetting { anchor = GOrthographic.Anchor.TopRight, anchorTarget = Host.Child(scene, "Corner") } };
			return ortho;
		}

		// a quad the size of its 64 x 32 texture, its pivot at its bottom left
		public static GImage Image(Transform scene)
		{
			GImage image = Host.Child<GImage>(scene, "Image");
			image.adjust = GImage.Adjust.LeftBottom;
			image.image = new Texture2D(64, 32, TextureFormat.ARGB32, false);
			return image;
		}

		// a body pushed along x as it starts
		public static GPhysic Physic(Transform scene)
		{
			GPhysic body = Host.Child<GPhysic>(scene, "Body");
			body.startPush = new Vector3(50, 0, 0);
			return body;
		}

		// an object whose path is kept a point a unit
		public static GPathRecorder PathRecorder(Transform scene)
		{
			GPathRecorder walker = Host.Child<GPathRecorder>(scene, "Walker");
			walker.pathAccuracyLength = 1;
			return walker;
		}

		// GMenuList through NGUIScrollView: a panel clipped to 200 x 200, a header, then an item 50 high an entry
		public static NGUIScrollView MenuList(Transform scene)
		{
			UIScrollView scrollView = Host.Child<UIScrollView>(scene, "Scroll");
			scrollView.gameObject.AddComponent<UIPanel>().baseClipRegion = new Vector4(0, 0, 200, 200);
			GameObject start = Host.Child(scrollView.transform, "Start", new Vector3(0, 75, 0));
			NGUIScrollView list = scrollView.gameObject.AddComponent<NGUIScrollView>();
			list.scrollView = scrollView;
			list.startPositionObj = start;
			list.prototypeItem = ListItem.Create(scrollView.transform, "Item");
			list.defaultItemObjs = new[] { ListItem.Create(scrollView.transform, "Header").gameObject };
			return list;
		}
	}

	// the list's entry and its item, which shows the entry's text
	public class Entry : GMenuList.IDataItem { public string text; }

	public class ListItem : NGUIScrollView.ScrollItemForTest
	{
		public static ListItem Create(Transform parent, string name)
		{
			ListItem item = Host.Child<ListItem>(parent, name);
			item.gameObject.AddComponent<UILabel>();
			item.gameObject.AddComponent<BoxCollider>().size = new Vector3(100, 50, 1);
			return item;
		}

		public override void setItemData(GMenuList.IDataItem data) { GetComponent<UILabel>().text = ((Entry)data).text; }
	}

	// a scenario that ends a second after it starts
	public class Wait : GScenario.IScenario
	{
		protected override void onScenarioEntryUpdate() { Next(EndScenario, 1); }
	}

	// hears the messages the components send
	public class Listener : MonoBehaviour
	{
		public readonly List<string> heard = new List<string>();
		void onTypeEnd() { heard.Add("onTypeEnd"); }
		void onScenarioEnd(object value) { heard.Add("onScenarioEnd " + value); }
	}
}
