/*
 * Checks the game data tables, save defaults and JSON helpers through GameSystem, JSON and GUtil,
 * with no scene loaded.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class GameDataTests : World
{
	[Fact]
	public void TheDataLoadsAndTheDevelopSaveNamesOnlyKnownSpellsAndTalents()
	{
		Assert.Equal("Loading...", GameSystem.GetText("TEXT_LOADING"));
		SaveData data = GameSystem.DevelopSaveData;
		Assert.Equal(35, data.player.getAllSpells().Count);
		Assert.Equal(43, data.currentGraph.graph.Count);
		foreach (string spell in data.player.getAllSpells()) Assert.NotNull(GameSystem.GetSpellData(spell));
		SpellData earth = GameSystem.GetSpellData("earth");
		// Looking a spell up by its four element costs must return the same object as the key
		// lookup.
		Assert.Same(earth, GameSystem.GetSpellData(earth.earthCost, earth.waterCost, earth.fireCost, earth.windCost));
		Assert.Equal(60, GameSystem.GetLevel(data.player.TalentExp));
	}

	[Fact]
	public void TheTrialLocksStayOnWhenTheSaveLacksThem()
	{
		GameSystem.Sys();
		Assert.True(GameSystem.IsDifficultyHardLocked());
	}

	[Fact]
	public void GUtilReadsJsonValuesInvariantlyAndKeepsNullLists()
	{
		// n is a JSON float, s a number inside a string and l a mixed list. GUtil prints 101.0 as
		// 101, parses 2.5 from the string, and gives null, not an empty list, for a missing key.
		Hashtable table = (Hashtable)JSON.JsonDecode("{\"n\":101.0,\"s\":\"2.5\",\"b\":true,\"l\":[1,\"x\"]}");
		Assert.Equal("101", GUtil.ToString(table["n"]));
		Assert.Equal(2.5f, table["s"].ToFloat());
		Assert.Equal(101, table["n"].ToInt());
		Assert.True(table["b"].ToBool());
		Assert.Equal(2, GUtil.ToArrayList(table["l"]).Count);
		Assert.Null(GUtil.ToArrayList(table["missing"]));
		Assert.Equal("", GUtil.ToString(null));
		// Broken input decodes to null, and an encode-decode round trip keeps the number equal.
		Assert.Null(JSON.JsonDecode("{broken"));
		Assert.Equal(table["n"], ((Hashtable)JSON.JsonDecode(JSON.JsonEncode(table)))["n"]);
	}
}
