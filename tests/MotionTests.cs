/*
 * Exercises the motion components by building them in the empty world the World base resets,
 * stepping Engine.Frame or Engine.Run, and comparing positions, velocities and callbacks to exact
 * figures. Each test changes one setting at a time on the same object, so each later assertion
 * starts from the state the earlier steps left. Callbacks are checked through a Recorder, whose
 * calls list collects what the components send to it.
 */
using System.Collections.Generic;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

// the components that move things over time: GFollower, GPhysic, GPathRecorder, GScenario
public class MotionTests : World
{
	[Fact]
	public void TheFollowerKeepsItsPlaceByEachKeepTypeLooksAtTheTargetSmoothsAndShakes()
	{
		// With no keep type set, a target at (10,0,0) puts the follower at an offset of (0,6,-8),
		// and the expected facing is (0,-4,8) normalized rather than the straight line (0,-6,8) to
		// the target's origin.
		GameObject target = new GameObject("Target");
		target.transform.position = new Vector3(10, 0, 0);
		GFollower follower = new GameObject("Follower").AddComponent<GFollower>();
		follower.followTarget = target;
		Engine.Frame();
		Assert.Equal(new Vector3(10, 6, -8), follower.transform.position);
		Assert.Equal(new Vector3(0, -4, 8).normalized, follower.transform.forward);

		// Transform keep turns the offset with the target: a 90-degree yaw carries (0,6,-8) to
		// (-8,6,0), so the follower lands at (2,6,0).
		follower.keepType = GFollower.KeepType.Transform;
		target.transform.eulerAngles = new Vector3(0, 90, 0);
		Engine.Frame();
		Assert.True(new Vector3(2, 6, 0) == follower.transform.position);

		// RelativeDistance keeps the current distance along relativeKeep's direction: from (2,6,0)
		// the target is 10 away, and (0,3,-4) stretched to length 10 is (0,6,-8), hence (10,6,-8)
		// after a second. Toward smoothing with smoothMove 30 moves it exactly 1 unit in the first
		// frame.
		follower.keepType = GFollower.KeepType.RelativeDistance;
		follower.relativeKeep = new Vector3(0, 3, -4);
		follower.smoothType = GFollower.SmoothType.Toward;
		follower.smoothMove = 30;
		Engine.Frame();
		Assert.Equal(1, Vector3.Distance(new Vector3(2, 6, 0), follower.transform.position), 3);
		Engine.Run(1);
		Assert.True(new Vector3(10, 6, -8) == follower.transform.position);

		// The shake needs two frames to show an offset and leaves no drift once its 0.2 seconds
		// have run.
		follower.Shake(0.2f, 1);
		Engine.Frame();
		Engine.Frame();
		Assert.NotEqual(new Vector3(10, 6, -8), follower.transform.position);
		Engine.Run(0.2f);
		Assert.True(new Vector3(10, 6, -8) == follower.transform.position);

		// Distance keep with no smoothing holds only the length, 10, when the target moves up to
		// (10,2,0).
		follower.keepType = GFollower.KeepType.Distance;
		follower.smoothType = GFollower.SmoothType.None;
		target.transform.position = new Vector3(10, 2, 0);
		Engine.Frame();
		Assert.Equal(10, Vector3.Distance(target.transform.position, follower.transform.position), 3);
	}

