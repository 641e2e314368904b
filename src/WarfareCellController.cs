using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One hex tile of the warfare map with the enemy army that holds it. Every state change is
/// written to GameState.WarfareProgressItems under the tile's id, which is how map progress is
/// saved.
/// </summary>
public class WarfareCellController : MonoBehaviour
{
	public UISprite											HexSprite;
	public UISprite											CellIconSprite;
	public GameObject										RevealedCellUI;
	public UILabel											ArmyPowerLabel;
	public UILabel											ArmyHPLabel;
	public UIProgressBar									ScoutingProgressBar;

	public string											CellID								{ get; private set; }
	public WARFARE_CELL_TYPE								CellType							{ get; private set; }
	public WARFARE_CELL_STATE								CellState							{ get; private set; }

	private WarfareHexGridController						grid;
	private List<Creature>									enemyArmy;
	private bool											showBuilding;
	private float											scoutingProgress;

	public double											ArmyPower							{ get { return enemyArmy.Sum(c => c.AttackPower); } }
	public double											ArmyHP								{ get { return enemyArmy.Sum(c => (double)c.MaxHP); } }

	/// <summary>
	/// The enemy creatures are kept for the life of the map, so a lost battle is fought again
	/// against the same (healed) soldiers.
	/// </summary>
	public	void				InitWithDetails							(WarfareHexGridController hexGrid, string id, WARFARE_CELL_TYPE type, List<Creature> enemies, bool revealBuilding)
	{
		grid													= hexGrid;
		CellID													= id;
		CellType												= type;
		enemyArmy												= enemies;
		showBuilding											= revealBuilding && type != WARFARE_CELL_TYPE.NORMAL;
		CellState												= WARFARE_CELL_STATE.SCOUTABLE;
		gameObject.name											= "Cell " + id;
	}

	public	void				SetState								(WARFARE_CELL_STATE state)
	{
		CellState												= state;

		List<WarfareProgressItem> progress						= Singleton<DataController>.Instance.CurrentGameState.WarfareProgressItems;
		WarfareProgressItem wpi									= progress.Find(i => i.WarfareCellID.ToString() == CellID);
		if (wpi == null) {
			progress.Add(new WarfareProgressItem(CellID, state));
		}
		else {
			wpi.CellState										= state;
		}

		UpdateUI();
	}

	/// <summary>
	/// Called from a tap (playSfx true) and by the General (false). An unscouted frontier tile starts
	/// a scout; a revealed one opens the battle.
	/// </summary>
	public	void				TriggerCellAction						(bool playSfx)
	{
		WarfareScreenController wsc								= WarfareScreenController.Instance;

		if (!grid.OnFrontier(this) || wsc.PlayerArmy.Count == 0 || wsc.BattlePanelController != null) {
			if (playSfx) {
				AudioController.PlayErrorSFX();
			}
			return;
		}

		if (CellState == WARFARE_CELL_STATE.SCOUTABLE && wsc.CurrentWarfareCellController == null) {
			scoutingProgress									= 0f;
			SetState(WARFARE_CELL_STATE.SCOUTING);
			wsc.CurrentWarfareCellController					= this;
			wsc.UpdateCurrentArmyState();
			if (playSfx) {
				AudioController.PlaySelectSFX();
			}
		}
		else if (CellState == WARFARE_CELL_STATE.REVEALED) {
			// Attacking abandons a scout in progress, as losing the army does.
			if (wsc.CurrentWarfareCellController != null && wsc.CurrentWarfareCellController.CellState == WARFARE_CELL_STATE.SCOUTING) {
				wsc.CurrentWarfareCellController.SetState(WARFARE_CELL_STATE.SCOUTABLE);
			}
			wsc.CurrentWarfareCellController					= this;
			wsc.OpenBattleScreen(enemyArmy, HexSprite.color, playSfx, CellType);
		}
		else if (playSfx) {
			AudioController.PlayErrorSFX();
		}
	}

	public	void				CellButtonPressed						()
	{
		TriggerCellAction(true);
	}

	/// <summary>
	/// Progress is measured against the current ScoutingTime, so a bigger army or a new bonus also
	/// speeds up a scout already running.
	/// </summary>
	public	void				AddScoutingProgress						(float deltaTime, bool screenUIUpdates, bool globalUIUpdates)
	{
		WarfareScreenController wsc								= WarfareScreenController.Instance;
		float scoutingTime										= wsc.ScoutingTime();
		scoutingProgress										+= deltaTime;

		if (scoutingProgress < scoutingTime) {
			if (screenUIUpdates) {
				ScoutingProgressBar.value						= scoutingProgress / scoutingTime;
			}
			if (globalUIUpdates) {
				wsc.UpdateGlobalProgressUI(SBUtils.FormatSecondsAsTimeString(scoutingTime - scoutingProgress), scoutingProgress / scoutingTime);
			}
			return;
		}

		SetState(WARFARE_CELL_STATE.REVEALED);
		Singleton<DataController>.Instance.CurrentGameState.IncrementPlayerStat(PLAYER_STAT_TYPE.TILES_SCOUTED, 1);

		wsc.CurrentWarfareCellController						= null;
		wsc.UpdateCurrentArmyState();

		if (CellType == WARFARE_CELL_TYPE.ENEMY_BASE) {
			Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.ENEMY_BASE_REVEALED);
		}
		else if (CellType == WARFARE_CELL_TYPE.COOKIE_FACTORY || CellType == WARFARE_CELL_TYPE.UNIVERSITY || CellType == WARFARE_CELL_TYPE.ARMORY || CellType == WARFARE_CELL_TYPE.CANDY_MILL) {
			Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.MAP_BUILDING_TILE_REVEALED);
		}

		wsc.TryToTriggerAutoAction();
	}

	/// <summary>
	/// Conquered tiles are blue and unscouted ones grey; a revealed tile shows its army, coloured
	/// against the player's army as the battle panel colours it. Tiles off the frontier are dimmed.
	/// </summary>
	public	void				UpdateUI								()
	{
		WarfareScreenController wsc								= WarfareScreenController.Instance;
		bool revealed											= CellState == WARFARE_CELL_STATE.REVEALED;
		Color tint												= Constants.MID_GREY_TINT;

		if (CellState == WARFARE_CELL_STATE.CONQUERED) {
			tint												= Constants.BLUE_TINT;
		}
		else if (revealed) {
			tint												= SBUtils.ColorForRelativeArmyStats(wsc.PlayerArmyPower, ArmyPower);
			ArmyPowerLabel.text									= NumberFormatting.MegaFormat(ArmyPower, true);
			ArmyPowerLabel.color								= tint;
			ArmyHPLabel.text									= NumberFormatting.MegaFormat(ArmyHP, true);
			ArmyHPLabel.color									= SBUtils.ColorForRelativeArmyStats(wsc.PlayerArmyMaxHP, ArmyHP);
		}
		else if (CellState == WARFARE_CELL_STATE.SCOUTING) {
			tint												= Constants.LIGHT_GREY_TINT;
		}

		HexSprite.color											= (CellState == WARFARE_CELL_STATE.CONQUERED || grid.OnFrontier(this)) ? tint : tint.DarkenColor(0.4f);
		CellIconSprite.spriteName								= (revealed || CellState == WARFARE_CELL_STATE.CONQUERED || showBuilding) ? SBUtils.SpriteNameForWarfareCellType(CellType) : string.Empty;
		RevealedCellUI.SetActive(revealed);
		ScoutingProgressBar.gameObject.SetActive(CellState == WARFARE_CELL_STATE.SCOUTING);
	}
}
