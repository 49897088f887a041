/*
 * Drives cocos-style actions through the engine's frame loop and checks where they leave their
 * targets. Each test builds GameObjects, hands an action tree to CocosAction.RunAction, advances
 * time with Engine.Run or Engine.Frame, and compares transforms, widget values or recorded calls
 * with numbers worked out from the actions' durations. Sequences, spawns, repeats and eases wrap
 * the interval actions. The task test builds the same kind of tree from CCTask.Action data rather
 * than code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ActionTests : World
{
	/// <summary>
	/// Compares vectors by distance with a 0.01 tolerance, because eased and repeated actions land
	/// close to their targets but not exactly on them; a failure message shows both vectors.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + " got " + actual);
	}

	[Fact]
	public void ActionsRunStopAndAnswerByTargetAndTag()
	{
		GameObject go = new GameObject("Target");
		// GetActionByTag and StopActionByTag look actions up by this tag. The delay next to it
		// keeps a second action running, so the count is 2.
		CCAction move = CCMoveBy.Create(1, new Vector3(10, 0, 0));
		move.tag = 7;
		CocosAction.RunAction(go, move);
		CocosAction.RunAction(go, CCDelayTime.Create(5));
		Assert.Equal(2, CocosAction.NumberOfRunningActions(go));
		Assert.Same(move, CocosAction.GetActionByTag(go, 7));
		// Half of the 1 s move has run, so x = 5. Stopping by tag freezes the target there, and
		// another second of frames still leaves it at 5.
		Engine.Run(0.5f);
		CocosAction.StopActionByTag(go, 7);
		Assert.Null(CocosAction.GetActionByTag(go, 7));
		Engine.Run(1);
		Near(new Vector3(5, 0, 0), go.transform.localPosition);
		// The 5 s delay is still running at this point, so StopAllActions is what brings the count
		// to zero.
		CocosAction.StopAllActions(go);
		Assert.Equal(0, CocosAction.NumberOfRunningActions(go));
	}

	[Fact]
	public void IntervalsReachTheirEndInEachCoordinate()
	{
		GameObject parent = new GameObject("Parent");
		// The parent is offset by 100 in x and scaled by 2, so local and world coordinates differ
		// for its children.
		parent.transform.localPosition = new Vector3(100, 0, 0);
		parent.transform.localScale = new Vector3(2, 2, 2);
		GameObject local = new GameObject("Local"), world = new GameObject("World"), self = new GameObject("Self");
		local.transform.SetParent(parent.transform, false);
		world.transform.SetParent(parent.transform, false);
		self.transform.localEulerAngles = new Vector3(0, 0, 90);
		// Moves by (1,2,0), then jumps by (3,0,0) with height 5 and 2 jumps. The jump lands back
		// on its line, ending at (4,2,0) in parent space.
		CocosAction.RunAction(local, CCSequence.Create(CCMoveBy.Create(1, new Vector3(1, 2, 0)), CCJumpBy.Create(1, new Vector3(3, 0, 0), 5, 2)));
		// The move targets world (10,10,0) in spite of the parent's offset and scale, while the
		// scale runs alongside it up to local 3.
		CocosAction.RunAction(world, CCSpawn.Create(CCMoveTo.Create(1, new Vector3(10, 10, 0), CCCoordinate.World), CCScaleTo.Create(1, new Vector3(3, 3, 3))));
		// With z turned 90, a move by (1,0,0) in the Transform coordinate follows the object's own
		// x axis, which points along y, giving (0,1,0). The rotate by 90 then takes z to 180.
		CocosAction.RunAction(self, CCSequence.Create(CCMoveBy.Create(1, new Vector3(1, 0, 0), CCCoordinate.Transform), CCRotateBy.Create(1, 0, 0, 90)));
		// Each tree lasts 2 s; the extra 0.1 lets the last frame pass its end.
		Engine.Run(2.1f);
		Near(new Vector3(4, 2, 0), local.transform.localPosition);
		Near(new Vector3(10, 10, 0), world.transform.position);
		Near(new Vector3(3, 3, 3), world.transform.localScale);
		Near(new Vector3(0, 1, 0), self.transform.localPosition);
		Near(new Vector3(0, 0, 180), self.transform.localEulerAngles);
	}

	[Fact]
	public void ABezierLerpCurveEndsOnItsEndPointEachTimeItRepeats()
	{
		GameObject by = new GameObject("By"), to = new GameObject("To");
		to.transform.localPosition = new Vector3(5, 5, 0);
		// The second pass of the repeated curve starts where the first ended, so two passes of
		// (10,0,0) end at (20,0,0).
		CocosAction.RunAction(by, CCRepeat.Create(CCBezierBy.CreateLerp(1, new Vector3(10, 0, 0), new Vector3(0.25f, 1, 0), new Vector3(0.75f, 1, 0)), 2));
		// The To curve runs from (5,5,0) to (15,5,0), level with its start, so halfway through its
		// time it is at the midpoint (10,5,0).
		CocosAction.RunAction(to, CCBezierTo.CreateLerp(1, new Vector3(15, 5, 0), new Vector3(0.5f, 1, 0), new Vector3(0.5f, 1, 0)));
		Engine.Run(0.5f);
		Near(new Vector3(10, 5, 0), to.transform.localPosition);
		Engine.Run(1.6f);
		Near(new Vector3(20, 0, 0), by.transform.localPosition);
		Near(new Vector3(15, 5, 0), to.transform.localPosition);
	}

	[Fact]
	public void ComposedActionsCallBackSetAndEase()
	{
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		GameObject go = new GameObject("Target");
		GameObject shown = new GameObject("Shown");
		shown.SetActive(false);
		List<string> order = new List<string>();
		// Two laps of an eased move by (1,0,0) with a callback each take 1 s and reach x = 2. A
		// null entry follows that the run passes over. Then comes a 0.5 s spawn of a bounce move
		// by (0,1,0) and a 0.25 s scale, and three instant steps. All of it is done by 1.5 s,
		// inside the 1.7 s run.
		CocosAction.RunAction(go, CCSequence.Create(
			CCRepeat.Create(CCSequence.Create(CCEaseIn.Create(CCMoveBy.Create(0.5f, new Vector3(1, 0, 0)), 2), CCCallFunc.Create(() => order.Add("lap"))), 2),
			null,
			CCSpawn.Create(CCEaseBounceOut.Create(CCMoveBy.Create(0.5f, new Vector3(0, 1, 0))), CCEaseBackInOut.Create(CCScaleTo.Create(0.25f, new Vector3(2, 2, 2)))),
			CCSetActive.Create(shown, true),
			CCSetPosition.Create(shown, new Vector3(7, 7, 7), CCCoordinate.World),
			CCCallFunc.Create(recorder.gameObject, "onMessage", "done")));
		// Each elastic pass turns 10 degrees in 0.5 s. After 1.7 s three passes are done (30
		// degrees) plus part of a fourth, hence only z > 25.
		CCEaseElasticOut forever = CCEaseElasticOut.Create(CCRotateBy.Create(0.5f, 0, 0, 10));
		CocosAction.RunAction(recorder.gameObject, CCRepeatForever.Create(forever));
		GameObject eased = new GameObject("Eased"), looped = new GameObject("Looped");
		CocosAction.RunAction(eased, CCSequence.Create(CCEaseExponentialIn.Create(CCMoveBy.Create(0.5f, new Vector3(100, 0, 0))), CCEaseExponentialInOut.Create(CCMoveBy.Create(0.5f, new Vector3(0, 100, 0)))));
		// Each 0.45 s lap adds 1. The expected x = 1.7 / 0.45, about 3.78, holds only if time left
		// over at the end of a lap is carried into the next.
		CocosAction.RunAction(looped, CCRepeatForever.Create(CCMoveBy.Create(0.45f, new Vector3(1, 0, 0))));
		Engine.Run(1.7f);
		Near(new Vector3(100, 100, 0), eased.transform.localPosition);
		Near(new Vector3(1.7f / 0.45f, 0, 0), looped.transform.localPosition);
		Assert.Equal(new[] { "lap", "lap" }, order.ToArray());
		Near(new Vector3(2, 1, 0), go.transform.localPosition);
		Near(new Vector3(2, 2, 2), go.transform.localScale);
		Assert.True(shown.activeSelf);
		Near(new Vector3(7, 7, 7), shown.transform.position);
		Assert.Contains("message done", recorder.calls);
		// A RepeatForever never completes, so it is still counted.
		Assert.Equal(1, CocosAction.NumberOfRunningActions(recorder.gameObject));
		Assert.True(recorder.transform.localEulerAngles.z > 25);
	}

	[Fact]
	public void ZeroDurationsAndAFrameThatPassesSeveralChildrenFireEachOnceInOrder()
	{
		List<string> order = new List<string>();
		GameObject go = new GameObject("Target");
		// Both delays (0 and 0.01 s) and the zero-length move all fit inside one 0.5 s frame.
		CocosAction.RunAction(go, CCSequence.Create(
			CCDelayTime.Create(0), CCCallFunc.Create(() => order.Add("a")),
			CCDelayTime.Create(0.01f), CCCallFunc.Create(() => order.Add("b")),
			CCMoveBy.Create(0, new Vector3(1, 0, 0)), CCCallFunc.Create(() => order.Add("c"))));
		// RunAction only starts the tree; nothing fires until a frame passes.
		Assert.Empty(order);
		Engine.Frame(0.5f);
		Assert.Equal(new[] { "a", "b", "c" }, order.ToArray());
		Near(new Vector3(1, 0, 0), go.transform.localPosition);
		// A further frame must not replay any step.
		Engine.Frame();
		Assert.Equal(3, order.Count);
	}

	[Fact]
	public void ACallbackMayStopItsOwnSequenceAndRunAnother()
	{
		GameObject go = new GameObject("Target");
		List<string> order = new List<string>();
		CocosAction.RunAction(go, CCSequence.Create(
			CCCallFunc.Create(() =>
			{
				// Stopping every action from inside the running sequence drops its second
				// callback. The sequence started here carries on instead, moving 1 in 0.2 s before
				// logging "next".
				CocosAction.StopAllActions(go);
				CocosAction.RunAction(go, CCSequence.Create(CCMoveBy.Create(0.2f, new Vector3(1, 0, 0)), CCCallFunc.Create(() => order.Add("next"))));
			}),
			CCCallFunc.Create(() => order.Add("rest of the first"))));
		Engine.Run(0.5f);
		Assert.Equal(new[] { "next" }, order.ToArray());
		Near(new Vector3(1, 0, 0), go.transform.localPosition);
	}

	[Fact]
	public void RotateToTurnsTheShortWayRound()
	{
		GameObject go = new GameObject("Target");
		go.transform.localEulerAngles = new Vector3(0, 0, 350);
		// From 350 to 10 the short way is +20 across 0. Halfway the angle is near 0 (read as 0 or
		// 360, hence DeltaAngle), not 180 as the long way would give.
		CocosAction.RunAction(go, CCRotateTo.Create(1, 0, 0, 10));
		Engine.Run(0.5f);
		Assert.True(Mathf.Abs(Mathf.DeltaAngle(0, go.transform.localEulerAngles.z)) < 1);
		Engine.Run(0.6f);
		Near(new Vector3(0, 0, 10), go.transform.localEulerAngles);
	}

	[Fact]
	public void TweensSendTheirValuesToTheNamedMethod()
	{
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		// Sends each value from 0 to 10 to onMessage; the last value sent is the end value 10.
		CocosAction.RunAction(recorder.gameObject, CCActionTween.Create(1, recorder.gameObject, "onMessage", 0L, 10L));
		Engine.Run(1.1f);
		Assert.Contains("message 10", recorder.calls);
	}

	[Fact]
	public void TaskSchedulesRunStopAndReport()
	{
		GameObject go = new GameObject("Task");
		Recorder listener = new GameObject("Listener").AddComponent<Recorder>();
		CCTask task = go.AddComponent<CCTask>();
		// classType names the action, duration, vectors and floats carry its arguments, and
		// children holds the actions it wraps or sequences.
		CCTask.Action move = new CCTask.Action { classType = "CCMoveBy", duration = 1, vectors = new[] { new Vector3(2, 0, 0) } };
		CCTask.Action eased = new CCTask.Action { classType = "CCEaseOut", duration = 1, floats = new[] { 2f }, children = new List<CCTask.Action> { move } };
		// The duration of 1.5 is the 1 s eased move plus the 0.5 s delay.
		CCTask.Action seq = new CCTask.Action { classType = "CCSequence", duration = 1.5f, children = new List<CCTask.Action> { eased, new CCTask.Action { classType = "CCDelayTime", duration = 0.5f } } };
		CCTask.Action spin = new CCTask.Action { classType = "CCRepeatForever", children = new List<CCTask.Action> { new CCTask.Action { classType = "CCRotateBy", duration = 1, vectors = new[] { new Vector3(0, 0, 90) } } } };
		task.schedules = new[]
		{
			new CCTask.Schedule { name = "Move", isAutoRun = true, action = seq },
			new CCTask.Schedule { name = "Spin", action = spin },
		};
		Assert.Equal(1.5f, task.GetDuration("Move"));
		// An auto-run schedule starts on the first frame without a call to Run.
		Engine.Frame();
		Assert.True(task.IsRunning("Move"));
		Engine.Run(1.6f);
		Assert.False(task.IsRunning("Move"));
		Near(new Vector3(2, 0, 0), go.transform.localPosition);

		task.Run("Spin");
		Engine.Run(0.25f);
		// Run is called again while Spin is running; Stop must still halt it, so z holds over the
		// next half second.
		task.Run("Spin");
		Engine.Run(0.25f);
		task.Stop("Spin");
		float z = go.transform.localEulerAngles.z;
		Engine.Run(0.5f);
		Assert.Equal(z, go.transform.localEulerAngles.z);
		Assert.False(task.IsRunning("Spin"));

		string ended = null;
		// Given a GameObject and method name, the schedule's name is sent there when it ends;
		// given a delegate, the delegate gets the name.
		task.Run("Move", listener.gameObject, "onMessage");
		Engine.Run(1.6f);
		task.Run("Move", name => ended = name);
		Engine.Run(1.6f);
		Assert.Contains("message Move", listener.calls);
		Assert.Equal("Move", ended);
		task.SetAutoRun("Move", false);
		Assert.False(task.schedules[0].isAutoRun);
	}

	[Fact]
	public void WidgetsAndGraphicsFadeTintAndFill()
	{
		GameObject go = new GameObject("Widgets");
		UISprite sprite = go.AddComponent<UISprite>();
		sprite.alpha = 0.5f;
		UILabel label = new GameObject("Label").AddComponent<UILabel>();
		GameObject canvas = new GameObject("Canvas");
		Image image = canvas.AddComponent<Image>();
		Image child = new GameObject("Child").AddComponent<Image>();
		child.transform.SetParent(canvas.transform);
		image.color = new Color(1, 1, 1, 0.2f);
		Image tint = new GameObject("Tint").AddComponent<Image>();
		tint.color = Color.black;
		// The fade and tint are created while the image has alpha 0.2 and the tint is black, and
		// both change before the spawn runs. The child shows 0.8 at half time, halfway from 0.6 to
		// 1, and the tint shows (1,0.5,0.5,1), halfway from white to red. So start values are read
		// when the actions run, and the fade reaches the canvas's children.
		CCuGUIAlphaTo fade = CCuGUIAlphaTo.Create(1, canvas, 1f);
		CCuGUIColorTo toRed = CCuGUIColorTo.Create(1, tint, Color.red, false);
		image.color = new Color(1, 1, 1, 0.6f);
		tint.color = Color.white;
		// The sprite goes from alpha 0.5 to 1, giving 0.75 after 0.5 s.
		CocosAction.RunAction(go, CCSpawn.Create(
			CCNGUIAlphaTo.Create(1, sprite, 1), CCNGUISpriteFillTo.Create(1, sprite, 0, 0.5f), CCNGUIColorTo.Create(1, label, Color.red),
			fade, toRed, CCuGUIImageFillTo.Create(1, image, 0.25f)));
		Engine.Frame(0.5f);
		Assert.Equal(0.75f, sprite.alpha, 3);
		Assert.Equal(0.8f, child.color.a, 3);
		Assert.Equal(new Color(1, 0.5f, 0.5f, 1), tint.color);
		Engine.Run(0.6f);
		Assert.Equal(1f, sprite.alpha, 3);
		Assert.Equal(0.5f, sprite.fillAmount, 3);
		Assert.Equal(Color.red, label.color);
		Assert.Equal(0.25f, image.fillAmount, 3);

		// All six set actions take no time, so one frame applies them all; the canvas alpha of 0.4
		// shows on its child.
		CocosAction.RunAction(go, CCSequence.Create(CCNGUISetAlpha.Create(sprite, 0.1f), CCNGUISetColor.Create(label, Color.blue), CCNGUISetSpriteFill.Create(sprite, 0.3f),
			CCuGUISetAlpha.Create(canvas, 0.4f), CCuGUISetColor.Create(image, Color.green, false), CCuGUISetImageFill.Create(image, 0.9f)));
		Engine.Frame();
		Assert.Equal(0.1f, sprite.alpha, 3);
		Assert.Equal(Color.blue, label.color);
		Assert.Equal(0.3f, sprite.fillAmount, 3);
		Assert.Equal(0.4f, child.color.a, 3);
		Assert.Equal(Color.green, image.color);
		Assert.Equal(0.9f, image.fillAmount, 3);
	}
}
