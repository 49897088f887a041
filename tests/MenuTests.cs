/*
 * Drives the stage menu through the Host with saves built by Save and entered with EnterMenu. It
 * checks the panel labels, tabs, stage choice, talent graph, favourites and save slots. Taps go to
 * objects by name, and results are read from Host.Show lines, GameSystem.CurrentData,
 * GameSystem.AutoSaveData and the numbered slots.
 */
using System.Linq;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

public class MenuTests : World
{
	[Fact]
	public void ThePanelShowsTheSaveAndTutorialFiveShowsOnceWhenTalentPointsWait()
	{
		SaveData data = Save(4, 5);
		data.player.TalentExp += 10;
		EnterMenu(data);
		var shown = Host.Show();
		Assert.Contains("lvValueLabel: 4", shown);
		// Ten exp past level 4 shows as 10 over the exp from level 4 to level 5, and the bar fill
		// is that same ratio.
		int next = GameSystem.GetNextAllExp(4) - GameSystem.GetCurrentAllExp(4);
		Assert.Contains("expValueLabel: 10/" + next, shown);
		Assert.Equal(10f / next, ((UISprite)Engine.Find("expValueSprite").GetComponent<UISprite>()).fillAmount, 3);
		Assert.Contains("hpValueLabel: " + (int)data.player.MaxHP, shown);
		Assert.Contains("spdValueLabel: " + (int)data.player.Speed, shown);
		Assert.Contains("countLabel: 3", shown);
		Assert.Contains("tutorialTalent01Label: " + GameSystem.GetText("TEXT_TUTORIAL_TALENT_01"), shown);
		// The tap hides every tutorial label and sets flag 5, so the tutorial does not return.
		Assert.True(Host.Tap("Tutorial"));
		Engine.Run(1);
		Assert.DoesNotContain(Host.Show(), l => l.StartsWith("tutorial"));
		Assert.True(GameSystem.CurrentData.tutorialFlags[5]);
	}

	[Fact]
	public void TheTalentTabIsRefusedWithoutPointsAndTheSystemTabOpens()
	{
		EnterMenu(Save(1));
		// With no talent points the tab is refused and PageTalent stays off.
		Assert.True(Host.Tap("Talent"));
		Engine.Run(1);
		Assert.False(Engine.Find("PageTalent").activeSelf);
		Assert.True(Host.Tap("System"));
		Engine.Run(1);
		Assert.True(Engine.Find("PageSystem").activeSelf);
		Assert.False(Engine.Find("PageStage").activeSelf);
		Assert.Contains("nameLabel: Save game", Host.Show());
	}

	[Fact]
	public void AMainStageShowsItsSubStagesToTheProgressAndASubStageEntersBattle()
	{
		SaveData data = Save(1);
		data.progress.Add(3);
		data.difficultyHardFlag = true;
		EnterMenu(data);
		// The Difficulty object stays hidden even with difficultyHardFlag set.
		Assert.False(Engine.Find("Difficulty").activeSelf);
		string second = GameSystem.GetStageData(2, 0).Name;
		Assert.True(Host.Tap(second));
		Engine.Run(1);
		// Progress 3 lists three lines starting with the main stage's name and a space; the one at
		// index 3 is then entered.
		Assert.Equal(3, Host.Show().Count(l => l.StartsWith("nameLabel: " + second + " ")));
		Assert.True(Host.Tap("Back"));
		Engine.Run(1);
		Assert.Contains("nameLabel: " + second, Host.Show());
		Assert.True(Host.Tap(second));
		Engine.Run(1);
		Assert.True(Host.Tap(GameSystem.GetStageData(2, 3).Name));
		Engine.Run(0.6f);
		Assert.Equal(2, GameSystem.Sys().mainStage);
		Assert.Equal(3, GameSystem.Sys().subStage);
		Assert.Equal("Battle", GameSystem.Sys().nextScene);
	}

	[Fact]
	public void TalentsAreLearntWithinThePointsAndTheLinksAndANodeThatCutsTheGraphStays()
	{
		EnterMenu(Save(3, 6));
		float attack = GameSystem.CurrentData.player.Attack;
		Assert.True(Host.Tap("Talent"));
		Engine.Run(1);
		Assert.Contains("tutorialTalent02Label: " + GameSystem.GetText("TEXT_TUTORIAL_TALENT_02"), Host.Show());
		Assert.True(Host.Tap("Tutorial"));
		Engine.Run(1);
		// Two points are available. 102 is refused first for lack of a learnt link, 101 and then
		// 102 are learnt, and 103 is refused once no points remain.
		Assert.Contains("pointLabel: 2", Host.Show());

		Assert.True(Host.Tap("102"));
		Assert.Empty(GameSystem.CurrentData.currentGraph.graph);
		Assert.True(Host.Tap("101"));
		Assert.True(Host.Tap("102"));
		Assert.True(Host.Tap("103"));
		Assert.Equal(new[] { "101", "102" }, GameSystem.CurrentData.currentGraph.graph);
		Assert.Equal(new[] { "pro_atk", "pro_def" }, GameSystem.CurrentData.player.talents);
		Assert.True(GameSystem.CurrentData.player.Attack > attack);
		Assert.Contains("atkValueLabel: " + (int)GameSystem.CurrentData.player.Attack, Host.Show());
		Assert.Contains("pointLabel: 0", Host.Show());

		// 101 stays while 102 hangs from it; removing 102 first lets 101 go, and Attack returns to
		// its start value.
		Assert.True(Host.Tap("101"));
		Assert.Equal(2, GameSystem.CurrentData.currentGraph.graph.Count);
		Assert.True(Host.Tap("102"));
		Assert.True(Host.Tap("101"));
		Assert.Empty(GameSystem.CurrentData.player.talents);
		Assert.Equal(attack, GameSystem.CurrentData.player.Attack);
	}

