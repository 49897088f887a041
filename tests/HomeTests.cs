/*
 * Runs the title scene from a cold start through the Host and checks where each entry leads. Saves
 * are prepared first, through GameSystem or by editing the GameSave entry in PlayerPrefs.
 * BootToHome then starts from Init and waits for Home, and each test taps entries by label and
 * reads the shown lines.
 */
using System.Collections;
using System.Linq;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

public class HomeTests : World
{
	// boots as a player does, saying no to the sign-in prompt when it comes, to the Home selection list
	void BootToHome()
	{
		Host.Start(savePath, "Init");
		Engine.Run(5);
		Host.Tap("noButton");
		Engine.Run(9);
		Assert.Equal("Home", Engine.currentScene);
	}

	[Fact]
	public void NewGameWithoutAnAutoSaveGoesOnToTheMenuWithAFreshSave()
	{
		// With no auto save only New game is listed, and it goes to Load on the way to Menu with
		// an empty player.
		Host.Start(savePath, "Home");
		Engine.Run(7);
		Assert.Contains("nameLabel: New game", Host.Show());
		Assert.DoesNotContain("nameLabel: Continue", Host.Show());
		Assert.True(Host.Tap("Selection"));
		Engine.Run(0.6f);
		Assert.Equal("Load", Engine.currentScene);
		Assert.Equal("Menu", GameSystem.Sys().nextScene);
		Assert.Empty(GameSystem.CurrentData.player.getAllSpells());
	}

	[Fact]
	public void ContinueRestoresTheAutoSaveAndNewGameAsksBeforeOverwritingIt()
	{
		GameSystem.CurrentData = GameSystem.DevelopSaveData;
		GameSystem.SaveFile();
		int spells = GameSystem.AutoSaveData.player.getAllSpells().Count;
		// as an older version saved it, without the tutorial flags
		Hashtable file = (Hashtable)JSON.JsonDecode(PlayerPrefs.GetString("GameSave"));
		Hashtable autoSave = (Hashtable)JSON.JsonDecode((string)file["auto_save"]);
		autoSave.Remove("tutorialFlags");
		file["auto_save"] = JSON.JsonEncode(autoSave);
		PlayerPrefs.SetString("GameSave", JSON.JsonEncode(file));
		PlayerPrefs.Save();
		BootToHome();
		// New game asks before overwriting the auto save; No keeps it, and Continue loads it with
		// its spells.
		Assert.True(Host.Tap("New game"));
		Engine.Run(0.6f);
		Assert.Contains("messageLabel: " + GameSystem.GetText("TEXT_POPUP_WRITE_AUTO"), Host.Show());
		Assert.True(Host.Tap("noButton"));
		Engine.Run(0.6f);
		Assert.True(Host.Tap("Continue"));
		Engine.Run(0.6f);
		Assert.Equal("Menu", GameSystem.Sys().nextScene);
		Assert.Equal(spells, GameSystem.CurrentData.player.getAllSpells().Count);
		Assert.True(spells > 0);
	}

	[Fact]
	public void LoadGameShowsTheSlotsAndLoadsAUsedOneAfterAsking()
	{
		SaveData saved = GameSystem.DevelopSaveData;
		saved.setTimeStampNow();
		GameSystem.SetSaveData(1, saved);
		GameSystem.SaveSystemFile();
		BootToHome();
		Assert.True(Host.Tap("Load game"));
		Engine.Run(1);
		var shown = Host.Show();
		// Slot 1 holds the saved data and the other two show No data.
		Assert.Equal(2, shown.Count(l => l == "dateLabel: No data"));
		Assert.Contains("dateLabel: " + saved.timeStamp, shown);
		Assert.Contains("spellValueLabel: " + saved.player.getAllSpells().Count + "/35", shown);

		// An empty slot asks nothing here; a used one asks, and Yes loads it.
		Assert.True(Host.Tap("No data"));
		Engine.Run(0.6f);
		Assert.DoesNotContain(Host.Show(), l => l.StartsWith("messageLabel"));
		Assert.True(Host.Tap(saved.timeStamp));
		Engine.Run(0.6f);
		Assert.True(Host.Tap("yesButton"));
		Engine.Run(1.5f);
		Assert.Equal("Menu", GameSystem.Sys().nextScene);
		Assert.Equal(saved.timeStamp, GameSystem.CurrentData.timeStamp);
	}

	[Fact]
	public void OptionsChangeTheVolumesAndTheLoginHintAndARestartShowsThem()
	{
		BootToHome();
		Assert.True(Host.Tap("Options"));
		Engine.Run(1);
		// A drag of -100 sets music to 0.22 and a drag of -300 sets sound to 0; moving a slider
		// plays the cursor sound.
		Host.Drag("MusicVolume", -100, 0);
		Host.Drag("SoundVolume", -300, 0);
		Assert.Equal(0.22f, GAudio.GetBGMVolume(), 2);
		Assert.Equal(0f, GAudio.GetSFXVolume());
		Assert.Contains(Engine.rootObjects.SelectMany(r => r.GetComponentsInChildren<AudioSource>()), s => s.clip != null && s.clip.name == "SFX/cursor10");
		Assert.True(Host.Tap("LoginHint"));
		Assert.True(Host.Tap("Back"));
		Engine.Run(1);

		// A second start reads the stored options back into the labels and the login hint check.
		Host.Start(savePath, "Init");
		Engine.Run(12);
		Assert.Equal("Home", Engine.currentScene);
		Assert.True(Host.Tap("Options"));
		Engine.Run(1);
		Assert.Contains("optionMusicVolumeLabel: 22%", Host.Show());
		Assert.Contains("optionSoundVolumeLabel: [FF0000]Mute[-]", Host.Show());
		Assert.True(Engine.Find("optionLoginHintCheckObj").activeSelf);
	}

	[Fact]
	public void TheStaffRollScrollsAndBackReturnsToTheSelectionByButtonOrKey()
	{
		BootToHome();
		Assert.True(Host.Tap("Staff"));
		Engine.Run(1);
		Transform credits = Engine.Find("Credits").transform;
		Host.Drag("Staff", 0, 300);
		Assert.True(credits.localPosition.y > 100);
		Assert.True(Host.Tap("Back"));
		Engine.Run(1);
		Assert.Contains("nameLabel: Options", Host.Show());

		Assert.True(Host.Tap("Load game"));
		Engine.Run(1);
		// The back command leaves the load list the same way the Back button does.
		Host.Command("back");
		Engine.Run(1);
		Assert.Contains("nameLabel: Options", Host.Show());
		Assert.DoesNotContain("dateLabel: No data", Host.Show());
	}
}
