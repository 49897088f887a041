/*
 * Plays the battle scene through the Host as a player would: tapping named objects, dragging
 * across cubes and waiting frames, then checking shown labels, role state and saved data.
 * EnterBattle goes from the menu into the first meadow stage with a fixed random seed, so runs
 * repeat. PlayerTurn waits for the aim or the result. Turn and Lay set up a first turn with chosen
 * spells, talent nodes and cube elements before a test acts.
 */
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

	/// <summary>
	/// Joins the text after ": " from each shown line whose name starts with labelName. It gives an
	/// empty string when nothing matches, which the damage checks rely on.
	/// </summary>
	static string Shown(string labelName)
	{
		return string.Concat(Host.Show().Where(l => l.StartsWith(labelName)).Select(l => l.Substring(l.IndexOf(": ") + 2)));
	}

	[Fact]
	public void APlainAttackBattleFromTheMenuEndsInVictoryWithTripleExpTheSpellAndTheProgressSaved()
	{
		SaveData data = Save(20);
		EnterBattle(data);
		// Only one character component exists on entry, and the cube mask covers the board.
		Assert.Single(Engine.rootObjects.SelectMany(r => r.GetComponentsInChildren<MonoCharacter>()));
		Assert.True(Engine.Find("cubeMaskObj").activeSelf);
		int exp = data.player.TalentExp;
		// Attack tapped at every frame, also as each turn opens, before the aim is chosen
		Assert.True(RunUntil(() => { Host.Tap("Attack"); return Engine.Find("Result").activeSelf; }));
		Engine.Run(6);
		Assert.Equal(GameSystem.GetText("TEXT_BATTLE_VICTORY"), Shown("victoryLabel"));
		// Victory gives three times role 102's exp, teaches earth, moves progress[0] to 2 and
		// writes the auto save too.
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

	MonoCube[] cubes;

	// Meadow 1 with the given spells and learnt talent nodes, on to the player's first turn
	void Turn(string[] spells, params string[] nodes)
	{
		SaveData data = Save(5);
		foreach (string spell in spells) data.player.addSpell(spell);
		data.currentGraph.graph.AddRange(nodes);
		EnterBattle(data);
		Assert.True(PlayerTurn());
		cubes = MonoCubeManager.Manager.cubes;
		Assert.False(Engine.Find("cubeMaskObj").activeSelf);
	}

	void Lay(int from, params int[] elements)
	{
		// Writes element serials into consecutive cubes from index from; Turn must have filled
		// cubes first.
		for (int i = 0; i < elements.Length; i++) cubes[from + i].cubeSerial = elements[i];
	}

	[Fact]
	public void LinkedCubesAndTheSpellListChooseSpellsAnUnknownCostIsMarkedAndTheCommitCastsThem()
	{
		Turn(new[] { "earth", "armor" });
		// A single cube of serial 3 matches earth, so one tap selects the spell.
		Lay(0, 3);
		Assert.True(Host.Tap("Cube0"));
		Assert.Equal(MonoCommandItem.SPELL_SELECTED, MonoCubeManager.Manager.checkSpellState("earth"));

		Lay(4, 0, 0, 0, 0);
		Assert.DoesNotContain(cubes, c => c.errorWidget.gameObject.activeSelf);
		// Four linked cubes of element 0 are marked with their error widgets as an unknown cost,
		// and the first keeps serial 0.
		Assert.True(Host.Drag("Cube4", 330, 0));
		Engine.Frame();
		Assert.Equal(new[] { true, true, true, true }, cubes.Skip(4).Take(4).Select(c => c.errorWidget.gameObject.activeSelf));
		Assert.Equal(0, cubes[4].cubeSerial);

		Lay(8, 3, 3);
		Assert.True(Host.Tap("Spells"));
		Engine.Run(1);
		Assert.True(Host.Tap("Armor"));
		Assert.Equal(MonoCommandItem.SPELL_SELECTED, MonoCubeManager.Manager.checkSpellState("armor"));
		Assert.True(Host.Tap("Close"));
		Engine.Run(1);

		// Attack commits the turn, casting both the cube-chosen earth and the list-chosen armor as
		// player buffs.
		Assert.True(Host.Tap("Attack"));
		RoleProperty player = MonoBattle.Battle.getPlayer();
		Assert.True(RunUntil(() => player.hasBuff("earth") && player.hasBuff("armor"), 10));
	}

	// opens the skill window, picks the skill, casts it if the window lets it, and closes the window
	static bool Cast(string skill)
	{
		Assert.True(Host.Tap("Skills"));
		Engine.Run(1);
		Assert.True(Host.Tap(skill));
		bool cast = Host.Tap("Cast");
		Assert.True(Host.Tap("Close"));
		Engine.Run(1);
		return cast;
	}

	[Fact]
	public void ASummonTurnsThePickedCubeWithinItsUsesAndALongPressShowsTheMonster()
	{
		Turn(new[] { "earth" }, "201", "202");
		Lay(0, 0);
		// Nodes 201 and 202 allow Summon fire. Casting it and tapping a cube turns serial 0 into 2
		// and uses up value_01, which drops to 0.
		Assert.True(Cast("Summon fire"));
		Assert.True(Host.Tap("Cube0"));
		Assert.Equal(2, cubes[0].cubeSerial);
		ActiveSkill summon = MonoBattle.Battle.getPlayer().getAllSkills().First(s => s.key == "summon_fire");
		Assert.Equal(0, summon.value_01);

		Lay(1, 0);
		// With no uses left the cast is refused and the tapped cube keeps 0.
		Assert.False(Cast("Summon fire"));
		Assert.True(Host.Tap("Cube1"));
		Assert.Equal(0, cubes[1].cubeSerial);

		Host.Command("hold Touch 0.7");
		Engine.Run(1);
		Assert.Contains("infoNameLabel: Earth Beast", Host.Show());
	}

	[Fact]
	public void TheMonsterTakesItsHighestPrioritySkillAndAttacksWhileItCoolsDown()
	{
		EnterBattle(Save(5));
		System.Collections.Generic.List<string> skills = new System.Collections.Generic.List<string>();
		GameObject shown = Engine.Find("monsterSkillItem");
		bool wasShown = false;
		// Runs up to 30 * 60 frames, attacking when the aim shows and no command window is open. A
		// skill name is taken only on the frame the monster's skill item turns on.
		for (int frame = 0; frame < 30 * 60 && skills.Count < 3; frame++)
		{
			if (Engine.Find("Aim").activeInHierarchy && !Engine.Find("CommandWindow").activeSelf) Host.Tap("Attack");
			if (shown.activeSelf && !wasShown) skills.Add(shown.GetComponent<MonoBuffItem>().buffLabel.text);
			wasShown = shown.activeSelf;
			Engine.Frame();
		}
		Assert.Equal(new[] { "Recovery", "Attack", "Recovery" }, skills);
	}

	[Fact]
	public void AWindAttackOnAnEarthMonsterIsWeakAndTheNumberShownIsTheHPLost()
	{
		Turn(new[] { "wind" });
		RoleProperty monster = Engine.Find("Monster(Clone)").GetComponent<MonoCharacter>().master;
		float before = monster.CurrentHP;
		Lay(0, 0);
		Assert.True(Host.Tap("Cube0"));
		Assert.True(Host.Tap("Attack"));
		Assert.True(RunUntil(() => Shown("weakDamageLabel") != "", 10));
		// The label must equal the HP lost, truncated to an int.
		Assert.Equal(((int)(before - monster.CurrentHP)).ToString(), Shown("weakDamageLabel"));
		Assert.Equal("", Shown("normalDamageLabel"));
	}

	[Fact]
	public void AnActionPlaysForItsAnimationThenStandsAndDeathStaysUntilRevive()
	{
		EnterBattle(Save(5));
		MonoCharacter monster = Engine.Find("Monster(Clone)").GetComponent<MonoCharacter>();
		// Attack still plays after 1 s and gives way to Stand by 1.3 s. Death holds after 3 s
		// until Revive returns to Stand.
		monster.effectSettings = new[] { new MonoCharacter.Effect { actionKey = "Attack" }, new MonoCharacter.Effect { actionKey = "Walk" } };
		monster.ChangeAction("Attack", 1);
		Engine.Run(1);
		Assert.Equal("Attack", monster.CurrentAction);
		Engine.Run(0.3f);
		Assert.Equal("Stand", monster.CurrentAction);
		monster.ChangeAction("Death", 1);
		Engine.Run(3);
		Assert.Equal("Death", monster.CurrentAction);
		monster.ChangeAction("Revive", 1);
		Engine.Run(1);
		Assert.Equal("Stand", monster.CurrentAction);
	}
}
