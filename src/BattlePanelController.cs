/*
 * Runs one fight between the player's soldiers and an enemy army on a warfare map cell, then
 * grants and shows the rewards. InitWithSoldiers builds a soldier controller per creature in two
 * grids and sums each side's HP and attack power. ProcessTime, called from outside each tick,
 * drives BATTLE_STATE: the first tick rolls the rewards, and later ticks pair ready soldiers with
 * random live targets until one side has no live soldiers. EndBattle sets the cell's new state,
 * grants loot on a conquest and starts _ProcessBattleEnd, which lists the loot and fades the panel
 * out; PanelTweenCompleted or InstantExit then report back and return every pooled object. When
 * the panel is not shown on screen, all UI work is skipped but the battle still resolves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class BattlePanelController : PooledObject
{
	public UISprite BackgroundSprite;
	public UIGrid FriendlyArmyGrid;
	public UIGrid EnemyArmyGrid;
	public SoldierController SoldierPrefab;
	public HammerHitController HammerHitControllerPrefab;
	public UILabel PlayerSpeciesNameLabel;
	public UILabel EnemySpeciesNameLabel;
	public UISprite HexSprite;
	public UISprite HexRewardSprite;
	public UISprite CloseButtonSprite;
	public UILabel BattleResultLabel;
	public UISprite ResultLabelGlow;
	public TweenAlpha TweenPanelAlpha;
	public TooltipTool TooltipTool;
	public UIGrid BattlePowersGrid;
	public UILabel FriendlyArmyHPLabel;
	public UILabel FriendlyArmyPowerLabel;
	public UILabel EnemyArmyHPLabel;
	public UILabel EnemyArmyPowerLabel;
	public UISprite EnemyHPSprite;
	public UISprite EnemyPowerSprite;
	public GameObject BattleUI;
	public GameObject ResultUI;
	public LootItemController LootItemPrefab;
	public UIGrid LootGrid;

	/// <summary>
	/// Moves forward only: INITIALIZING at reset, INITIALIZED after InitWithSoldiers, FIGHTING
	/// after the first ProcessTime, ENDING in EndBattle, FINISHED once the result display is closed
	/// or skipped.
	/// </summary>
	private enum BATTLE_STATE
	{
		INITIALIZING = 0,
		INITIALIZED,
		FIGHTING,
		ENDING,
		FINISHED
	}
	
	/// <summary>
	/// Bounds for the per-soldier value given to SoldierController.InitWithDetails; smaller is
	/// faster, and a soldier of exactly average agility gets averageAttackSpeed.
	/// </summary>
	private float slowestPossibleAttackSpeed = 2.5f;
	private float averageAttackSpeed = 2f;
	private float fastestPossibleAttackSpeed = 1.5f;
	
	/// <summary>
	/// Each soldier sits in its side's list, used for targeting and win checks, and also in the
	/// combined list, which sets the order of processing on each tick.
	/// </summary>
	private List<SoldierController> PlayerArmyControllers;
	private List<SoldierController> EnemyArmyControllers;
	private List<SoldierController> CombinedArmyControllers;
	private BATTLE_STATE battleState;
	/// <summary>
	/// Worked out once in InitWithSoldiers and reused for soldiers that join mid-battle, so late
	/// arrivals are scaled against the same baseline.
	/// </summary>
	private double averageAgility;
	private WARFARE_CELL_TYPE warfareCellType;
	public double PlayerArmyPower;
	private double playerArmyHP;
	private double enemyArmyHP;
	private double enemyArmyPower;
	/// <summary>
	/// The reward fields are rolled in CalculateRewards on the first fighting tick and read later
	/// by GrantLoot and _ProcessBattleEnd.
	/// </summary>
	private double cookieReward;
	private ARTIFACT_TYPE artifactLoot;
	private int buildingMaterialsReward;
	private string potionRewardSpriteName;
	private bool slurpyReward;
	private bool chronoCandyReward;
	private GameState g;
	/// <summary>
	/// Equals 1 when the Bloodthirsty power is locked; otherwise the power's Benefit, which divides
	/// each player soldier's attack value.
	/// </summary>
	private float bloodThirstyBenefit;
	
	/// <summary>
	/// Captured at reset; every UI update in this class checks it, so an off-screen battle touches
	/// no widgets.
	/// </summary>
	private bool panelShownOnScreen;
	
	/// <summary>
	/// Reused for building the hex tooltip text; its Length is set to 0 before each use.
	/// </summary>
	private StringBuilder sb = new StringBuilder();
	
	/// <summary>
	/// Restores per-battle state for a pooled instance: reads the current game state, sets the
	/// state machine to INITIALIZING and rewinds the visuals.
	/// </summary>
	protected override void ResetState ()
	{
		g = DataController.Instance.CurrentGameState;
		battleState = BATTLE_STATE.INITIALIZING;
		// For example, a Benefit of 1.25 turns a player soldier's value of 2.0 into 1.6, a faster
		// attack.
		bloodThirstyBenefit = !g.UnlockedPowers.Contains(POWER_TYPE.BLOODTHIRSTY) ? 
								1 : 
								DataController.Instance.GameData.Powers.Find(i => i.PowerType == POWER_TYPE.BLOODTHIRSTY).Benefit;
		panelShownOnScreen = WarfareScreenController.Instance.ShowBattlePanelOnScreen;
		
		// The tweens are rewound and disabled so the next battle fades in from transparent with
		// the result UI hidden; EndBattle later changes the close button to a cross at 84 pixels,
		// so the flag and 110 pixels are put back here.
		if (panelShownOnScreen) {
			TweenPanelAlpha.duration = 0.15f;
			BackgroundSprite.alpha = 0;
			
			TweenScale ts = BattleResultLabel.GetComponent<TweenScale>();
			ts.enabled = false;
			ts.ResetToBeginning();
			
			TweenAlpha ta = BattleUI.GetComponent<TweenAlpha>();
			ta.enabled = false;
			ta.ResetToBeginning();
			ResultUI.GetComponent<UIWidget>().alpha = 0;
			ta = ResultUI.GetComponent<TweenAlpha>();
			ta.enabled = false;
			ta.ResetToBeginning();
			
			CloseButtonSprite.spriteName = "World_Flag";
			CloseButtonSprite.ResetAndUpdateAnchors();
			CloseButtonSprite.height = CloseButtonSprite.width = 110;
			
			// Cleared so a potion rolled in the previous battle on this pooled instance is not
			// shown or granted again.
			potionRewardSpriteName = null;
		}
	}
	
	public void ShowPanel ()
	{
		if (!panelShownOnScreen) { return; }
		
		// The loot grid is laid out before the fade-in starts so leftover items do not jump into
		// place while visible.
		LootGrid.Reposition();
		
		TweenPanelAlpha.enabled = true;
		TweenPanelAlpha.PlayForward();
	}
	
	/// <summary>
	/// Instant rewinds the fade straight to its start; otherwise the fade plays backwards over its
	/// duration.
	/// </summary>
	public void HidePanel (bool instant)
	{
		if (!panelShownOnScreen) { return; }
		
		if (instant) {
			TweenPanelAlpha.enabled = false;
			TweenPanelAlpha.ResetToBeginning();
		} else {
			TweenPanelAlpha.PlayReverse();
		}
	}
	
	/// <summary>
	/// Expects both lists to be non-empty: the species labels read index 0, and the average agility
	/// divides by the total count. The population events hooked here are removed in EndBattle.
	/// </summary>
	public void InitWithSoldiers (List<Creature> friendlySoldiers, List<Creature> enemySoldiers, Color hexSpriteColor, WARFARE_CELL_TYPE cellType)
	{
		PopulationController.Instance.OnCreatureRoleChanged.Add(RoleChanged);
		PopulationController.Instance.OnCreatureDied.Add(CreatureDied);
		
		warfareCellType = cellType;

		// Empty any existing soldiers out of the scene
		NGUITools.DestroyChildren(FriendlyArmyGrid.transform);
		NGUITools.DestroyChildren(EnemyArmyGrid.transform);
		
		PlayerArmyControllers = new List<SoldierController>();
		EnemyArmyControllers = new List<SoldierController>();
		CombinedArmyControllers = new List<SoldierController>();
		
		// Must run before AddArmy, since AddCreatureToArmy reads averageAgility for every soldier.
		averageAgility = AverageAgilityAcrossSoldiers(friendlySoldiers, enemySoldiers);
		// Totals are zeroed here because AddArmy only adds to them.
		playerArmyHP = PlayerArmyPower = enemyArmyHP = enemyArmyPower = 0;
		
		AddArmy(friendlySoldiers, FriendlyArmyGrid, PlayerArmyControllers);
		AddArmy(enemySoldiers, EnemyArmyGrid, EnemyArmyControllers);

		if (friendlySoldiers.Count < g.SoldierPopulationLimit) {
			Singleton<AchievementsController>.Instance.CheckSecretAchievement(ACHIEVEMENT_TYPE.UNPREPARED, 1);
		}
		
		if (friendlySoldiers.Find(s => s.Sex == SEX.MALE) == null) {
			Singleton<AchievementsController>.Instance.CheckSecretAchievement(ACHIEVEMENT_TYPE.GIRL_POWER, friendlySoldiers.Count);
		}
		
		// The tooltip uses colour markup: for a CANDY_MILL the text is the green name, a closing
		// tag, a new line, then "+1 " and the benefit; for WRECKAGE it is the name alone, and for
		// most other types it is "+10% To " and the benefit.
		if (panelShownOnScreen) {
			string tooltipSprite = SBUtils.SpriteNameForWarfareCellType(warfareCellType);
			if (string.IsNullOrEmpty(tooltipSprite)) {
				HexSprite.gameObject.SetActive(false);
			} else {
				HexSprite.gameObject.SetActive(true);
				HexSprite.color = hexSpriteColor;
				HexRewardSprite.spriteName = tooltipSprite;
				sb.Length = 0;

				sb.Append("[00FF00]");
				sb.Append(SBUtils.NameForWarfareCellType(warfareCellType));
				
				if (warfareCellType == WARFARE_CELL_TYPE.WRECKAGE) {
					sb.Append("[-]");
				} else if (warfareCellType == WARFARE_CELL_TYPE.CANDY_MILL) {
					sb.Append("[-]\n");
					sb.Append("+1 ");
					sb.Append(SBUtils.BenefitForWarfareCellType(warfareCellType, 1));
				} else if (warfareCellType != WARFARE_CELL_TYPE.ENEMY_BASE) {
					sb.Append("[-]\n");
					sb.Append("+10% To ");
					sb.Append(SBUtils.BenefitForWarfareCellType(warfareCellType, 1));
				}
				
				TooltipTool.TooltipText = sb.ToString();
			}
			
			PlayerSpeciesNameLabel.text = friendlySoldiers[0].Species.SpeciesName;
			EnemySpeciesNameLabel.text = enemySoldiers[0].Species.SpeciesName;
			
			// Patch Up and First Strike buttons appear only when those powers are unlocked, while
			// the Draft button is always added and wired to DraftUnassigned.
			if (g.UnlockedPowers.Contains(POWER_TYPE.PATCH_UP)) {
				PowerActionButtonController paButton = Singleton<PowersController>.Instance.PowersActionButtonPrefab.GetPooledInstance<PowerActionButtonController>(BattlePowersGrid.transform);
				Power pPU = DataController.Instance.GameData.Powers.Find(p => p.PowerType == POWER_TYPE.PATCH_UP);
				paButton.InitWithPowerActionItem(new PowerActionItem(Singleton<PowersController>.Instance.PatchUpTriggered, pPU));
			}
			
			if (g.UnlockedPowers.Contains(POWER_TYPE.FIRST_STRIKE)) {
				PowerActionButtonController paButton = Singleton<PowersController>.Instance.PowersActionButtonPrefab.GetPooledInstance<PowerActionButtonController>(BattlePowersGrid.transform);
				Power pFS = DataController.Instance.GameData.Powers.Find(p => p.PowerType == POWER_TYPE.FIRST_STRIKE);
				paButton.InitWithPowerActionItem(new PowerActionItem(Singleton<PowersController>.Instance.FirstStrikeTriggered, pFS));
			}
			
			PowerActionButtonController paButtonDraft = Singleton<PowersController>.Instance.PowersActionButtonPrefab.GetPooledInstance<PowerActionButtonController>(BattlePowersGrid.transform);
			Power pDraft = DataController.Instance.GameData.Powers.Find(p => p.PowerType == POWER_TYPE.DRAFT);
			paButtonDraft.InitWithPowerActionItem(new PowerActionItem(DraftUnassigned, pDraft));

			BattlePowersGrid.Reposition();
			
			BackgroundSprite.color = hexSpriteColor;
			TweenPanelAlpha.PlayForward();
		}

		// The next ProcessTime sees INITIALIZED, colours the enemy stats and rolls the rewards.
		battleState = BATTLE_STATE.INITIALIZED;
	}
	
	/// <summary>
	/// Shows the hammer effect and a floating damage label, then counts the hit in the player
	/// stats; no soldier's HP is changed here.
	/// </summary>
	public void HammerHit (double damageDone)
	{
		SpawnHammer(damageDone);
		Singleton<DataController>.Instance.CurrentGameState.IncrementPlayerStat(PLAYER_STAT_TYPE.HAMMER_HITS, 1);
	}
	
	private void SpawnHammer (double damageDone)
	{
		HammerHitController hController = HammerHitControllerPrefab.GetPooledInstance<HammerHitController>(BackgroundSprite.transform);
		// The position from SBUtils.ScreenToParentPixels is offset by the background's own local
		// position, because the hammer is parented to the background and needs coordinates
		// relative to it.
		hController.transform.localPosition = SBUtils.ScreenToParentPixels(BackgroundSprite.transform);
		hController.transform.localPosition -= BackgroundSprite.transform.localPosition;
		Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("-" + NumberFormatting.MegaFormat(damageDone, true), "heart", Constants.RED_TINT, hController.transform);
	}

	/// <summary>
	/// Moves unassigned creatures into the soldier role; a creature that becomes a soldier while
	/// the battle runs is added by RoleChanged.
	/// </summary>
	public void DraftUnassigned ()
	{
		PopulationController.Instance.MoveToRoleFromRole(CREATURE_ROLE.SOLDIER, CREATURE_ROLE.UNASSIGNED, DRAFT_OPTION.PREFER_REAPERS);
	}
	
	/// <summary>
	/// Here g is the grid parameter and hides the GameState field of the same name. Smooth
	/// animation is off while soldiers are added so they snap into place, and it is turned back on
	/// at the end.
	/// </summary>
	private void AddArmy (List<Creature> army, UIGrid g, List<SoldierController> controllers)
	{
		g.animateSmoothly = false;
		for (var i = 0; i < army.Count; i++) {
			Creature c = army[i];
			AddCreatureToArmy(c, g, controllers, averageAgility);
						
			// Totals are split by each creature's isEnemy flag, while the labels to update are
			// chosen by which controller list was passed in.
			if (c.isEnemy) {
				enemyArmyHP += c.MaxHP;
				enemyArmyPower += c.AttackPower;
			} else {
				playerArmyHP += c.MaxHP;
				PlayerArmyPower += c.AttackPower;
			}
		}
		
		if (panelShownOnScreen) {
			if (controllers == PlayerArmyControllers) {
				FriendlyArmyHPLabel.text = NumberFormatting.MegaFormat(playerArmyHP, true);
				FriendlyArmyPowerLabel.text = NumberFormatting.MegaFormat(PlayerArmyPower, true);
			} else {
				EnemyArmyHPLabel.text = NumberFormatting.MegaFormat(enemyArmyHP, true);
				EnemyArmyPowerLabel.text = NumberFormatting.MegaFormat(enemyArmyPower, true);
			}
				
			ResizeGridForArmy(g, controllers);
		}
		g.animateSmoothly = true;
	}
	
	/// <summary>
	/// Player agility is scaled by the research multiplier and enemy agility is not. Example: two
	/// friendlies of agility 10 with multiplier 1.2 give 24, one enemy of 12 gives 36, and 36 / 3 =
	/// 12.
	/// </summary>
	private double AverageAgilityAcrossSoldiers (List<Creature> friendlySoldiers, List<Creature> enemySoldiers)
	{
		double agility = 0;
		foreach (var f in friendlySoldiers) {
			agility += f.Agility * g.ResearchAttackSpeedMultiplier;
		}
		foreach (var e in enemySoldiers) {
			agility += e.Agility;
		}
		return agility / (friendlySoldiers.Count() + enemySoldiers.Count());
	}
	
	private void AddCreatureToArmy (Creature c, UIGrid grid, List<SoldierController> army, double averageAgility)
	{
		// A creature already in this list is skipped, so a repeated role-change event cannot add a
		// second controller.
		if (army.Find(i => i.Creature == c) != null) { return; }
		c.isFighting = true;
		
		SoldierController newSoldier = SoldierPrefab.GetPooledInstance<SoldierController>(grid.transform);
		
		// Average agility over the creature's own, times 2, clamped to 1.5 to 2.5. Example:
		// average 12, agility 8 gives 12 / 8 × 2 = 3.0, clamped to 2.5; agility 24 gives 1.0,
		// clamped to 1.5.
		float attackSpeedRelativeToAverage = Mathf.Clamp((float)(averageAgility / (c.isEnemy ? c.Agility : c.Agility * g.ResearchAttackSpeedMultiplier)) * averageAttackSpeed, fastestPossibleAttackSpeed, slowestPossibleAttackSpeed);
		
		if (!c.isEnemy) {
			// This division comes after the clamp, so a player soldier's value can end up below
			// fastestPossibleAttackSpeed.
			attackSpeedRelativeToAverage /= bloodThirstyBenefit;
		}
		
		if (double.IsNaN(attackSpeedRelativeToAverage)) { attackSpeedRelativeToAverage = fastestPossibleAttackSpeed; }
		
		// The enemy flag passed to the soldier comes from which list it joins, not from the
		// creature.
		newSoldier.InitWithDetails(c, attackSpeedRelativeToAverage, army == EnemyArmyControllers, panelShownOnScreen, this);
		
		army.Add(newSoldier);
		CombinedArmyControllers.Add(newSoldier);
	}
	
	/// <summary>
	/// Shrinks the soldier cells by 5% per pass until all rows fit the grid widget's height. A row
	/// break happens once the running width reaches the widget width. Example: width 1000 with
	/// 340-pixel cells fits two per row, so five soldiers make three rows, 810 pixels tall; against
	/// a height of 600 the scale keeps shrinking.
	/// </summary>
	private void ResizeGridForArmy (UIGrid g, List<SoldierController> army)
	{
		var preferredCellWidth = 340f;
		var preferredCellHeight = 270f;
		
		var localSize = g.GetComponent<UIWidget>().localSize;
		var foundRightSize = false;
		var scale = 1f;
		var linesCount = 1;
		while (!foundRightSize) {
			float currentWidth = 0f;
			var height = preferredCellHeight * scale;
			linesCount = 1;
			for (var totalSoldiers = army.Count(); totalSoldiers > 0; totalSoldiers--) {
				currentWidth += preferredCellWidth * scale;
				if (currentWidth >= localSize.x) {
					height += preferredCellHeight * scale;
					currentWidth = preferredCellWidth * scale;
					linesCount++;
				}
			}
			if (height <= localSize.y) {
				foundRightSize = true;
			} else {
				scale *= 0.95f;
			}
		}
		
		g.cellWidth = (int) (preferredCellWidth * scale);
		g.cellHeight = (int) (preferredCellHeight * scale);
		// The number of rows found is stored as the grid's maxPerLine, and each soldier is scaled
		// by the same factor as the cells.
		g.maxPerLine = linesCount;
		for (var i = 0; i < army.Count(); i++) {
			var soldierController = army[i];
			soldierController.transform.localScale = new Vector3(scale, scale, 1);
		}

		g.Reposition();
	}
	
	public void ProcessTime (float deltaTime, bool screenUIUpdates, bool globalUIUpdates)
	{
		// On the tick that leaves INITIALIZED the code falls through to the soldier loop below, so
		// soldiers already act on that first tick.
		if (battleState == BATTLE_STATE.INITIALIZED) {
			if (panelShownOnScreen) {
				EnemyArmyPowerLabel.color = EnemyPowerSprite.color = SBUtils.ColorForRelativeArmyStats(PlayerArmyPower, enemyArmyPower);
				EnemyArmyHPLabel.color = EnemyHPSprite.color = SBUtils.ColorForRelativeArmyStats(playerArmyHP, enemyArmyHP);
			}
			// Rolling here, before any outcome is known, means the reward values exist when
			// EndBattle grants loot.
			CalculateRewards();
			
			battleState = BATTLE_STATE.FIGHTING;
		} else if (battleState == BATTLE_STATE.FIGHTING) {
			// The loss check runs first, so if both sides are wiped out on the same tick the
			// battle counts as lost.
			if (PlayerArmyControllers.Where(s => s.State != SOLDIER_STATE.DEAD).Count() == 0) {
				if (panelShownOnScreen) {
					BattleResultLabel.text = "Battle Lost!";
				}
				WarfareScreenController.Instance.SwitchArmyState(ARMY_STATE.LOST_BATTLE);
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.BATTLE_LOST);
				EndBattle (WARFARE_CELL_STATE.REVEALED);
				return;
			} else if (EnemyArmyControllers.Where(s => s.State != SOLDIER_STATE.DEAD).Count() == 0) {
				if (panelShownOnScreen) {
					BattleResultLabel.text = "Battle Won!";
				}
				Singleton<PowersController>.Instance.WarSongTriggered();
				for (var i = 0; i < PlayerArmyControllers.Count; i++) {
					Creature c = PlayerArmyControllers[i].Creature;
					if (c != null && c.CurrentHP > 0) {
						// Each survivor gets 1% of the XP it needs to level, at least 1. Example:
						// 250 required gives 2.5; 50 required gives 0.5, raised to 1.
						var toGrantXP = c.XPRequiredToLevelUp / 100.0;
						toGrantXP = System.Math.Max(1, toGrantXP);
						c.GrantXP(toGrantXP);
						if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN && panelShownOnScreen) {
							Singleton<GlobalUIController>.Instance.SpawnFloatingLabel("+" + NumberFormatting.MegaFormat(toGrantXP, true), "Shield Icon", Constants.PURPLE_TINT, PlayerArmyControllers[i].transform, 2);
						}
					}
				}
				WarfareScreenController.Instance.SwitchArmyState(ARMY_STATE.WON_BATTLE);
				EndBattle (WARFARE_CELL_STATE.CONQUERED);
				return;
			}
		}
		
		// The order is shuffled each tick so no soldier always strikes first. Once the state is
		// ENDING or FINISHED, the loop below does nothing.
		CombinedArmyControllers.Shuffle();
		for (var i = 0; i < CombinedArmyControllers.Count; i++) {
			var sc = CombinedArmyControllers[i];
			var enemyArmy = sc.Creature.isEnemy ? PlayerArmyControllers : EnemyArmyControllers;
			
			if (battleState == BATTLE_STATE.FIGHTING) {
				TriggerAttackIfReady (sc, enemyArmy);
				sc.ProcessTime(deltaTime, screenUIUpdates, globalUIUpdates);
			}
		}
	}
	
	private void CalculateRewards()
	{
		var lootPercentage = WarfareScreenController.Instance.LootPercentage(0);
		// Example: enemy power 50, a roll of 1.0 and a loot percentage of 1.0 give 500 cookies; an
		// enemy base multiplies that by 10, giving 5000.
		cookieReward = System.Math.Ceiling(enemyArmyPower * 10.0 * UnityEngine.Random.Range(0.8f, 1.2f) * lootPercentage);
		var potionReward = false;
		
		buildingMaterialsReward = 0;
		if (warfareCellType == WARFARE_CELL_TYPE.WRECKAGE) {
			// The integer Range excludes its upper bound, so the roll is 1 to 3 before scaling,
			// and the result is at least 1.
			buildingMaterialsReward = Mathf.Max(1, Mathf.RoundToInt(UnityEngine.Random.Range(1, 4) * lootPercentage));
		}
		
		if (warfareCellType == WARFARE_CELL_TYPE.ENEMY_BASE) {
			cookieReward *= 10;
			slurpyReward = UnityEngine.Random.value < 0.015f * lootPercentage;
			potionReward = UnityEngine.Random.value < 0.05f * lootPercentage;
			chronoCandyReward = UnityEngine.Random.value < 0.02f * lootPercentage;
			
			if (UnityEngine.Random.value < 0.18f && g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.MAP_BUILDING_TILE_REVEALED)) {
				buildingMaterialsReward = 1;
			}
		} else {
			slurpyReward = UnityEngine.Random.value < 0.0007f * lootPercentage;
			chronoCandyReward = UnityEngine.Random.value < 0.001f * lootPercentage;
			potionReward = UnityEngine.Random.value < 0.001f * lootPercentage;
			if (UnityEngine.Random.value < 0.015f * lootPercentage && g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.MAP_BUILDING_TILE_REVEALED)) {
				buildingMaterialsReward = 1;
			}
		}
		
		// Rarity bands: energy 25%, breeding 20%, hot minute 20%, farsight 25%, timewarp 10%.
		if (potionReward) {
			float rarity = UnityEngine.Random.value;
			
			if (rarity < 0.25f) {
				potionRewardSpriteName = "potion energy";
			} else if (rarity < 0.45f) {
				potionRewardSpriteName = "potion breeding";
			} else if (rarity < 0.65f) {
				potionRewardSpriteName = "potion hot minute";
			} else if (rarity < 0.9f) {
				potionRewardSpriteName = "potion farsight";
			} else {
				potionRewardSpriteName = "potion timewarp";
			}
		} else {
			potionRewardSpriteName = null;
		}
		
		artifactLoot = ARTIFACT_TYPE.NONE;
		// Only above map level 1, with a 0.2% chance, and only among artifacts still in the
		// UNKNOWN state; if none are left, no artifact is given.
		if ((int)g.WarfareMapLevel > 1 && UnityEngine.Random.value < (0.002f)) {
			var possibleArtifacts = DataController.Instance.GameData.Artifacts.FindAll(i => i.ArtifactItem.ArtifactState == ARTIFACT_STATE.UNKNOWN);
			if (possibleArtifacts.Count > 0) {
				artifactLoot = possibleArtifacts.Random().ArtifactType;
			}
		}
	}
	
	private void TriggerAttackIfReady (SoldierController sc, List<SoldierController> enemyArmy)
	{
		if (sc.State == SOLDIER_STATE.READY_TO_ATTACK) {
			// Only living soldiers that are READY or READY_TO_ATTACK can be targeted. If no target
			// comes back, the attacker stays ready and tries again next tick.
			SoldierController target = enemyArmy.Where(c => c.State == SOLDIER_STATE.READY || c.State == SOLDIER_STATE.READY_TO_ATTACK).Random();
			if (target != null) {
				sc.Attack(target);
				StartCoroutine(target._ProcessHit());
			}
		}
	}
	
	/// <summary>
	/// Once the battle is ending, tapping the background acts like the close button.
	/// </summary>
	public void BackgroundButtonPressed ()
	{
		if (battleState == BATTLE_STATE.ENDING) {
			RetreatButtonPressed();
		}
	}
	
	/// <summary>
	/// Before the end this retreats. During ENDING it closes the result display early. After
	/// FINISHED it only plays the error sound.
	/// </summary>
	public void RetreatButtonPressed ()
	{
		if (battleState != BATTLE_STATE.ENDING && battleState != BATTLE_STATE.FINISHED) {
			if (panelShownOnScreen) {
				BattleResultLabel.text = "Retreat!";
			}
			WarfareScreenController.Instance.SwitchArmyState(ARMY_STATE.RETREATING);
			EndBattle (WARFARE_CELL_STATE.REVEALED);
			AudioController.PlaySelectSFX();
		} else if (battleState == BATTLE_STATE.ENDING) {
			AudioController.PlaySelectSFX();
			battleState = BATTLE_STATE.FINISHED;
			TweenPanelAlpha.PlayReverse();
		} else {
			AudioController.PlayErrorSFX();
		}
	}
	
	private void EndBattle (WARFARE_CELL_STATE newState)
	{
		// ENDING is set first so RoleChanged stops adding soldiers and a retreat press now closes
		// the panel instead of retreating again.
		battleState = BATTLE_STATE.ENDING;
		Singleton<AchievementsController>.Instance.CheckSecretAchievement(ACHIEVEMENT_TYPE.FOLLIES_OF_WAR, PlayerArmyControllers.FindAll(s => s.State == SOLDIER_STATE.DEAD).Count);
		WarfareScreenController.Instance.CurrentWarfareCellController.SetState(newState);
		if (newState == WARFARE_CELL_STATE.CONQUERED) {
			// Conquering the enemy base clears the map: map stats, analytics, the cleared dialog,
			// revealing tiles and the leaderboard score.
			if (WarfareScreenController.Instance.CurrentWarfareCellController.CellType == WARFARE_CELL_TYPE.ENEMY_BASE) {
				if (PlayerArmyControllers.Count == 1) {
					Singleton<AchievementsController>.Instance.CheckSecretAchievement(ACHIEVEMENT_TYPE.ONE_DERP_ARMY, 1);
				}
				// This is the final conquest on the level, update map appropriately
				g.IncrementPlayerStat (PLAYER_STAT_TYPE.MAPS_CONQUERED, 1);
				g.IncrementPlayerStat (PLAYER_STAT_TYPE.TOTAL_MAPS_CONQUERED, 1);
				
				string nameOfEvent = "MAP_CLEARED";
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters.Add("mapLevel", "level " + g.WarfareMapLevel);
				AnalyticsHelper.LogEvent(nameOfEvent, parameters);
				
				Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.WARFARE_MAP_CLEARED);
				WarfareScreenController.Instance.WarfareHexGridController.RevealUnscoutedTiles();
				WarfareScreenController.Instance.UpdateScreenRewardProgress();
				Singleton<AchievementsController>.Instance.SubmitMapsConqueredLeaderboardScore();
			}
			WarfareScreenController.Instance.WarfareHexGridController.CellConquered(WarfareScreenController.Instance.CurrentWarfareCellController);
			WarfareScreenController.Instance.UpdateMapButtonState();
			g.IncrementPlayerStat (PLAYER_STAT_TYPE.TILES_CONQUERED, 1);
			g.IncrementPlayerStat (PLAYER_STAT_TYPE.TOTAL_TILES_CONQUERED, 1);

		} else {
	        // When the cell is not conquered, the enemies are healed to full, so a later attack on
	        // this cell faces a full-strength army.
	        for (var i = 0; i < EnemyArmyControllers.Count ; i++) {
				SoldierController soldierController = EnemyArmyControllers[i];
				soldierController.Creature.CurrentHP = soldierController.Creature.MaxHP;
			}
		}
		PopulationController.Instance.OnCreatureRoleChanged.Remove(RoleChanged);
		PopulationController.Instance.OnCreatureDied.Remove(CreatureDied);
		
		if (panelShownOnScreen) {
			CloseButtonSprite.spriteName = "cross";
			CloseButtonSprite.height = CloseButtonSprite.width = 84;
		}
		
		// Reads the cell's state after SetState above, so loot is granted only on a conquest,
		// never on a loss or retreat.
		if (WarfareScreenController.Instance.CurrentWarfareCellController.CellState == WARFARE_CELL_STATE.CONQUERED) {
			GrantLoot();
		}
		
		StartCoroutine(_ProcessBattleEnd());
	}
	
	/// <summary>
	/// Applies the rewards rolled by CalculateRewards to the game state; the potion sprite name
	/// picks which potion count goes up.
	/// </summary>
	private void GrantLoot ()
	{
		g.UpdateCookies(cookieReward, true, false);
		
		if (slurpyReward) {
			g.UpdateSlurpies(1, true, true);
		}
		
		if (chronoCandyReward) {
			g.UpdateChronoCandy(1, true, true);
		}
		
		if (!string.IsNullOrEmpty(potionRewardSpriteName)) {
			switch(potionRewardSpriteName) {
			case "potion energy":
				g.UpdatePotionCount(1, "com.norlafen.slurpyderpy.energypotions", true);
				break;
			
			case "potion breeding":
				g.UpdatePotionCount(1, "com.norlafen.slurpyderpy.breedingpotions", true);
				break;
			
			case "potion hot minute":
				g.UpdatePotionCount(1, "com.norlafen.slurpyderpy.hotminutepotions", true);
				break;
			
			case "potion farsight":
				g.UpdatePotionCount(1, "com.norlafen.slurpyderpy.farsightpotions", true);
				break;
			
			case "potion timewarp":
				g.UpdatePotionCount(1, "com.norlafen.slurpyderpy.timewarppotions", true);
				break;
			
			default:
				break;			
			}
		}
		
		if (buildingMaterialsReward > 0) {
			g.UpdateBuildingMaterials(buildingMaterialsReward, true, true);
		}
		
		if (artifactLoot != ARTIFACT_TYPE.NONE) {
			// The artifact is marked UNLOCKED in the game state and shown through a spawn overlay.
			g.ArtifactItems.Find(i => i.ArtifactType == artifactLoot).ArtifactState = ARTIFACT_STATE.UNLOCKED;
			ArtifactSpawnController artifactController = Singleton<GlobalUIController>.Instance.ArtifactSpawnControllerPrefab.GetPooledInstance<ArtifactSpawnController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
			artifactController.InitWithArtifact(artifactLoot);
		}
	}
	
	public IEnumerator _ProcessBattleEnd()
	{
		// With no panel on screen there is no fade to wait for, so the battle finishes at once and
		// PanelTweenCompleted is called directly.
		if (!panelShownOnScreen) {
			battleState = BATTLE_STATE.FINISHED;
			PanelTweenCompleted();
			yield break;
		}
		
		yield return Yielders.WaitFor(0.5f);
		
		ResultLabelGlow.color = BackgroundSprite.color.LightenColor(0.2f);
		
		BattleResultLabel.GetComponent<TweenScale>().PlayForward();
		ResultUI.GetComponent<TweenAlpha>().PlayForward();
		BattleUI.GetComponent<TweenAlpha>().PlayForward();
		
		// Loot is revealed one item at a time: a 0.2 second pause first, then 0.1 seconds after
		// each item, in the same order of checks as GrantLoot's rewards.
		if (WarfareScreenController.Instance.CurrentWarfareCellController.CellState == WARFARE_CELL_STATE.CONQUERED) {
			var pauseTime = 0.1f;
			yield return Yielders.WaitFor(pauseTime * 2);
			if (warfareCellType == WARFARE_CELL_TYPE.ARMORY 
				|| warfareCellType == WARFARE_CELL_TYPE.COOKIE_FACTORY 
				|| warfareCellType == WARFARE_CELL_TYPE.UNIVERSITY
				|| warfareCellType == WARFARE_CELL_TYPE.CANDY_MILL) {
				AddBattleLootItem(SBUtils.SpriteNameForWarfareCellType(warfareCellType), 1);
				yield return Yielders.WaitFor(pauseTime);
			}
			
			AddBattleLootItem("Awesome Biscuit", cookieReward);
			yield return Yielders.WaitFor(pauseTime);
			
			if (!string.IsNullOrEmpty(potionRewardSpriteName)) {
				AddBattleLootItem(potionRewardSpriteName, 1);
				yield return Yielders.WaitFor(pauseTime);
			}
			
			if (buildingMaterialsReward > 0) {
				AddBattleLootItem("wood boards", buildingMaterialsReward);
				yield return Yielders.WaitFor(pauseTime);
			}

			if (chronoCandyReward) {
				AddBattleLootItem("candy", 1);
				yield return Yielders.WaitFor(pauseTime);
			}
			
			if (slurpyReward) {
				AddBattleLootItem("slurpy", 1);
			}
		}

		yield return Yielders.WaitFor(0.75f);
		// The player may already have closed the panel with RetreatButtonPressed; this check keeps
		// the fade-out from being started a second time.
		if (battleState != BATTLE_STATE.FINISHED) {
			battleState = BATTLE_STATE.FINISHED;
			TweenPanelAlpha.PlayReverse();
		}
	}
	
	private void AddBattleLootItem (string lootSpriteName, double lootAmount)
	{
		LootItemController lic = LootItemPrefab.GetPooledInstance<LootItemController>(LootGrid.transform);
		lic.InitWithLootDetails(lootSpriteName, lootAmount);
		LootGrid.Reposition();
	}
	
	/// <summary>
	/// Completions that happen before FINISHED, such as the end of the fade-in, are ignored; only
	/// the closing fade reports back and recycles the panel.
	/// </summary>
	public void PanelTweenCompleted ()
	{
		if (battleState == BATTLE_STATE.FINISHED) {
			WarfareScreenController.Instance.BattleCompleted(true);
			ReturnObjectsToPool();
		}
	}
	
	private void ReturnObjectsToPool ()
	{
		// Coroutines are stopped first so _ProcessBattleEnd cannot touch soldiers or loot items
		// after they go back to the pool.
		StopAllCoroutines();
		for(var i = 0; i < PlayerArmyControllers.Count; i++) {
			var soldierController = PlayerArmyControllers[i];
			soldierController.ReturnToPool();
		}
		for(var i = 0; i < EnemyArmyControllers.Count; i++) {
			var soldierController = EnemyArmyControllers[i];
			soldierController.ReturnToPool();
		}
		
		if (panelShownOnScreen) {
			var powerPAControllers = BattlePowersGrid.GetComponentsInChildren<PowerActionButtonController>();
			for (var i = 0; i < powerPAControllers.Count(); i++) {
				var paController = powerPAControllers[i];
				paController.ReturnToPool();
			}
			var lootItems = LootGrid.GetComponentsInChildren<LootItemController>();
			for (var i = 0; i < lootItems.Count(); i++) {
				var lic = lootItems[i];
				lic.ReturnToPool();
			}
		}
		
		ReturnToPool();
	}
	
	/// <summary>
	/// Skips the result display entirely and reports the battle with false instead of true.
	/// </summary>
	public void InstantExit ()
	{
		battleState = BATTLE_STATE.FINISHED;
		WarfareScreenController.Instance.BattleCompleted(false);
		ReturnObjectsToPool();
	}
	
	/// <summary>
	/// Only friendly creatures that become soldiers before the battle ends join mid-fight. They use
	/// the stored average agility, and they are not added to the HP and power totals or labels.
	/// </summary>
	private void RoleChanged (Creature c)
	{
		if (c.Role == CREATURE_ROLE.SOLDIER && battleState != BATTLE_STATE.ENDING && battleState != BATTLE_STATE.FINISHED) {
			if (!c.isEnemy) {
				AddCreatureToArmy(c, FriendlyArmyGrid, PlayerArmyControllers, averageAgility);
				if (panelShownOnScreen) {
					ResizeGridForArmy(FriendlyArmyGrid, PlayerArmyControllers);
				}
			}
		}
	}
	
	private void CreatureDied (Creature c)
	{
	}
	
	/// <summary>
	/// While the pointer or a drag is over the panel, the global hovered role is SOLDIER; leaving
	/// sets it back to UNKNOWN.
	/// </summary>
	public void HoveredOver ()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.SOLDIER;
	}
	
	public void HoveredOut ()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
	}
	
	public void DraggedOver ()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.SOLDIER;
	}
	
	public void DraggedOut ()
	{
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
	}
}
