using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The warfare map: a field of pointy-top hex tiles in offset rows, laid out from the game
/// state's map seed and level. The army holds Derp HQ at the left end and the enemy base sits at
/// the right end. A tile can be scouted or attacked only while it touches a conquered tile.
/// </summary>
public class WarfareHexGridController : MonoBehaviour
{
	public WarfareCellController							WarfareCellPrefab;
	public UIWidget											BackgroundWidget;

	public bool												CenteredOnce;

	private const int										kColumns							= 7;
	private const int										kRows								= 5;
	private const int										kLakes								= 4;
	private const int										kBuildings							= 4;
	private const int										kWreckage							= 1;
	private const int										kEnemyBaseArmySize					= 3;
	private const float										kHexWidth							= 200f;
	private const float										kHexHeight							= 230f;

	// Neighbour offsets (column, row) of a tile in an even row and in an odd row, which is
	// shifted half a tile to the right.
	private static readonly int[,]							kEvenRowOffsets						= { {-1,-1}, {0,-1}, {-1,0}, {1,0}, {-1,1}, {0,1} };
	private static readonly int[,]							kOddRowOffsets						= { {0,-1}, {1,-1}, {-1,0}, {1,0}, {0,1}, {1,1} };

	private static readonly WARFARE_CELL_TYPE[]				kBuildingTypes						= { WARFARE_CELL_TYPE.COOKIE_FACTORY, WARFARE_CELL_TYPE.UNIVERSITY, WARFARE_CELL_TYPE.ARMORY, WARFARE_CELL_TYPE.CANDY_MILL };

	// Indexed by column * kRows + row; lakes leave a null.
	private WarfareCellController[]							cellsByIndex						= new WarfareCellController[kColumns * kRows];
	private List<WarfareCellController>						cells								= new List<WarfareCellController>();
	private WarfareCellController							startingCell;
	private WarfareCellController							enemyBaseCell;

	private static int										StartIndex							{ get { return kRows / 2; } }
	private static int										EnemyBaseIndex						{ get { return (kColumns - 1) * kRows + kRows / 2; } }

	/// <summary>
	/// Everything is drawn from one System.Random seeded with WarfareMapSeed, in a fixed order, so
	/// the same seed gives the same tiles, buildings and enemies. The saved cell states are applied
	/// afterwards.
	/// </summary>
	public	void				InitBattleMap							()
	{
		GameState g												= Singleton<DataController>.Instance.CurrentGameState;
		System.Random random									= new System.Random(g.WarfareMapSeed);

		foreach (WarfareCellController old in cells) {
			Destroy(old.gameObject);
		}
		cells.Clear();

		WARFARE_CELL_TYPE[] types								= new WARFARE_CELL_TYPE[kColumns * kRows];
		List<int> free											= new List<int>();
		for (int i = 0; i < types.Length; i++) {
			types[i]											= WARFARE_CELL_TYPE.NORMAL;
			if (i != StartIndex && i != EnemyBaseIndex) {
				free.Add(i);
			}
		}
		types[StartIndex]										= WARFARE_CELL_TYPE.STARTING_LOCATION;
		types[EnemyBaseIndex]									= WARFARE_CELL_TYPE.ENEMY_BASE;

		// A lake is kept only if every other tile can still be reached from HQ.
		for (int i = 0; i < kLakes; i++) {
			int index											= TakeRandom(free, random);
			types[index]										= WARFARE_CELL_TYPE.REMOVED;
			if (!AllTilesConnected(types)) {
				types[index]									= WARFARE_CELL_TYPE.NORMAL;
				free.Add(index);
			}
		}

		// Fewer buildings after each map reset (the loot percentage), more with the Great Fields RAD.
		int buildings											= Mathf.RoundToInt(kBuildings * WarfareScreenController.Instance.LootPercentage() * (float)(1 + Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.GREAT_FIELDS]));
		for (int i = 0; i < buildings + kWreckage && free.Count > 0; i++) {
			types[TakeRandom(free, random)]						= i < buildings ? kBuildingTypes[random.Next(kBuildingTypes.Length)] : WARFARE_CELL_TYPE.WRECKAGE;
		}

		// Enemies get stronger with the map level, the species and the distance from HQ.
		Species current											= Singleton<PopulationController>.Instance.CurrentSpecies;
		List<Species> worldSpecies								= Singleton<DataController>.Instance.GameData.Species.FindAll(s => s.WorldID == current.WorldID);
		double levelStat										= 10 * Math.Pow(1.5, (int)g.WarfareMapLevel - 1) * (double)Singleton<PopulationController>.Instance.SpeciesStatMultiplier;
		bool thingRevealer										= g.ArtifactItems.Find(i => i.ArtifactType == ARTIFACT_TYPE.THING_REVEALER).ArtifactState == ARTIFACT_STATE.ACTIVATED;