	[Fact]
	public void AFavouriteKeepsTheGraphUnderANewNameAndLoadsItBack()
	{
		EnterMenu(Save(3));
		Assert.True(Host.Tap("Talent"));
		Engine.Run(1);
		Assert.True(Host.Tap("101"));
		Assert.True(Host.Tap("Favorites"));
		Engine.Run(1);
		// Slot No.2 is favoriteGraphs[1]; typing while renaming sets its name.
		Assert.True(Host.Tap("No.2"));
		Assert.True(Host.Tap("Save"));
		Engine.Run(0.6f);
		Assert.True(Host.Tap("yesButton"));
		Engine.Run(0.6f);
		Assert.Equal(new[] { "101" }, GameSystem.CurrentData.favoriteGraphs[1].graph);
		Assert.True(Host.Tap("Rename"));
		Host.Command("type Earth");
		Assert.Equal("Earth", GameSystem.CurrentData.favoriteGraphs[1].name);
		Assert.True(Host.Tap("Close"));
		Engine.Run(1);

		// Unlearning 101 empties the graph so the load has something to restore.
		Assert.True(Host.Tap("101"));
		Assert.Empty(GameSystem.CurrentData.currentGraph.graph);
		Assert.True(Host.Tap("Favorites"));
		Engine.Run(1);
		Assert.True(Host.Tap("Earth"));
		Assert.True(Host.Tap("Load"));
		Engine.Run(0.6f);
		Assert.True(Host.Tap("yesButton"));
		Engine.Run(1);
		Assert.Equal(new[] { "pro_atk" }, GameSystem.CurrentData.player.talents);
		Assert.False(Engine.Find("101").GetComponent<MonoTalentNode>().maskObj.activeSelf);
		Assert.False(Engine.Find("FavoriteMenu").activeSelf);
	}

	[Fact]
	public void TheSystemPageSavesAndLoadsSlotsAfterAskingAndReturnsHomeWithoutSaving()
	{
		EnterMenu(Save(2));
		Assert.True(Host.Tap("System"));
		Engine.Run(1);
		Assert.True(Host.Tap("Save game"));
		Engine.Run(1);
		// Saving to an empty slot needs no confirmation; tapping a used slot asks, and No leaves
		// it as it is.
		Assert.True(Host.Tap("No data"));
		Engine.Run(0.6f);
		Assert.True(GameSystem.GetSaveData(0).isSaved());
		string stamp = GameSystem.GetSaveData(0).timeStamp;
		Assert.True(Host.Tap(stamp));
		Engine.Run(0.6f);
		Assert.Contains("messageLabel: " + GameSystem.GetText("TEXT_POPUP_SAVE_DATA"), Host.Show());
		Assert.True(Host.Tap("noButton"));
		Engine.Run(0.6f);
		Assert.True(Host.Tap("Back"));
		Engine.Run(1);

		// Exp is zeroed first, so seeing level 2 again shows the slot was read.
		GameSystem.CurrentData.player.TalentExp = 0;
		Assert.True(Host.Tap("Load game"));
		Engine.Run(1);
		Assert.True(Host.Tap(stamp));
		Engine.Run(0.6f);
		Assert.True(Host.Tap("yesButton"));
		Engine.Run(3);
		Assert.Equal("Menu", Engine.currentScene);
		Assert.Contains("lvValueLabel: 2", Host.Show());

		// Exp is zeroed again. The auto save still holds level 2's exp afterwards, so returning to
		// the title does not save CurrentData.
		GameSystem.CurrentData.player.TalentExp = 0;
		Assert.True(Host.Tap("System"));
		Engine.Run(1);
		Assert.True(Host.Tap("Back to title"));
		Engine.Run(0.6f);
		Assert.True(Host.Tap("yesButton"));
		Engine.Run(3);
		Assert.Equal("Home", Engine.currentScene);
		Assert.Equal(GameSystem.GetCurrentAllExp(2), GameSystem.AutoSaveData.player.TalentExp);
	}
}
