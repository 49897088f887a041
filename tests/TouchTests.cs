/*
 * Tests the touch components by pressing, moving and releasing the simulated pointer in screen
 * pixels, then reading each area's state, callbacks and values a frame later. Screen (640,360) is
 * the world origin, so a screen point maps to world by subtracting it. Between gestures each test
 * releases and runs 0.2 seconds before pressing again.
 */
using System.Collections.Generic;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

// GTouch, GTouchManager, GTouchScroll and GTouchStick under the orthographic main camera (a world unit a pixel,
// the screen's centre at the origin)
public class TouchTests : World
{
	/// <summary>
	/// Makes a bare area of the given type, sized and aligned around the position, using MidCenter
	/// when no alignment is given.
	/// </summary>
	static T Area<T>(string name, Vector3 position, float width, float height, GTouch.Align align = GTouch.Align.MidCenter) where T : GTouch
	{
		T touch = new GameObject(name).AddComponent<T>();
		touch.transform.position = position;
		touch.touchSize = new Vector2(width, height);
		touch.touchAlign = align;
		return touch;
	}

	/// <summary>
	/// Moves the held pointer or releases it, then runs one frame so the next state read sees the
	/// change.
	/// </summary>
	static int Step(float x, float y, bool down)
	{
		if (down) Engine.Move(x, y); else Engine.Release(x, y);
		Engine.Frame();
		return 0;
	}

	[Fact]
	public void ARectAreaGoesThroughItsStatesCallsBackAndAnswersPointerQueries()
	{
		Host.MainCamera();
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		// BotLeft puts the 200 by 100 area over world x 100..300 and y 0..100.
		GTouch touch = Area<GTouch>("Area", new Vector3(100, 0, 0), 200, 100, GTouch.Align.BotLeft);
		touch.callBackTarget = recorder.gameObject;
		touch.callBackOnPress = "onPress";
		touch.callBackOnClick = "onClick";
		touch.callBackOnExit = "onMessage";
		Engine.Frame();

		List<int> states = new List<int>();
		// Screen (700,400) is world (60,40), left of the area, so the press leaves it at NONE.
		Engine.Press(700, 400);
		Engine.Frame();
		Assert.Equal(GTouch.TOUCH_NONE, touch.getState());
		Engine.Release(700, 400);
		Engine.Run(0.2f);

		// A press inside at (120,20) gives PRESS. Moving to (260,60), still inside, gives DRAG
		// with the local point (160,60) from the area's corner. At (360,60) the state is EXIT and
		// coming back is ENTER. A release inside gives RELEASE, then CLICK the next frame and NONE
		// after that.
		Engine.Press(760, 380);
		Engine.Frame();
		states.Add(touch.getState());
		Step(900, 420, true);
		states.Add(touch.getState());
		Assert.Equal(new Vector2(900, 420), touch.getPointerInScreen());
		Assert.Equal((260f, 60f), (System.MathF.Round(touch.getPointerInWorld().x), System.MathF.Round(touch.getPointerInWorld().y)));
		Assert.Equal((160f, 60f), (System.MathF.Round(touch.getPointerInLocal().x), System.MathF.Round(touch.getPointerInLocal().y)));
		Step(1000, 420, true);
		states.Add(touch.getState());
		Step(900, 420, true);
		states.Add(touch.getState());
		Step(900, 420, false);
		states.Add(touch.getState());
		Engine.Frame();
		states.Add(touch.getState());
		Engine.Frame();
		states.Add(touch.getState());
		Assert.Equal(new[] { GTouch.TOUCH_PRESS, GTouch.TOUCH_DRAG, GTouch.TOUCH_EXIT, GTouch.TOUCH_ENTER, GTouch.TOUCH_RELEASE, GTouch.TOUCH_CLICK, GTouch.TOUCH_NONE }, states);
		// Exit calls onMessage with the GTouch itself, and the click still fires even though the
		// pointer left and came back.
		Assert.Equal(new[] { "Start", "Update", "press Area", "message Area (GTouch)", "click" }, recorder.calls);
	}

