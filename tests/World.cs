using System;
using System.Collections.Generic;
using System.IO;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// each test starts from an empty world with its own save file
public abstract class World : IDisposable
{
	protected readonly string savePath = Path.Combine(Path.GetTempPath(), "ec-test-" + Guid.NewGuid().ToString("N") + ".json");
	protected readonly List<string> log = new List<string>();

	protected World()
	{
		Engine.Reset();
		PlayerPrefs.path = savePath;
		Debug.logger = s => log.Add(s);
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
	void Update() { if (!calls.Contains("Update")) calls.Add("Update"); }
	void onMessage(object value) { calls.Add("message " + value); }
	void onPress(GTouch touch) { calls.Add("press " + touch.name); }
	void onClick() { calls.Add("click"); }
}