	[Fact]
	public void APushMovesByItsVelocityTheDecreaseStopsItAndTheMagnetPullsItInAndCallsBack()
	{
		// Each 0.02-second frame adds 1 to x while GetVelocity reports (1,0,0), so at this frame
		// length the velocity is applied per frame.
		GPhysic body = Scenes.Physic(null);
		Engine.Frame(0.02f);
		Assert.Equal(new Vector3(1, 0, 0), body.GetVelocity());
		Assert.Equal(1, body.transform.position.x, 3);
		float x = body.transform.position.x;
		Engine.Frame(0.02f);
		Assert.Equal(x + 1, body.transform.position.x, 3);

		// A decrease of 2500 stops the push within a second. The two timed decreases both last one
		// second, and afterwards GetDecrease is back to the 2500 set before them.
		body.SetDecrease(2500, 0, 0);
		Engine.Run(1);
		Assert.Equal(Vector3.zero, body.GetVelocity());
		body.SetDecreaseForTime(1, 1, 1, 1);
		body.SetDecreaseForTime(2, 2, 2, 1);
		Engine.Run(1.1f);
		Assert.Equal(new Vector3(2500, 0, 0), body.GetDecrease());

		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		GameObject magnet = new GameObject("Magnet");
		magnet.transform.position = body.transform.position + new Vector3(0, 50, 0);
		// The magnet pulls the body 50 units up and leaves it exactly on the target within 3
		// seconds. Inside the 0.5 radius the listener's onMessage receives the body's GPhysic,
		// which prints as "Body (GPhysic)".
		body.useMagnet = true;
		body.magnetForce = 100;
		body.magnetTarget = magnet;
		body.magnetCloseRadius = 0.5f;
		body.magnetCloseListener = recorder.gameObject;
		body.magnetCloseCallback = "onMessage";
		Engine.Run(3);
		Assert.Equal(magnet.transform.position, body.transform.position);
		Assert.Contains("message Body (GPhysic)", recorder.calls);
	}

	[Fact]
	public void ARecordedPathGivesPointsAndAnglesAlongIt()
	{
		GPathRecorder recorder = Scenes.PathRecorder(null);
		Engine.Frame();
		// The path runs 10 units along x, then after a quarter turn 10 units along z, 20 in all. A
		// fraction of 0.5 lands on the corner, a distance of 15 lies 5 along the second leg, and a
		// fraction of 2 stays at the end. The yaw reads 0 a quarter of the way along and 90 at the
		// end.
		recorder.startRecordPath();
		for (int i = 1; i <= 10; i++)
		{
			recorder.transform.position = new Vector3(i, 0, 0);
			Engine.Frame();
		}
		recorder.transform.eulerAngles = new Vector3(0, 90, 0);
		for (int i = 1; i <= 10; i++)
		{
			recorder.transform.position = new Vector3(10, 0, i);
			Engine.Frame();
		}
		Assert.Equal(new Vector3(10, 0, 0), recorder.getLerpPoint(0.5f));
		Assert.Equal(new Vector3(10, 0, 5), recorder.getMoveTowardsPoint(15));
		Assert.Equal(new Vector3(10, 0, 10), recorder.getLerpPoint(2));
		Assert.Equal(0, recorder.getLerpAngle(0.25f).y, 3);
		Assert.Equal(90, recorder.getLerpAngle(1).y, 3);
	}

	// a scenario of three steps: wait, then a pause the test lifts, then the end
	class Steps : GScenario.IScenario
	{
		/// <summary>
		/// Holds the names of the steps in the order they ran, and the scenario test compares it
		/// after each Run.
		/// </summary>
		public readonly List<string> done = new List<string>();
		/// <summary>
		/// Next(second, 1) schedules second one second after entry.
		/// </summary>
		protected override void onScenarioEntryUpdate()
		{
			done.Add("entry");
			Next(second, 1);
		}
		void second()
		{
			// The pause is set before Next(last), so last waits until Resume lifts it.
			done.Add("second");
			PauseScenario(true);
			Next(last);
		}
		void last()
		{
			done.Add("last");
			EndScenario();
		}
		public void Resume() { PauseScenario(false); }
	}

	[Fact]
	public void AScenarioRunsItsStepsWithWaitsAndPausesThenCallsBackWithItsParameter()
	{
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		Steps steps = new Steps();
		GScenario.Perform(steps, recorder.gameObject, "onMessage", 7);
		GScenario.Perform(steps, recorder.gameObject, "onMessage", 8);
		Engine.Run(0.5f);
		Assert.Equal(new[] { "entry" }, steps.done);
		Engine.Run(1);
		Assert.Equal(new[] { "entry", "second" }, steps.done);
		Engine.Run(1);
		Assert.True(GScenario.IsPerforming(steps));
		steps.Resume();
		Engine.Run(0.1f);
		Assert.Equal(new[] { "entry", "second", "last" }, steps.done);
		Assert.False(GScenario.IsPerforming(steps));
		Assert.Equal(new[] { "Start", "Update", "message 7" }, recorder.calls);
	}
}
