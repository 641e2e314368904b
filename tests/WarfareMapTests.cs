using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The warfare map as the game drives it, in the main scene as the host builds it: the General
// scouts, a tap opens a battle that the warfare screen runs tick by tick, a farsight potion
// reveals the map, and a save brings the same map back.
public class WarfareMapTests : IDisposable
{
	WarfareScreenController wsc;
	WarfareHexGridController grid;
	GameState g;

	public WarfareMapTests()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		Init();
		GlobalUIController.Instance.SkipBattleAnimation = true;
		// As a loaded game on map seed 1, whose map holds one building of each kind.
		g.WarfareMapSeed = 1;
		wsc.ResetState();
		GameScene.Step(0.1f);
	}

	// Nothing the game ran along the way may have thrown.
	public void Dispose()
	{
		Assert.Empty(Engine.Exceptions);
	}

	void Init()
	{
		wsc = WarfareScreenController.Instance;
		grid = wsc.WarfareHexGridController;
		g = GameScene.G;
	}

	static List<WarfareCellController> Cells()
	{
		return UnityEngine.Object.FindObjectsOfType<WarfareCellController>().OrderBy(c => c.CellID).ToList();
	}

	// The six tiles around "column,row" on a map whose odd rows sit half a tile to the right.
	static List<string> NeighbourIds(string id)
	{
		int c = int.Parse(id.Split(',')[0]), r = int.Parse(id.Split(',')[1]);
		int shift = r % 2;
		return new List<string> {
			(c - 1 + shift) + "," + (r - 1), (c + shift) + "," + (r - 1), (c - 1) + "," + r,
			(c + 1) + "," + r, (c - 1 + shift) + "," + (r + 1), (c + shift) + "," + (r + 1) };
	}

	static bool TouchesConquered(WarfareCellController cell)
	{
		List<string> around = NeighbourIds(cell.CellID);
		return Cells().Any(c => around.Contains(c.CellID) && c.CellState == WARFARE_CELL_STATE.CONQUERED);
	}

	static bool Saved(GameState g, WarfareCellController cell, WARFARE_CELL_STATE state)
	{
		return g.WarfareProgressItems.Any(i => i.WarfareCellID.ToString() == cell.CellID && i.CellState == state);
	}

	// Soldiers of the player's species with every stat at `stat`; the warfare screen takes them
	// as its army on its next refresh.
	void RecruitArmy(int count, double stat)
	{
		for (int i = 0; i < count; i++) {
			Creature c = new Creature(SEX.FEMALE, CREATURE_ROLE.SOLDIER, PopulationController.Instance.CurrentSpecies);
			c.Strength = c.Vitality = c.Agility = stat;
			c.CurrentHP = c.MaxHP;
			g.Creatures.Add(c);
		}
		wsc.UpdateUI();
	}

	void Conquer(WarfareCellController cell)
	{
		cell.CellButtonPressed();
		Assert.NotNull(wsc.BattlePanelController);
		Assert.Same(cell, wsc.CurrentWarfareCellController);
		GameScene.Until(() => wsc.BattlePanelController == null, 60f, 0.1f);
		Assert.Null(wsc.BattlePanelController);
		Assert.Equal(WARFARE_CELL_STATE.CONQUERED, cell.CellState);
	}

	[Fact]
	public void TheGeneralScoutsATileNextToHQAndTheRevealIsSaved()
	{
		RecruitArmy(4, 10);
		g.UnlockedPowers.Add(POWER_TYPE.GENERAL);
		wsc.GeneralToggled();

		WarfareCellController scouted = wsc.CurrentWarfareCellController;
		Assert.NotNull(scouted);
		Assert.Equal(WARFARE_CELL_STATE.SCOUTING, scouted.CellState);
		Assert.True(TouchesConquered(scouted));
		Assert.Equal(ARMY_STATE.SCOUTING, wsc.ArmyState);

		// 15 s over the square root of four soldiers.
		Assert.Equal(7.5f, wsc.ScoutingTime(), 3);
		GameScene.Step(6.5f);
		Assert.Equal(WARFARE_CELL_STATE.SCOUTING, scouted.CellState);
		GameScene.Step(1.5f);
		Assert.Equal(WARFARE_CELL_STATE.REVEALED, scouted.CellState);
		Assert.True(Saved(g, scouted, WARFARE_CELL_STATE.REVEALED));
		Assert.Equal(1d, (double)g.GetPlayerStat(PLAYER_STAT_TYPE.TILES_SCOUTED).StatValue);

		// Cautious, it goes straight on to scout the next tile by HQ rather than attack.
		WarfareCellController next = wsc.CurrentWarfareCellController;
		Assert.NotNull(next);
		Assert.NotSame(scouted, next);
		Assert.Equal(WARFARE_CELL_STATE.SCOUTING, next.CellState);
		Assert.True(TouchesConquered(next));
	}

	[Fact]
	public void OnlyTilesTouchingConqueredLandCanBeScoutedOrAttacked()
	{
		RecruitArmy(3, 1000);
		WarfareCellController far = Cells().First(c => c.CellType == WARFARE_CELL_TYPE.ENEMY_BASE);
		far.CellButtonPressed();
		Assert.Null(wsc.CurrentWarfareCellController);
		Assert.Equal(WARFARE_CELL_STATE.SCOUTABLE, far.CellState);

		g.PotionCountFarsight = 1;
		Assert.True(PotionsMenuController.Instance.TryToUseFarsightPotion());
		Assert.True(grid.MapRevealed());
		Assert.DoesNotContain(Cells(), c => c.CellState == WARFARE_CELL_STATE.SCOUTABLE);
		Assert.True(Saved(g, far, WARFARE_CELL_STATE.REVEALED));
		// With nothing left to reveal a second potion is kept.
		g.PotionCountFarsight = 1;
		Assert.False(PotionsMenuController.Instance.TryToUseFarsightPotion());
		Assert.Equal(1, (int)g.PotionCountFarsight);

		far.CellButtonPressed();
		Assert.Null(wsc.BattlePanelController);

		WarfareCellController target = grid.FindAttackableCell();
		Assert.True(TouchesConquered(target));
		List<string> around = NeighbourIds(target.CellID);
		List<WarfareCellController> opened = Cells().Where(c => around.Contains(c.CellID) && c.CellState == WARFARE_CELL_STATE.REVEALED && !TouchesConquered(c)).ToList();

		Conquer(target);
		Assert.True(Saved(g, target, WARFARE_CELL_STATE.CONQUERED));
		Assert.Equal(1d, (double)g.GetPlayerStat(PLAYER_STAT_TYPE.TILES_CONQUERED).StatValue);
		Assert.Contains(wsc.ArmyState, new[] { ARMY_STATE.RECOVERING, ARMY_STATE.READY_TO_FIGHT });
		// The tiles behind it can now be attacked.
		foreach (WarfareCellController c in opened)
			Assert.True(grid.OnFrontier(c));
		Assert.All(Cells().Where(c => grid.OnFrontier(c)), c => Assert.True(TouchesConquered(c)));
	}

	[Fact]
	public void EveryBuildingTakenInBattleIsCounted()
	{
		RecruitArmy(5, 1000);
		g.PotionCountFarsight = 1;
		PotionsMenuController.Instance.TryToUseFarsightPotion();
		Dictionary<WARFARE_CELL_TYPE, int> buildings = Cells().GroupBy(c => c.CellType).ToDictionary(k => k.Key, k => k.Count());
		Assert.True(new[] { WARFARE_CELL_TYPE.COOKIE_FACTORY, WARFARE_CELL_TYPE.UNIVERSITY, WARFARE_CELL_TYPE.ARMORY, WARFARE_CELL_TYPE.CANDY_MILL }.All(buildings.ContainsKey));

		for (WarfareCellController next = grid.FindAttackableCell(); next != null; next = grid.FindAttackableCell()) {
			Conquer(next);
			// Heal between battles as the army would while it waits.
			foreach (Creature c in wsc.PlayerArmy)
				c.CurrentHP = c.MaxHP;
		}

		Assert.All(Cells(), c => Assert.Equal(WARFARE_CELL_STATE.CONQUERED, c.CellState));
		Assert.Equal(buildings[WARFARE_CELL_TYPE.COOKIE_FACTORY], (int)g.CookieFactoriesConquered);
		Assert.Equal(buildings[WARFARE_CELL_TYPE.UNIVERSITY], (int)g.UniversitiesConquered);
		Assert.Equal(buildings[WARFARE_CELL_TYPE.ARMORY], (int)g.ArmoriesConquered);
		Assert.Equal(buildings[WARFARE_CELL_TYPE.CANDY_MILL], (int)g.CandyMillsConquered);
	}

	[Fact]
	public void ASavedMapComesBackTheSameAfterALoad()
	{
		RecruitArmy(4, 1000);
		WarfareCellController first = grid.FindScoutableCell();
		first.CellButtonPressed();
		GameScene.Step(wsc.ScoutingTime() + 0.5f);
		Assert.Equal(WARFARE_CELL_STATE.REVEALED, first.CellState);
		Conquer(first);
		WarfareCellController scouting = grid.FindScoutableCell();
		scouting.CellButtonPressed();
		GameScene.Step(1f);
		Assert.Equal(WARFARE_CELL_STATE.SCOUTING, scouting.CellState);

		var before = Cells().ToDictionary(c => c.CellID, c => (c.CellType, c.CellState, c.ArmyPower, c.ArmyHP));
		int seed = g.WarfareMapSeed;

		// Saved as the game's ten-second autosave does; the player then starts the game again.
		DataController.Instance.SaveGame();
		GameScene.Start(true);
		GameScene.PlayIntro();
		Init();
		Assert.Equal(seed, (int)g.WarfareMapSeed);

		var after = Cells().ToDictionary(c => c.CellID, c => (c.CellType, c.CellState, c.ArmyPower, c.ArmyHP));
		Assert.Equal(before.Keys.OrderBy(k => k), after.Keys.OrderBy(k => k));
		foreach (string id in before.Keys) {
			// A scout never resumes after a load: that tile is to be scouted again.
			var expected = id == scouting.CellID ? (before[id].CellType, WARFARE_CELL_STATE.SCOUTABLE, before[id].ArmyPower, before[id].ArmyHP) : before[id];
			Assert.Equal(expected, after[id]);
		}
	}
}