		for (int i = 0; i < types.Length; i++) {
			cellsByIndex[i]										= null;
			if (types[i] == WARFARE_CELL_TYPE.REMOVED) {
				continue;
			}
			int column											= i / kRows;
			int row												= i % kRows;

			List<Creature> enemies								= new List<Creature>();
			if (types[i] != WARFARE_CELL_TYPE.STARTING_LOCATION) {
				bool enemyBase									= types[i] == WARFARE_CELL_TYPE.ENEMY_BASE;
				int count										= enemyBase ? kEnemyBaseArmySize : 1 + random.Next(2);
				double stat										= levelStat * (1 + column * 0.25) * (enemyBase ? 2 : 1);
				Species species									= worldSpecies[random.Next(worldSpecies.Count)];
				for (int k = 0; k < count; k++) {
					Creature enemy								= new Creature(random.Next(2) == 0 ? SEX.MALE : SEX.FEMALE, CREATURE_ROLE.SOLDIER, species, true);
					enemy.Strength = enemy.Vitality = enemy.Agility	= Math.Round(stat * SBUtils.DoubleInRange(random, 0.8, 1.2));
					enemy.CurrentHP								= enemy.MaxHP;
					enemies.Add(enemy);
				}
			}

			WarfareCellController cell							= NGUITools.AddChild(gameObject, WarfareCellPrefab.gameObject).GetComponent<WarfareCellController>();
			cell.transform.localPosition						= new Vector3(column * kHexWidth + (row % 2) * kHexWidth / 2f, -row * kHexHeight * 0.75f, 0f);
			cell.InitWithDetails(this, column + "," + row, types[i], enemies, thingRevealer);
			cellsByIndex[i]										= cell;
			cells.Add(cell);
		}

		startingCell											= cellsByIndex[StartIndex];
		enemyBaseCell											= cellsByIndex[EnemyBaseIndex];
		startingCell.SetState(WARFARE_CELL_STATE.CONQUERED);

		// A save never resumes a scout: the cell is scoutable again.
		foreach (WarfareProgressItem wpi in g.WarfareProgressItems) {
			WarfareCellController cell							= cells.Find(c => c.CellID == wpi.WarfareCellID.ToString());
			if (cell != null) {
				cell.SetState(wpi.CellState == WARFARE_CELL_STATE.SCOUTING ? WARFARE_CELL_STATE.SCOUTABLE : wpi.CellState);
			}
		}