	[Fact]
	public void AColliderAreaAFrontBlockingAreaAndAParentsEdgeDecideWhoIsTouched()
	{
		Host.MainCamera();
		// The cube uses its 100-unit collider, so it covers world x -350..-250 around -300.
		GTouch cube = new GameObject("Cube").AddComponent<GTouch>();
		cube.transform.position = new Vector3(-300, 0, 0);
		cube.gameObject.AddComponent<BoxCollider>().size = new Vector3(100, 100, 100);
		cube.useCollider = true;
		// Front, nearer at z -10 and shifted 50 right, overlaps Back, and both block detection.
		GTouch back = Area<GTouch>("Back", new Vector3(0, 0, 0), 200, 200);
		GTouch front = Area<GTouch>("Front", new Vector3(50, 0, -10), 200, 200);
		back.blockDetect = front.blockDetect = true;
		// The child is 200 wide, from x 0 to 200, but its parent ends at x 100, and crossParent is
		// set on the child.
		GTouch parent = Area<GTouch>("Parent", new Vector3(0, 200, 0), 200, 100);
		GTouch child = Area<GTouch>("Child", new Vector3(100, 200, 0), 200, 100);
		child.transform.SetParent(parent.transform, true);
		child.crossParent = true;
		Engine.Frame();

		// World (-260,0) is inside the cube's collider.
		Engine.Press(640 - 300 + 40, 360);
		Engine.Frame();
		Assert.Equal(GTouch.TOUCH_PRESS, cube.getState());
		Engine.Release(0, 0);
		Engine.Run(0.2f);

		// World (100,0) is inside Front, which takes the press while Back stays NONE.
		Engine.Press(640 + 100, 360);
		Engine.Frame();
		Assert.Equal(GTouch.TOUCH_PRESS, front.getState());
		Assert.Equal(GTouch.TOUCH_NONE, back.getState());
		Engine.Release(0, 0);
		Engine.Run(0.2f);

		// World (50,200) is inside both child and parent, so the child is pressed. World (150,200)
		// is inside the child only, and there the child stays NONE.
		Engine.Press(640 + 50, 360 + 200);
		Engine.Frame();
		Assert.Equal(GTouch.TOUCH_PRESS, child.getState());
		Engine.Release(0, 0);
		Engine.Run(0.2f);
		Engine.Press(640 + 150, 360 + 200);
		Engine.Frame();
		Assert.Equal(GTouch.TOUCH_NONE, child.getState());
	}

	[Fact]
	public void ADragScrollsWithInertiaSpringsBackAtTheEdgeAndTheAnchorsAgreeAndTheWheelZooms()
	{
		Host.MainCamera();
		// TopCenter hangs the 400 by 300 window from the origin, and 900 of content leaves 600 to
		// scroll on y.
		GTouchScroll scroll = Area<GTouchScroll>("Scroll", Vector3.zero, 400, 300, GTouch.Align.TopCenter);
		GameObject content = new GameObject("Content");
		content.transform.SetParent(scroll.transform, false);
		scroll.scrollTargets = new[] { new GTouchScroll.ScrollObject { target = content } };
		scroll.scrollSize = new Vector2(400, 900);
		scroll.scrollAxisY = true;
		Engine.Frame();

		// The content is past 150 when the 200-pixel drag ends, is still rising half a second
		// later, and comes to rest somewhere in 0..600.
		Assert.True(Host.Drag("Scroll", 0, 200));
		float released = content.transform.localPosition.y;
		Assert.True(released > 150);
		Engine.Run(0.5f);
		Assert.True(content.transform.localPosition.y > released);
		Engine.Run(3);
		float rest = content.transform.localPosition.y;
		Assert.InRange(rest, 0, 600);

		// Dragging 800 down pulls the content past the top, and it springs back to 0.
		Host.Drag("Scroll", 0, -800);
		Engine.Run(3);
		Assert.Equal(0, content.transform.localPosition.y, 1);

		// Anchor 1 is the far end, 600. With scrollReverseY set, anchor 0.5 maps to -300 once
		// alignRange reapplies it.
		scroll.setAnchorScrollY(1);
		Assert.Equal(1, scroll.getAnchorScrollY(), 3);
		Engine.Frame();
		Assert.Equal(600, content.transform.localPosition.y, 1);
		scroll.setAnchorScrollY(0.5f);
		Assert.Equal(0.5f, scroll.getAnchorScrollY(), 3);
		scroll.scrollReverseY = true;
		scroll.alignRange();
		Assert.Equal(-300, content.transform.localPosition.y, 1);

		// With the zoom spring off, one wheel step sets the zoom anchor to 1.05.
		scroll.usePinchZoom = true;
		scroll.zoomSpringAction = false;
		Input.scrollWheel = 1;
		Engine.Frame();
		Assert.Equal(1.05f, scroll.getAnchorZoom(), 3);
	}

	[Fact]
	public void TheStickGivesAngleAndDistanceFromItsCentreOrFromWhereTheFingerCameIn()
	{
		Host.MainCamera();
		GTouchStick stick = Scenes.Stick(null);
		Engine.Frame();

		// 30 pixels right of the centre reads as angle 90 and distance 30. 80 straight up reads as
		// angle 0, with the distance stopping at 50.
		Engine.Press(640 + 30, 360);
		Engine.Frame();
		Assert.Equal(90, stick.getAngle(), 1);
		Assert.Equal(30, stick.getDistance(), 1);
		Step(640, 360 + 80, true);
		Assert.Equal(0, stick.getAngle(), 1);
		Assert.Equal(50, stick.getDistance(), 1);
		Step(640, 360 + 80, false);
		Engine.Run(0.2f);

		// In Relative mode, after a press far to the right, the origin is fixed at 60, where the
		// finger came in, and moving back to 50 leaves it there. A point 20 below that origin
		// reads as angle 180 and distance 20.
		stick.setStickMode(GTouchStick.Mode.Relative);
		Engine.Press(640 + 300, 360);
		Engine.Frame();
		Step(640 + 60, 360, true);
		Step(640 + 50, 360, true);
		Assert.Equal(new Vector2(60, 0), stick.getStickOrigin());
		Step(640 + 60, 360 - 20, true);
		Assert.Equal(180, stick.getAngle(), 1);
		Assert.Equal(20, stick.getDistance(), 1);
	}
}
