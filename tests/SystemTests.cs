/*
 * Covers the audio facade, the level stack and two editor-side helpers through their entry points.
 * It checks the AudioSources under the _GAudioManager object, the hook log of a GLevel subclass,
 * and the depths left after running. Every clip is a one-second placeholder, so repeats, fades and
 * cooldowns are timed against that length.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// GAudio, GLevel and the editor-only NGUISorter and RendererDepth
public class SystemTests : World
{
	/// <summary>
	/// Counts only sources that are playing a clip of that name, so stopped sources drop out.
	/// </summary>
	static AudioSource[] Playing(string clip)
	{
		return Engine.Find("_GAudioManager").GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying && s.clip != null && s.clip.name == clip).ToArray();
	}

	[Fact]
	public void MusicPlaysRepeatsThenCallsBackAndFadesOutSoundsLoopOnceAndCoolDown()
	{
		// Every loaded clip is named after its path and lasts one second.
		Resources.placeholder = path => new AudioClip { name = path, length = 1 };
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		GAudio.PlayBGM("BGM/theme", 2, recorder.gameObject, "onMessage");
		Assert.True(GAudio.IsBGMPlaying("BGM/theme"));
		Assert.False(GAudio.IsBGMPlaying("BGM/other"));
		// Two repeats of a one-second clip end after two seconds, so there is nothing at 1.5 and
		// the callback has come by 2.5.
		Engine.Run(1.5f);
		Assert.DoesNotContain("message BGM/theme", recorder.calls);
		Engine.Run(1);
		Assert.Contains("message BGM/theme", recorder.calls);

		// A one-second fade from volume 0.8 is at 0.4 halfway and has stopped the music by 1.1
		// seconds.
		GAudio.SetBGMVolume(0.8f);
		GAudio.PlayBGM("BGM/field");
		GAudio.StopBGM(1);
		Engine.Run(0.5f);
		Assert.Equal(0.4f, Playing("BGM/field")[0].volume, 1);
		Engine.Run(0.6f);
		Assert.False(GAudio.IsBGMPlaying());
		// Starting music halfway through a fade leaves it at the full 0.8 a second later, not at a
		// faded level.
		GAudio.PlayBGM("BGM/field");
		GAudio.StopBGM(1);
		Engine.Run(0.5f);
		GAudio.PlayBGM("BGM/theme");
		Engine.Run(1);
		Assert.Equal(0.8f, Playing("BGM/theme")[0].volume);
		// Stopping before the repeats finish sends no callback, so the first message is still the
		// only one.
		GAudio.PlayBGM("BGM/theme", 2, recorder.gameObject, "onMessage");
		GAudio.StopBGM();
		Engine.Run(3);
		Assert.Single(recorder.calls, c => c.StartsWith("message"));

		// Playing a looping effect that is already looping adds no second source. The new volume
		// reaches the playing source, and StopLoopSFX silences it without waiting a frame.
		GAudio.PlaySFX("SFX/rain", true);
		GAudio.PlaySFX("SFX/rain", true);
		Engine.Run(2);
		Assert.Single(Playing("SFX/rain"));
		GAudio.SetSFXVolume(0.3f);
		Assert.Equal(0.3f, Playing("SFX/rain")[0].volume);
		GAudio.StopLoopSFX("SFX/rain");
		Assert.Empty(Playing("SFX/rain"));

		// The 0.5-second cooldown drops the replay at 0.2 seconds. At 0.6 seconds a new one starts
		// while the first one-second clip is still sounding, so two play.
		GAudio.PlaySFX("SFX/step", 0.5f);
		Engine.Run(0.2f);
		GAudio.PlaySFX("SFX/step", 0.5f);
		Assert.Single(Playing("SFX/step"));
		Engine.Run(0.4f);
		GAudio.PlaySFX("SFX/step", 0.5f);
		Assert.Equal(2, Playing("SFX/step").Length);
	}

	// a level that writes down each hook the driver calls
	class Level : GLevel
	{
		/// <summary>
		/// Static, so it collects every instance's hooks in one order, and the test clears it
		/// first.
		/// </summary>
		public static readonly List<string> calls = new List<string>();
		protected override void onLevelInitialize() { calls.Add(name + " init"); }
		protected override void onLevelAdded() { calls.Add(name + " added"); }
		protected override void onLevelStart() { calls.Add(name + " start"); }
		/// <summary>
		/// Logs one update per run of consecutive updates, however many frames pass.
		/// </summary>
		protected override void onLevelUpdate() { if (calls.Last() != name + " update") calls.Add(name + " update"); }
		protected override void onLevelEnd() { calls.Add(name + " end"); }
		protected override void onLevelRemoved() { calls.Add(name + " removed"); }
		protected override void onLevelBack(GLevel from) { calls.Add(name + " back from " + from.name); }
	}

	[Fact]
	public void NextReplaceAndBackRunTheLevelsHooksInOrder()
	{
		Level.calls.Clear();
		Level a = new GameObject("A").AddComponent<Level>(), b = new GameObject("B").AddComponent<Level>(), c = new GameObject("C").AddComponent<Level>();
		// Next keeps the previous level under the new one, which ends without being removed.
		// Replace ends and removes the current level. Back returns past the replaced level to A,
		// which gets back-from and start but no new init.
		GLevel.Next(a);
		Engine.Run(0.1f);
		GLevel.Next(b);
		Engine.Run(0.1f);
		GLevel.Replace(c);
		Engine.Run(0.1f);
		GLevel.Back();
		Engine.Run(0.1f);
		Assert.Same(a, GLevel.Current());
		Assert.Equal(new[] { "A init", "A added", "A start", "A update", "A end", "B init", "B added", "B start", "B update",
			"B end", "B removed", "C init", "C added", "C start", "C update", "C end", "C removed", "A back from C", "A start", "A update" }, Level.calls);
	}

	[Fact]
	public void TheEditorOnlySorterAndRendererDepthLeaveDepthsAloneAtRunTime()
	{
		// Widgets set to 7 and 3 under an always-sorting root, and a renderer given depth 9, keep
		// 7, 3 and sorting order 2 after half a second of play.
		GameObject root = new GameObject("UI");
		root.AddComponent<NGUISorter>().alwaysSort = true;
		UIWidget first = new GameObject("First").AddComponent<UIWidget>(), second = new GameObject("Second").AddComponent<UIWidget>();
		first.transform.SetParent(root.transform, false);
		second.transform.SetParent(root.transform, false);
		first.depth = 7;
		second.depth = 3;
		MeshRenderer renderer = new GameObject("Mesh").AddComponent<MeshRenderer>();
		renderer.sortingOrder = 2;
		renderer.gameObject.AddComponent<RendererDepth>().depth = 9;
		Engine.Run(0.5f);
		Assert.Equal(new[] { 7, 3, 2 }, new[] { first.depth, second.depth, renderer.sortingOrder });
	}
}