		UpdateWarfareCellsRelativeToPlayerArmy();
		ResetBackgroundWidget(false);
	}

	private	int					TakeRandom								(List<int> from, System.Random random)
	{
		int k													= random.Next(from.Count);
		int index												= from[k];
		from.RemoveAt(k);
		return index;
	}

	private	List<int>			NeighbourIndices						(int index)
	{
		int column												= index / kRows;
		int row													= index % kRows;
		int[,] offsets											= (row % 2 == 0) ? kEvenRowOffsets : kOddRowOffsets;
		List<int> ret											= new List<int>();
		for (int i = 0; i < 6; i++) {
			int c												= column + offsets[i, 0];
			int r												= row + offsets[i, 1];
			if (c >= 0 && c < kColumns && r >= 0 && r < kRows) {
				ret.Add(c * kRows + r);
			}
		}
		return ret;
	}

	private	bool				AllTilesConnected						(WARFARE_CELL_TYPE[] types)
	{
		List<int> reached										= new List<int> { StartIndex };
		HashSet<int> seen										= new HashSet<int>(reached);
		for (int i = 0; i < reached.Count; i++) {
			foreach (int n in NeighbourIndices(reached[i])) {
				if (types[n] != WARFARE_CELL_TYPE.REMOVED && seen.Add(n)) {
					reached.Add(n);
				}
			}
		}
		return reached.Count == Array.FindAll(types, t => t != WARFARE_CELL_TYPE.REMOVED).Length;
	}

	/// <summary>
	/// True when the cell touches a conquered tile, which is what lets the army scout or attack it.
	/// </summary>
	public	bool				OnFrontier								(WarfareCellController cell)
	{
		foreach (int n in NeighbourIndices(Array.IndexOf(cellsByIndex, cell))) {
			if (cellsByIndex[n] != null && cellsByIndex[n].CellState == WARFARE_CELL_STATE.CONQUERED) {
				return true;
			}
		}
		return false;
	}

	public	void				UpdateWarfareCellsRelativeToPlayerArmy	()
	{
		foreach (WarfareCellController cell in cells) {
			cell.UpdateUI();
		}
	}

	/// <summary>
	/// The General scouts the frontier tile nearest to HQ first.
	/// </summary>
	public	WarfareCellController	FindScoutableCell					()
	{
		return cells.Find(c => c.CellState == WARFARE_CELL_STATE.SCOUTABLE && OnFrontier(c));
	}

	/// <summary>
	/// Cautious mode takes the weakest revealed frontier tile, aggressive mode the strongest.
	/// </summary>
	public	WarfareCellController	FindAttackableCell					()
	{
		bool hardest											= Singleton<PowersController>.Instance.GeneralMode == GENERAL_TUNDA_MODE.STRICT;
		WarfareCellController ret								= null;
		foreach (WarfareCellController cell in cells) {
			if (cell.CellState != WARFARE_CELL_STATE.REVEALED || !OnFrontier(cell)) {
				continue;
			}
			if (ret == null || (hardest ? cell.ArmyPower > ret.ArmyPower : cell.ArmyPower < ret.ArmyPower)) {
				ret												= cell;
			}
		}
		return ret;
	}

	/// <summary>
	/// Scouts every tile still unscouted, including one being scouted, which ends that scout.
	/// </summary>
	public	void				RevealUnscoutedTiles					()
	{
		WarfareScreenController wsc								= WarfareScreenController.Instance;
		foreach (WarfareCellController cell in cells) {
			if (cell.CellState == WARFARE_CELL_STATE.SCOUTABLE || cell.CellState == WARFARE_CELL_STATE.SCOUTING) {
				cell.SetState(WARFARE_CELL_STATE.REVEALED);
				if (cell == wsc.CurrentWarfareCellController) {
					wsc.CurrentWarfareCellController			= null;
					wsc.UpdateCurrentArmyState();
				}
			}
		}
	}

	public	bool				MapRevealed								()
	{
		return cells.Find(c => c.CellState == WARFARE_CELL_STATE.SCOUTABLE || c.CellState == WARFARE_CELL_STATE.SCOUTING) == null;
	}

	/// <summary>
	/// Counts a conquered building (nothing else does) and tells the warfare screen, then redraws
	/// the tiles that the conquest brought onto the frontier.
	/// </summary>
	public	void				CellConquered							(WarfareCellController cell)
	{
		GameState g												= Singleton<DataController>.Instance.CurrentGameState;
		switch (cell.CellType) {
		case WARFARE_CELL_TYPE.COOKIE_FACTORY:
			g.CookieFactoriesConquered							++;
			break;
		case WARFARE_CELL_TYPE.UNIVERSITY:
			g.UniversitiesConquered								++;
			break;
		case WARFARE_CELL_TYPE.ARMORY:
			g.ArmoriesConquered									++;
			break;
		case WARFARE_CELL_TYPE.CANDY_MILL:
			g.CandyMillsConquered								++;
			break;
		}

		WarfareScreenController.Instance.TileConquered(cell.CellType);
		UpdateWarfareCellsRelativeToPlayerArmy();
	}

	public	bool				EnemyBaseConquered						()
	{
		return enemyBaseCell != null && enemyBaseCell.CellState == WARFARE_CELL_STATE.CONQUERED;
	}

	/// <summary>
	/// The map is done once the enemy base falls; the tiles left over may still be fought for.
	/// </summary>
	public	bool				MapComplete								()
	{
		return EnemyBaseConquered();
	}

	/// <summary>
	/// Sizes the background to the whole map plus half a tile on each side, so the map can be dragged
	/// from any empty spot, and optionally puts HQ back in the middle of the view.
	/// </summary>
	public	void				ResetBackgroundWidget					(bool recentre)
	{
		BackgroundWidget.width									= (int)((kColumns + 1.5f) * kHexWidth);
		BackgroundWidget.height									= (int)((kRows * 0.75f + 1.25f) * kHexHeight);
		BackgroundWidget.transform.localPosition				= new Vector3((kColumns - 0.5f) * kHexWidth / 2f, -(kRows - 1) * kHexHeight * 0.375f, 0f);

		if (recentre) {
			CenteredOnce										= false;
			CenterOnStartingCell();
		}
	}

	/// <summary>
	/// Waits a frame so the screen has its layout, then centres HQ once until CenteredOnce is
	/// cleared again.
	/// </summary>
	public	IEnumerator			_CenterMap								()
	{
		yield return null;
		CenterOnStartingCell();
	}

	private	void				CenterOnStartingCell					()
	{
		if (CenteredOnce || startingCell == null) {
			return;
		}
		transform.localPosition									= -startingCell.transform.localPosition;
		CenteredOnce											= true;
	}
}
