using System.Linq;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

public class BattleTests : World
{
	// from the Menu into Meadow 1, as a player taps it, with a fixed seed
	void EnterBattle(SaveData data)
	{
		EnterMenu(data);
		Random.InitState(7);
		Assert.True(Host.Tap("Meadow"));
		Engine.Run(1);
		Assert.True(Host.Tap("Meadow 1"));
		Assert.True(RunUntil(() => Engine.currentScene == "Battle", 5));
		Engine.Frame();
	}

	// the player's turn has come once the aim marks a monster; false when the battle ends first
	static bool PlayerTurn()
	{
		RunUntil(() => Engine.Find("Aim").activeInHierarchy || Engine.Find("Result").activeSelf);
		Engine.Run(0.5f);
		return !Engine.Find("Result").activeSelf;
	}

	static string Shown(string labelName)
	{
		return string.Concat(Host.Show().Where(l => l.StartsWith(labelName)).Select(l => l.Substring(l.IndexOf(": ") + 2)));
	}

	[Fact]
	public void APlainAttackBattleFromTheMenuEndsInVictoryWithTripleExpTheSpellAndTheProgressSaved()
	{
		SaveData data = Save(20);
		EnterBattle(data);
		Assert.Single(Engine.rootObjects.SelectMany(r => r.GetComponentsInChildren<MonoCharacter>()));
		Assert.True(Engine.Find("cubeMaskObj").activeSelf);
		int exp = data.player.TalentExp;
		for (int turn = 0; turn < 10 && PlayerTurn(); turn++) Assert.True(Host.Tap("Attack"));
		Engine.Run(6);
		Assert.Equal(GameSystem.GetText("TEXT_BATTLE_VICTORY"), Shown("victoryLabel"));
		Assert.Equal(exp + 3 * GameSystem.GetRoleData(102).exp, GameSystem.CurrentData.player.TalentExp);
		Assert.True(GameSystem.CurrentData.player.hasSpell("earth"));
		Assert.Equal(2, GameSystem.CurrentData.progress[0]);
		Assert.True(GameSystem.AutoSaveData.player.hasSpell("earth"));
		Engine.Run(8);
		Assert.True(Host.Tap("ResultTouch"));
		Assert.True(RunUntil(() => Engine.currentScene == "Menu", 3));
	}

	[Fact]
	public void DefeatShowsTheFailedScreenAndATapLeavesToTheMenu()
	{
		EnterBattle(Save(1));
		// the player at 1 HP, the monster healed before each blow: the player falls
		MonoBattle.Battle.getPlayer().CurrentHP = 1;
		RoleProperty monster = Engine.Find("Monster(Clone)").GetComponent<MonoCharacter>().master;
		for (int turn = 0; turn < 10 && PlayerTurn(); turn++)
		{
			monster.CurrentHP = monster.MaxHP;
			Assert.True(Host.Tap("Attack"));
		}
		Engine.Run(3);
		Assert.Equal(GameSystem.GetText("TEXT_BATTLE_FAILED"), Shown("failedLabel"));
		Engine.Run(3);
		Assert.True(Host.Tap("ResultTouch"));
		Assert.True(RunUntil(() => Engine.currentScene == "Menu", 3));
	}
}
