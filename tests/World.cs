using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// each test starts from an empty world with its own save file
public abstract class World : IDisposable
{
	/// <summary>
	/// A new file per test instance, so no test reads another's save.
	/// </summary>
	protected readonly string savePath = Path.Combine(Path.GetTempPath(), "ec-test-" + Guid.NewGuid().ToString("N") + ".json");
	protected readonly List<string> log = new List<string>();

	protected World()
	{
		// Engine and Resources are shared statics: a clip placeholder left by an earlier test is
		// cleared, and log lines go to this test only.
		Engine.Reset();
		PlayerPrefs.path = savePath;
		Debug.logger = s => log.Add(s);
		Resources.placeholder = null;
	}

	// a save at the given talent level, every tutorial but the given ones seen
	protected static SaveData Save(int level, params int[] tutorials)
	{
		SaveData data = new SaveData();
		data.player.TalentExp = GameSystem.GetCurrentAllExp(level);
		// An index outside the array is never flagged unseen.
		for (int i = 0; i < data.tutorialFlags.Length; i++) data.tutorialFlags[i] = !tutorials.Contains(i);
		return data;
	}

	// the game's own way in: the save made current, then the Load scene on to the Menu
	protected void EnterMenu(SaveData data)
	{
		Host.Start(savePath, "Home");
		// The save is made current after Host.Start and before the load, so the Menu is reached
		// with it.
		GameSystem.CurrentData = data;
		GameSystem.LoadScene("Menu");
		Engine.Run(3);
		Assert.Equal("Menu", Engine.currentScene);
	}

	// steps frames until the condition holds, for at most the given seconds
	protected static bool RunUntil(Func<bool> condition, float seconds = 60)
	{
		// Time counts in frame steps, not real time; the condition is checked once more after the
		// last frame, and a limit of 0 checks it just once.
		for (float t = 0; t < seconds; t += Engine.frameTime)
		{
			if (condition()) return true;
			Engine.Frame();
		}
		return condition();
	}

	public void Dispose()
	{
		Engine.Reset();
		if (File.Exists(savePath)) File.Delete(savePath);
	}
}

// records what the player loop and the touch callbacks deliver to it
public class Recorder : MonoBehaviour
{
	public List<string> calls = new List<string>();
	void Start() { calls.Add("Start"); }
	/// <summary>
	/// Update is written once, so the list does not grow every frame.
	/// </summary>
	void Update() { if (!calls.Contains("Update")) calls.Add("Update"); }
	void onMessage(object value) { calls.Add("message " + value); }
	void onPress(GTouch touch) { calls.Add("press " + touch.name); }
	void onClick() { calls.Add("click"); }
}
