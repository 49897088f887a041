/*
 * Checks the Host's frame loop and input: a frame calls Start before Update, a tap reaches a
 * GTouch's press and click callbacks, and a boot from Init passes the logo and sign-in prompt on
 * to Load.
 */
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

public class BootTests : World
{
	[Fact]
	public void TheLogoSkipsOnATapAndTheSignInPromptGoesOnOfflineToLoad()
	{
		Host.Start(savePath, "Init");
		Engine.Run(1.2f);
		Assert.True(Host.Tap("Fullscreen"));
		Engine.Run(2);
		Assert.Contains("messageLabel: Sign in to Google Play Games to keep your save in the cloud?", Host.Show());
		// Ticking the box sets loginDontHintFlag at once; Yes still goes on to Load.
		Assert.True(Host.Tap("checkBoxToggle"));
		Assert.True(GameSystem.Sys().loginDontHintFlag);
		Assert.True(Host.Tap("yesButton"));
		Engine.Run(0.6f);
		Assert.Equal("Load", Engine.currentScene);
		Assert.Contains("loadingLabel: Loading...", Host.Show());
	}
}
