using ElementalCraft.Host;
using UnityEngine;
using Xunit;

public class HostTests : World
{
	[Fact]
	public void FramesRunStartAndUpdateAndAPressReachesAGTouch()
	{
		Host.MainCamera();
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		GTouch touch = Host.Touch(new GameObject("Button"), 100, 50, recorder.gameObject);
		touch.callBackOnPress = "onPress";
		touch.callBackOnClick = "onClick";
		Engine.Frame();
		Assert.Equal(new[] { "Start", "Update" }, recorder.calls.ToArray());

		Assert.True(Host.Tap("Button"));
		Assert.Contains("press Button", recorder.calls);
		Assert.Contains("click", recorder.calls);
	}
}
