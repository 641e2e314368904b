/*
 * Runs the tutorial and quest dialogs. It queues dialog sequences and shows them one at a time
 * through a pooled DialogController. It records each started and finished sequence in the
 * DialogsStarted and DialogsFinished lists on g, and turns each finished sequence into follow-up
 * dialogs, quests and UI unlocks. Two polling loops set up in Start drive progress:
 * CheckAdvanceConditions moves the shown dialog past a line once the required player action is
 * seen, and CheckTriggerConditions fires pending trigger conditions that spawn dialogs and
 * complete quests. Triggers and quests are kept only in memory, so SanityCheck rebuilds them from
 * the finished list after a load, and a game state change clears them. While a line is on screen,
 * the UI objects it points at are moved under the dialog's highlight panel and moved back when the
 * target changes or the dialog ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Overrides the Awake and GameStateChanged hooks of the Singleton base, and is reached elsewhere
/// the same way this class reaches DataController, through Singleton&lt;T&gt;.Instance.
/// </summary>
public class TutorialController : Singleton<TutorialController> {
	/// <summary>
	/// Pooled source for the dialog shown by ShowDialog; each show takes an instance from the pool
	/// instead of reusing the last one.
	/// </summary>
	public DialogController DialogPrefab;
	public PastDialogPanelController PastDialogPanelPrefab;
	
	/// <summary>
	/// NONE means no dialog is on screen. SpawnDialog shows a dialog at once only in that state and
	/// queues it otherwise, so this value also acts as the "busy" flag for the queue.
	/// </summary>
	public DIALOG_SEQUENCE CurrentDialogSequence;
	public DIALOG_ADVANCE_CONDITION DialogAdvanceCondition;
	
	public UIButton GodsDialogButton;
	public UISprite GodsDialogActionSprite;
	public UISprite GodsDialogGodSprite;
	
	/// <summary>
	/// Waiting dialogs, shown first-in first-out through Dialogs[0]. ShowDialog removes an entry
	/// when it goes on screen, so the dialog currently shown is never in this list.
	/// </summary>
	public List<Dialog> Dialogs = new List<Dialog>();
	/// <summary>
	/// Quest dialogs registered by SpawnDialog, at most one per sequence. An entry leaves the list
	/// only when CheckTriggerConditions completes its quest. It survives DialogCompleted, so the
	/// gods button can reopen it later.
	/// </summary>
	public List<Dialog> ActiveQuests = new List<Dialog>();
	/// <summary>
	/// The on-screen dialog's controller, or null. CheckAdvanceConditions polls only while this is
	/// set, and ReparentTutorialGameObjectsToDialog needs it for the highlight panel.
	/// </summary>
	public DialogController DialogController;
	
	/// <summary>
	/// Conditions polled once a second by CheckTriggerConditions. Each condition stays until its
	/// check succeeds. Nothing here saves the list, which is why SanityCheck has to rebuild it
	/// after a load.
	/// </summary>
	List<DIALOG_TRIGGER_CONDITION> DialogTriggers = new List<DIALOG_TRIGGER_CONDITION>();
	
	// temp vars
	Transform originalDialogItemParent;
	Vector3 originalDialogItemPosition;
	/// <summary>
	/// UI objects currently lifted out of their normal parents to sit above the dialog. Each
	/// wrapper remembers where its object must go back.
	/// </summary>
	List<TutorialGameObject> tutorialGameObjects = new List<TutorialGameObject>();
	/// <summary>
	/// Target of the last line handled by ResetTutorialGameObjects. Comparing against it lets
	/// consecutive lines that point at the same object keep it highlighted without moving it back
	/// and forth.
	/// </summary>
	DIALOG_GAME_OBJECT previousLineDialogGameObject;
	
	protected override void Awake () {
		base.Awake ();
		
		// Registers for the post-load callback, so SanityCheck and the UI refresh run only once
		// saved progress is available.
		Singleton<DataController>.Instance.OnPostGameLoaded.Add(PostGameLoaded);
		
		GodsDialogButton.GetComponent<TooltipTool>().TooltipText = "Messages from the Gods!";
	}
	
	void Start () {
		// Both loops are started by method name. Advance conditions are polled four times a second
		// so the dialog reacts quickly to player actions; trigger conditions are polled once a
		// second after a one second delay.
		InvokeRepeating("CheckAdvanceConditions", 0.25f, 0.25f);
		InvokeRepeating("CheckTriggerConditions", 1f, 1f);
	}
	
	protected override void GameStateChanged (GameState gs) {
		base.GameStateChanged (gs);
		
		// Order matters here: the highlighted objects go back to their original parents before
		// ResetTutorialState hands the dialog controller back to the pool, because they would
		// still be children of its highlight panel at that point.
		previousLineDialogGameObject = DIALOG_GAME_OBJECT.NONE;
		ReparentTutorialGameObjectsToOriginal();
		ResetTutorialState();
		
		// Applied after the reset so the debug skip marks sequences on top of the fresh state
		// rather than being wiped by it.
		UpdateForSkipLevel();
	}
	
	/// <summary>
	/// The levels are cumulative. Each block adds its sequences to both the started and finished
	/// lists when the skip level is above its threshold. For example, a skip level of 3 passes the
	/// first three checks and marks the breeding, production and warfare sequences, but not
	/// research or anything later.
	/// </summary>
	void UpdateForSkipLevel () {
		// If this is a debug build, and the skip tutorial level has been set to a valid value, apply it to the state
		// NOTE that right now we can never come up with a valid state for anything past the production screen, spooks me out kinda
		if (Singleton<DataController>.Instance.debugMode && Singleton<DataController>.Instance.debugSkipTutorialLevel != TUTORIAL_SKIP_LEVEL.NO_SKIP) {
			// The enum is compared as an integer, so the order of TUTORIAL_SKIP_LEVEL values
			// decides which blocks apply.
			int skipLevel = (int)Singleton<DataController>.Instance.debugSkipTutorialLevel;
			
			// level 1 breeding
			if (skipLevel > 0) {
				AddDialogSequencesAsComplete(new DIALOG_SEQUENCE[] {
					DIALOG_SEQUENCE.WELCOME, 
					DIALOG_SEQUENCE.BREEDING_INTRO, 
					DIALOG_SEQUENCE.LEADERING_INTRO,
					DIALOG_SEQUENCE.SACRIFICE_INTRO,
					DIALOG_SEQUENCE.POWERS_INTRO,
					DIALOG_SEQUENCE.DIALOG_SKIPPED
				});
			}
			
			// level 2 production
			if (skipLevel > 1) {
				AddDialogSequencesAsComplete(new DIALOG_SEQUENCE[] {
					DIALOG_SEQUENCE.PRODUCTION_INTRO,
					DIALOG_SEQUENCE.NODE_POPULATION_UPGRADE,
					DIALOG_SEQUENCE.BACKSTOP_FAILED_TO_UNDERSTAND_STATS
				});
			}
			
			// level 3 warfare
			if (skipLevel > 2) {
				AddDialogSequencesAsComplete(new DIALOG_SEQUENCE[] {
					DIALOG_SEQUENCE.WARFARE_INTRO,
					DIALOG_SEQUENCE.TILE_SCOUTED,
					DIALOG_SEQUENCE.TILE_CONQUERED,
					DIALOG_SEQUENCE.ACHIEVEMENT_EARNED
				});
			}
			
			// level 4 research
			if (skipLevel > 3) {
				AddDialogSequencesAsComplete(new DIALOG_SEQUENCE[] {
					DIALOG_SEQUENCE.RESEARCH_INTRO,
					DIALOG_SEQUENCE.RESEARCH_COMPLETED
				});
			}
			
			// level 5 upgrades and time warp - this should pop some quests to unlock sugar rush etc
			if (skipLevel > 4) {
				AddDialogSequencesAsComplete(new DIALOG_SEQUENCE[] {
					DIALOG_SEQUENCE.QUEST_UNLOCK_PRODUCTION_UPGRADES,
					DIALOG_SEQUENCE.PRODUCTION_UPGRADE_PRESTIGE_AVAILABLE,
					DIALOG_SEQUENCE.PRODUCTION_UPGRADES_UNLOCKED,
					DIALOG_SEQUENCE.TIME_WARP,
					DIALOG_SEQUENCE.EXPLAIN_OFFLINE,
					DIALOG_SEQUENCE.ERROR_NO_UNASSIGNED_SLOTS
				});
			}
			
			// level 6 evolution
			if (skipLevel > 5) {
				AddDialogSequencesAsComplete(new DIALOG_SEQUENCE[] {
					DIALOG_SEQUENCE.SPECIES_UNLOCKED,
					DIALOG_SEQUENCE.EVOLUTION_TRIGGERED,
					DIALOG_SEQUENCE.FIRST_MUTATION_POINT_EARNED,
					DIALOG_SEQUENCE.MAP_BUILDING_TILE_REVEALED
				});
			}
			
			// level 7: additional info about components
			if (skipLevel > 6) {
				AddDialogSequencesAsComplete(new DIALOG_SEQUENCE[] {
					DIALOG_SEQUENCE.FIRST_SLURPY_EARNED,
					DIALOG_SEQUENCE.FREE_SPINS_INTRO,
					DIALOG_SEQUENCE.ARTIFACT_ACTIVATED,
					DIALOG_SEQUENCE.FIRST_ARTIFACT_FOUND
				});
			}
			
			// level 8 all rest?
			if (skipLevel > 7) {
				// Repeated entries in this list are harmless because AddDialogSequencesAsComplete
				// checks Contains before adding.
				AddDialogSequencesAsComplete(new DIALOG_SEQUENCE[] {
					DIALOG_SEQUENCE.DESERT_EVOLUTIONS_COMPLETE,
					DIALOG_SEQUENCE.WARFARE_MAP_CLEARED,
					DIALOG_SEQUENCE.FIRST_CANDY_EARNED,
					DIALOG_SEQUENCE.LOKO_UNLOCKED,
					DIALOG_SEQUENCE.ANGEL_UNLOCKED,
					DIALOG_SEQUENCE.VITA_UNLOCKED,
					DIALOG_SEQUENCE.REAPER_UNLOCKED,
					DIALOG_SEQUENCE.GENERAL_UNLOCKED,
					DIALOG_SEQUENCE.TUNDA_UNLOCKED,
					DIALOG_SEQUENCE.ENEMY_BASE_REVEALED,	
					DIALOG_SEQUENCE.CREATURE_REPLACED,
					DIALOG_SEQUENCE.BATTLE_LOST,
					DIALOG_SEQUENCE.NON_ENERGY_POTIONS_UNLOCKED,
					DIALOG_SEQUENCE.BUILDING_MATERIALS_INTRO,
					DIALOG_SEQUENCE.CANDY_MILL_CONQUERED,
					DIALOG_SEQUENCE.FIRST_CANDY_EARNED,
					DIALOG_SEQUENCE.POWER_UNLOCKED,
					DIALOG_SEQUENCE.ERROR_OUT_OF_ENERGY,
					DIALOG_SEQUENCE.SECOND_ARTIFACT_ACTIVATED
				});
			}
		}
	}
	
	/// <summary>
	/// Runs through the OnPostGameLoaded callback. Rebuilding triggers and quests comes before the
	/// UI refresh, and the gods button is updated last so it reflects anything SanityCheck queued.
	/// </summary>
	void PostGameLoaded () {
		SanityCheck();
		UpdateUIForTutorialsSeen();
		UpdateGodsDialogButtonState();
	}
	
	/// <summary>
	/// Clears every in-memory tutorial list and hands back any shown dialog. It leaves the started
	/// and finished lists on g alone, so recorded progress survives.
	/// </summary>
	void ResetTutorialState () {
		CurrentDialogSequence = DIALOG_SEQUENCE.NONE;
		DialogTriggers.Clear();
		DialogAdvanceCondition = DIALOG_ADVANCE_CONDITION.NONE;
		Dialogs.Clear();
		ActiveQuests.Clear();
		
		if (DialogController != null) {
			DialogController.ReturnToPool();
			DialogController = null;
		}
	}
	
	/// <summary>
	/// Marks a sequence as both started and finished without showing it. DialogCompleted uses this,
	/// and so does the node upgrade trigger when a player has already done what that dialog would
	/// teach.
	/// </summary>
	public void AddDialogSequenceAsComplete (DIALOG_SEQUENCE s) {
		AddDialogSequencesAsComplete(new DIALOG_SEQUENCE[] { s });
	}

	/// <summary>
	/// Each sequence is added to each list only if missing, so calling this twice with the same
	/// sequence leaves one entry per list.
	/// </summary>
	public void AddDialogSequencesAsComplete (params DIALOG_SEQUENCE[] s) {
		foreach (DIALOG_SEQUENCE seq in s) {
			if (!g.DialogsStarted.Contains((int)seq)) {
				g.DialogsStarted.Add((int)seq);
			}
			if (!g.DialogsFinished.Contains((int)seq)) {
				g.DialogsFinished.Add((int)seq);
			}
		}
	}
	
	/// <summary>
	/// Works out where the player is in the tutorial from the finished list on g, then re-adds the
	/// triggers and quests that DialogCompleted would have created at that point. For example, a
	/// finished BREEDING_INTRO with no LEADERING_INTRO re-adds THIRD_DERP_ALIVE, so the leadering
	/// dialog still appears once three creatures exist. SpawnDialog drops any sequence that is
	/// already finished and only re-registers quests, so calling it here for sequences the player
	/// may have seen is harmless.
	/// </summary>
	void SanityCheck () {
		// CHECK INTRO DIALOGS BEING SERVICED
		
		// workin theory: if we are missing a dialog that represents logged in observed gameplay, we can surmise that it was skipped due to network errors in purchasing iAP on device.
		// also its possible that you see tutorial after x but not y due to stupid reasons
		
		// LEVEL 1
		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.BREEDING_INTRO) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.LEADERING_INTRO)) {
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.THIRD_DERP_ALIVE);
		}

		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.LEADERING_INTRO) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.SACRIFICE_INTRO)) {
			SpawnDialog(DIALOG_SEQUENCE.SACRIFICE_INTRO);
		}
		
		// LEVEL 2
		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.SACRIFICE_INTRO) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO)) {
			// POWERS_INTRO is shown again only if it never finished; QUEST_UNLOCK_PRODUCTION is
			// registered in both cases.
			if (!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.POWERS_INTRO)) {
				SpawnDialog(DIALOG_SEQUENCE.POWERS_INTRO);
			}
			SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_PRODUCTION);
			
			// add triggers to respond when we hit trigger-able points
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.STAT_PRODUCTION_TRIGGER);
		}
		
		
		// LEVEL 3
		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.WARFARE_INTRO)) {
			SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_WARFARE);

			// add triggers to respond when we hit trigger-able points
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.STAT_WARFARE_TRIGGER);
		}

		// The node upgrade hint stops being armed once evolution has been triggered, even if the
		// hint itself was never finished.
		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO) && 
			!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.NODE_POPULATION_UPGRADE) && 
			!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.EVOLUTION_TRIGGERED)) 
		{
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.PRODUCTION_NODES_NOT_UPGRADED);
		}

		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.WARFARE_INTRO) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.TILE_SCOUTED)) {
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.TILE_SCOUTED);
			SpawnDialog(DIALOG_SEQUENCE.QUEST_SCOUT_TILE);
		}

		// This has no upper bound: the tile-conquered trigger is re-added on every load once a
		// tile was scouted. It is removed again the first time its stat check passes, and its
		// dialog is then dropped as finished.
		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.TILE_SCOUTED)) {
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.TILE_CONQUERED);
		}


		// LEVEL 4
		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.TILE_SCOUTED) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.RESEARCH_INTRO)) {
			SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_RESEARCH);
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.STAT_RESEARCH_TRIGGER);
		}

		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.RESEARCH_INTRO) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.RESEARCH_COMPLETED)) {
			SpawnDialog(DIALOG_SEQUENCE.QUEST_COMPLETE_RESEARCH);
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.RESEARCH_COMPLETED);
		}


		// LEVEL 5
		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.RESEARCH_COMPLETED) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_UPGRADES_UNLOCKED)) {
			SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_PRODUCTION_UPGRADES);
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.PRODUCTION_UPGRADES_UNLOCKED);
		}

		// The sugar rush quest is only rebuilt while the power is still locked. Otherwise the
		// check below moves on to the angel and reaper quest.
		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_UPGRADES_UNLOCKED) && 
			!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.EVOLUTION_TRIGGERED) && 
			!g.UnlockedPowers.Contains(POWER_TYPE.SUGAR_RUSH)) 
		{
			SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_SUGAR_RUSH);
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.SUGAR_RUSH_UNLOCKED);
		}

		if (g.UnlockedPowers.Contains(POWER_TYPE.SUGAR_RUSH) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.EVOLUTION_TRIGGERED)) {
			if (!g.UnlockedPowers.Contains(POWER_TYPE.ANGEL) || !g.UnlockedPowers.Contains(POWER_TYPE.REAPER)) {
				SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_ANGEL_AND_REAPER);
				DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.ANGEL_AND_REAPER_UNLOCKED);
			}
		}


		// LEVEL 6
		if (!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.SPECIES_UNLOCKED)) {
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.SPECIES_UNLOCKED);
		}

		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.SPECIES_UNLOCKED) && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.EVOLUTION_TRIGGERED)) {
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.EVOLUTION_TRIGGERED);
		}

		if (!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FIRST_SLURPY_EARNED)) {
			// don't trigger this completed dialog until we've earned a slurpy
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.SLURPY_EARNED);
		}
		
		// LEVEL 7
		if ((int)g.VitaUnlockLevel > 0) {
			SpawnDialog(DIALOG_SEQUENCE.VITA_UNLOCKED);
		}
		
		if ((int)g.TundaUnlockLevel > 0) {
			SpawnDialog(DIALOG_SEQUENCE.TUNDA_UNLOCKED);
		}
		
		if ((int)g.LokoUnlockLevel > 0) {
			SpawnDialog(DIALOG_SEQUENCE.LOKO_UNLOCKED);
		}
		
		// Counts artifacts whose state has moved past UNKNOWN; a single known artifact is enough.
		if (g.ArtifactItems.FindAll(i => i.ArtifactState != ARTIFACT_STATE.UNKNOWN).Count > 0 && !g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FIRST_ARTIFACT_FOUND)) {
			SpawnDialog(DIALOG_SEQUENCE.FIRST_ARTIFACT_FOUND);
		}
	}
	
	/// <summary>
	/// Shows or hides each feature button according to whether the dialog introducing it has
	/// finished. Some buttons also appear without their intro: potions when any potion count is
	/// above zero, and candy when ChronoCandy is above zero or FIRST_WIN has finished.
	/// DialogCompleted calls this again so a just-finished intro reveals its button at once.
	/// </summary>
	void UpdateUIForTutorialsSeen () {
		
		// CHECK TUTORIALS NOT SEEN THAT CAUSE HIDDEN UI
		bool b = g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.POWERS_INTRO);
		Singleton<PowersController>.Instance.PowersMenuButton.gameObject.SetActive(b);
		b = g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO);
		Singleton<GlobalUIController>.Instance.AreaButtonControllers.Find(x => x.GameScreen == GAME_SCREEN.PRODUCTION_SCREEN).gameObject.SetActive(b);
		GameObject newgo = Singleton<GlobalUIController>.Instance.AreaButtonControllers.Find(x => x.GameScreen == GAME_SCREEN.WARFARE_SCREEN).gameObject;
		newgo.SetActive(g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.WARFARE_INTRO));
		newgo = Singleton<GlobalUIController>.Instance.AreaButtonControllers.Find(x => x.GameScreen == GAME_SCREEN.RESEARCH_SCREEN).gameObject;
		newgo.SetActive(g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.RESEARCH_INTRO));
		b = g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FIRST_SLURPY_EARNED);
		Singleton<GlobalUIController>.Instance.SlurpiesButton.SetActive(b);
		// The ad button has its own rules, kept in AdController; it is refreshed here alongside
		// the others.
		Singleton<AdController>.Instance.UpdateAdButtonStatus();
		b = g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_UPGRADES_UNLOCKED);
		ProductionScreenController.Instance.CookieUpgradeController.gameObject.SetActive(b);
		b = g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.POTIONS_INTRO) || (int)g.PotionCountEnergy > 0 || (int)g.PotionCountFarsight > 0 || (int)g.PotionCountHotMinute > 0 || (int)g.PotionCountBreeding > 0 ||(int)g.PotionCountTimeWarp > 0;
		Singleton<PotionsMenuController>.Instance.PotionsMenuButton.gameObject.SetActive(b);
		b = g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FREE_SPINS_INTRO);
		ProductionScreenController.Instance.CasinoButton.gameObject.SetActive(b);
		b = g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FIRST_CANDY_EARNED) || g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FIRST_WIN);
		ProductionScreenController.Instance.CandyButton.gameObject.SetActive(b || (int)g.ChronoCandy > 0);
		
		// The area buttons share one parent grid, found through the first button's parent.
		// Repositioning it lays the tabs out again after their active states changed above.
		Singleton<GlobalUIController>.Instance.AreaButtonControllers[0].transform.parent.GetComponent<UIGrid>().Reposition();
	}
	
	/// <summary>
	/// Shortcut using a background alpha of 0.5 and no completion callback.
	/// </summary>
	public void SpawnDialog (DIALOG_SEQUENCE seq) {
		SpawnDialog(seq, 0.5f, null);
	}

	/// <summary>
	/// Steps, in order: register a quest, then drop the dialog if it has already finished, is
	/// already queued, or is on screen. Otherwise queue it, and show it at once when nothing is
	/// showing. Because quest registration comes first, a finished quest dialog still appears in
	/// ActiveQuests; SanityCheck depends on that after a load.
	/// </summary>
	public void SpawnDialog (DIALOG_SEQUENCE seq, float bgAlpha, Action callback) {
		// Holds the static data for the sequence; its Quest flag decides whether the dialog also
		// goes into ActiveQuests.
		GameDialog gd = Singleton<DataController>.Instance.GameData.GameDialog.Find(i => i.DialogSequence == seq);
		
		// by creating a new object every time, we create a new delegate, and this matters because 
		// ActionMenuController uses it to remove the delegate at close
		Dialog d = new Dialog(seq, bgAlpha, callback);

		// make sure quests won't override others
		if (gd.Quest) {
			// A Find that matches nothing is recognised here by a DialogSequence of NONE, so a
			// quest is added only the first time its sequence is spawned.
			Dialog ad = ActiveQuests.Find(i => i.DialogSequence == seq);
			if (ad.DialogSequence == DIALOG_SEQUENCE.NONE) {
				ActiveQuests.Add(d);
			}
		}
		
		// we've seen this dialog, don't add it to the active dialogs, just update the active quests list
		if (g.DialogsFinished.Contains((int)seq)) {
			return;
		}
		
		// check if we are already observing or already have this dialog in the batch and dismiss it
		foreach (Dialog ad in Dialogs) {
			if (ad.DialogSequence == seq) {
				return;
			}
		}
		
		// check if this is the current seq
		if (CurrentDialogSequence == seq) {
			return;
		}


		// add it to the dialog observer queue
		Dialogs.Add(d);
		
		// if no dialogs are being shown, show the dialog here
		if (CurrentDialogSequence == DIALOG_SEQUENCE.NONE) {
			// Only the first dialog spawned into an idle controller shows directly; later spawns
			// wait in Dialogs until DialogCompleted or the gods button takes them off the front.
			ShowDialog(d);
		}
	}
	
	/// <summary>
	/// Three sequences leave open game panels alone, so they can appear over the panel the player
	/// is using; every other sequence closes those panels first. Action menus are always closed.
	/// </summary>
	void ShowDialog (Dialog dialog) {
		if (dialog.DialogSequence != DIALOG_SEQUENCE.CANDY_GAME_INTRO && dialog.DialogSequence != DIALOG_SEQUENCE.CREATURE_REPLACED && dialog.DialogSequence != DIALOG_SEQUENCE.ERROR_NO_UNASSIGNED_SLOTS) {
			Singleton<GlobalUIController>.Instance.CloseAllOpenGamePanels();
		}
		Singleton<GlobalUIController>.Instance.CloseAllActionMenus(true);
		
		// The controller comes from the pool and sits under the global overlay UI.
		// CurrentDialogSequence is set right after, so the queue treats the controller as busy
		// from here on.
		DialogController = DialogPrefab.GetPooledInstance<DialogController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
		CurrentDialogSequence = dialog.DialogSequence;
		DialogController.InitWithDialog(dialog);
		
		// The first line's highlight is set up here. Later lines are handled when
		// DialogLineStarted is called.
		ResetTutorialGameObjects(DialogController.GameDialog.DialogLines[0]);
		
		// remove the dialog from the list of dialogs to be shown
		Dialogs.Remove(DialogController.Dialog);		

		// add the dialog to the list of dialogs that have been started
		if (!g.DialogsStarted.Contains((int)CurrentDialogSequence)) {
			g.DialogsStarted.Add((int)CurrentDialogSequence);
		}
		
		// The button reflects what is still waiting. The dialog just shown has left the queue, so
		// the button may switch to the next queued dialog or to a quest.
		UpdateGodsDialogButtonState();
	}
	
	/// <summary>
	/// Per-line hook. It updates the highlighted objects for the line, then decides the god sprite.
	/// When the speaker is the god paired with the current screen (VITA on breeding, FORTUA on
	/// production, TUNDA on warfare, LOKO on research), the sprite name is cleared; otherwise
	/// SetGodForScreen restores it. &amp;&amp; binds tighter than ||, so the unbracketed first pair
	/// groups the same way as the bracketed ones.
	/// </summary>
	public void DialogLineStarted (DialogLine line) {
		ResetTutorialGameObjects(line);
		
		// check if the gods dialog would set to no sprite
		// this replicates the code within GlobaUIController.SetGodForScreen
		if (line.Character == DIALOG_CHARACTER.VITA && Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.BREEDING_SCREEN ||
		   (line.Character == DIALOG_CHARACTER.FORTUA && Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.PRODUCTION_SCREEN) || 
		   (line.Character == DIALOG_CHARACTER.TUNDA && Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN) || 
		   (line.Character == DIALOG_CHARACTER.LOKO && Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.RESEARCH_SCREEN)) {
			Singleton<GlobalUIController>.Instance.GodSprite.spriteName = string.Empty;			
		} else {
			Singleton<GlobalUIController>.Instance.SetGodForScreen();
		}
	}
	
	/// <summary>
	/// Handles one line's highlight target. Example with three lines targeting DERPS, DERPS, NONE:
	/// the first line lifts the creature grid, the second sees a repeat and keeps it, and the third
	/// moves the grid back because NONE differs from DERPS, then records NONE.
	/// </summary>
	void ResetTutorialGameObjects (DialogLine line) {
		// Old highlights go back only when the target changes, so a repeated target never returns
		// and re-lifts the same objects.
		if (tutorialGameObjects.Count > 0 && line.DialogGameObject != previousLineDialogGameObject) {
			ReparentTutorialGameObjectsToOriginal();
		}
		
		// if it worked last time, the line is empty or a repeat, we should eat it up
		if (line.DialogGameObject == DIALOG_GAME_OBJECT.NONE || line.DialogGameObject == previousLineDialogGameObject) {
			previousLineDialogGameObject = line.DialogGameObject;
			return;
		}
		
		// When the switch runs, the list is empty: it was either just cleared or already had
		// nothing. That is why the tab cases can tint tutorialGameObjects[0], the button they just
		// added.
		switch (line.DialogGameObject) {
		case DIALOG_GAME_OBJECT.LEADER_XP_BAR:
			AddTutorialGameObject(BreedingScreenController.Instance.QueenCreatureCardController.LevelProgressBar.gameObject);
			break;
		case DIALOG_GAME_OBJECT.ACTIVE_IDLE_TREE_BUTTONS:
			AddTutorialGameObject(ResearchScreenController.Instance.ActiveTreeButton.gameObject);
			AddTutorialGameObject(ResearchScreenController.Instance.IdleTreeButton.gameObject);
			break;
		case DIALOG_GAME_OBJECT.RESEARCH_POINTS_UI:
			AddTutorialGameObject(ResearchScreenController.Instance.FreeResearchPointsLabel.transform.parent.gameObject);
			break;
		case DIALOG_GAME_OBJECT.EVOLUTION_PROGRESS_BAR:
			AddTutorialGameObject(BreedingScreenController.Instance.ScreenRewardProgressBar.gameObject);
			break;
		case DIALOG_GAME_OBJECT.MUTATION_PROGRESS_BAR:
			AddTutorialGameObject(ProductionScreenController.Instance.ScreenRewardProgressBar.gameObject);
			break;
		case DIALOG_GAME_OBJECT.POWERS_MENU:
			AddTutorialGameObject(Singleton<PowersController>.Instance.PowersMenuButton.gameObject);
			break;
		case DIALOG_GAME_OBJECT.POWER_ICON:
			AddTutorialGameObject(Singleton<GlobalUIController>.Instance.EnergyMeter.transform.parent.gameObject);
			break;
		case DIALOG_GAME_OBJECT.DERPS:
			// The creature grid lives in the unassigned panel, so that panel is opened before its
			// grid is lifted.
			ShowDerpsIfNeeded();
			AddTutorialGameObject(Singleton<PopulationController>.Instance.CreatureCardGrid.gameObject);
			break;
		case DIALOG_GAME_OBJECT.KING_AND_QUEEN:
			AddTutorialGameObject(BreedingScreenController.Instance.KingCreatureCardController.CreatureSprite.gameObject);
			AddTutorialGameObject(BreedingScreenController.Instance.QueenCreatureCardController.CreatureSprite.gameObject);
			break;
		case DIALOG_GAME_OBJECT.BREEDING_MENU_TAB:
			AddTutorialGameObject(Singleton<GlobalUIController>.Instance.AreaButtonControllers.Find(c => c.GameScreen == GAME_SCREEN.BREEDING_SCREEN).ScreenSelectButton.gameObject);
			SBUtils.SetDefaultButtonColors(tutorialGameObjects[0].GameObject.GetComponentInChildren<UIButton>(), Constants.GREEN_TINT);
			break;
		case DIALOG_GAME_OBJECT.PRODUCTION_MENU_TAB:
			AreaButtonController productionButtonController = Singleton<GlobalUIController>.Instance.AreaButtonControllers.Find(c => c.GameScreen == GAME_SCREEN.PRODUCTION_SCREEN);
			
			// if we get here, this will show the tab...
			productionButtonController.gameObject.SetActive(true);
			AddTutorialGameObject(productionButtonController.ScreenSelectButton.gameObject);
			SBUtils.SetDefaultButtonColors(tutorialGameObjects[0].GameObject.GetComponentInChildren<UIButton>(), Constants.GREEN_TINT);
			break;
		case DIALOG_GAME_OBJECT.RESEARCH_MENU_TAB:
			AreaButtonController researchButtonController = Singleton<GlobalUIController>.Instance.AreaButtonControllers.Find(c => c.GameScreen == GAME_SCREEN.RESEARCH_SCREEN);
			
			// if we get here, this will show the tab...
			researchButtonController.gameObject.SetActive(true);
			AddTutorialGameObject(researchButtonController.ScreenSelectButton.gameObject);
			SBUtils.SetDefaultButtonColors(tutorialGameObjects[0].GameObject.GetComponentInChildren<UIButton>(), Constants.GREEN_TINT);
			break;
		case DIALOG_GAME_OBJECT.WARFARE_MENU_TAB:
			AreaButtonController warfareButtonController = Singleton<GlobalUIController>.Instance.AreaButtonControllers.Find(c => c.GameScreen == GAME_SCREEN.WARFARE_SCREEN);
			
			// if we get here, this will show the tab...
			warfareButtonController.gameObject.SetActive(true);
			AddTutorialGameObject(warfareButtonController.ScreenSelectButton.gameObject);
			SBUtils.SetDefaultButtonColors(tutorialGameObjects[0].GameObject.GetComponentInChildren<UIButton>(), Constants.GREEN_TINT);
			break;
		case DIALOG_GAME_OBJECT.BREEDING_SCREEN_POPULATION_MENU:
			AddTutorialGameObject(Singleton<GlobalUIController>.Instance.AreaButtonControllers.Find(c => c.GameScreen == GAME_SCREEN.BREEDING_SCREEN).NodeDetailsButton.gameObject);
			break;
		case DIALOG_GAME_OBJECT.POPULATION_UPGRADE_BUTTON:
			AddTutorialGameObject(Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.UpgradeButton.gameObject);
			break;
		case DIALOG_GAME_OBJECT.UPGRADE_BUTTON:
			// Found in the scene at this moment, so the upgrade panel must already be open when
			// the line starts.
			UpgradePanelController upc = FindObjectOfType<UpgradePanelController>();
			AddTutorialGameObject(upc.CookieUpgradeButton.gameObject);
			break;
		case DIALOG_GAME_OBJECT.GODS_DIALOG_BUTTON:
			AddTutorialGameObject(GodsDialogButton.gameObject);
			break;
		// Only the first revealed cell found is highlighted; the inner break leaves the foreach
		// and the outer break leaves the switch.
		case DIALOG_GAME_OBJECT.WARFARE_CELL_STAT_LABEL:
			WarfareCellController[] wcc = FindObjectsOfType<WarfareCellController>();
			foreach (WarfareCellController cell in wcc) {
				if (cell.CellState != WARFARE_CELL_STATE.REVEALED) {
					continue;
				}
				AddTutorialGameObject(cell.RevealedCellUI);
				break;
			}
			break;
		case DIALOG_GAME_OBJECT.TIME_WARP_POWER_ICON:
			AddTutorialGameObject(Singleton<PowersController>.Instance.PowerTimerControllers.Find(p => p.power.PowerType == POWER_TYPE.TIME_WARP).gameObject);
			break;
		case DIALOG_GAME_OBJECT.POTIONS_BUTTON:
			AddTutorialGameObject(Singleton<PotionsMenuController>.Instance.PotionsMenuButton.gameObject);
			break;
		case DIALOG_GAME_OBJECT.LEADER_STATS:
			foreach (LeaderCreatureStatItemController item in BreedingScreenController.Instance.KingCreatureCardController.StatItemGrid.GetComponentsInChildren <LeaderCreatureStatItemController>()) {
				AddTutorialGameObject(item.gameObject);
			}
			foreach (LeaderCreatureStatItemController item in BreedingScreenController.Instance.QueenCreatureCardController.StatItemGrid.GetComponentsInChildren <LeaderCreatureStatItemController>()) {
				AddTutorialGameObject(item.gameObject);
			}
			break;
		case DIALOG_GAME_OBJECT.FIRST_DERP:
			ShowDerpsIfNeeded();
			// Uses the first unassigned creature card, which ShowDerpsIfNeeded has just made
			// visible.
			AddTutorialGameObject(Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers[0].CreatureSprite.gameObject);
			break;
		case DIALOG_GAME_OBJECT.FIRST_DERP_STATS:
			ShowDerpsIfNeeded();
			// Fewer than three creatures triggers one extra spawn, so the first card has stats to
			// point at.
			if (g.Creatures.Count < 3) {
				// we will in all liklihood need to add a derp to the population, so add one now
				Singleton<PopulationController>.Instance.SpawnCreature();
			}
			foreach (StandardCreatureStatItemController item in Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers[0].StatItemGrid.GetComponentsInChildren <StandardCreatureStatItemController>()) {
				AddTutorialGameObject(item.gameObject);
			}
			break;
		case DIALOG_GAME_OBJECT.SLURPY_SHOP_BUTTON:
			AddTutorialGameObject(Singleton<GlobalUIController>.Instance.SlurpiesButton.gameObject);
			break;
		case DIALOG_GAME_OBJECT.GAME_MENU_BUTTON:
			AddTutorialGameObject(Singleton<GameMenuController>.Instance.GameMenuButton.gameObject);
			break;
		case DIALOG_GAME_OBJECT.BREEDING_SCREEN_MENU_BUTTON:
			// Lines that point at objects on a specific screen switch to it first, so the object
			// is laid out and reachable.
			Singleton<GlobalUIController>.Instance.SwitchScreenIfNeeded(GAME_SCREEN.BREEDING_SCREEN);
			AddTutorialGameObject(BreedingScreenController.Instance.ActionMenuButton.gameObject);
			break;
		case DIALOG_GAME_OBJECT.PRODUCTION_UPGRADES:
			AddTutorialGameObject(ProductionScreenController.Instance.CookieUpgradeController.gameObject);
			break;
		case DIALOG_GAME_OBJECT.RAIDS_BUTTON:
			Singleton<GlobalUIController>.Instance.SwitchScreenIfNeeded(GAME_SCREEN.WARFARE_SCREEN);
			// The raids button is covered by the battle panel, so that panel is dismissed
			// instantly before the button is lifted.
			WarfareScreenController.Instance.ExitBattlePanelInstantlyIfNeeded();
			AddTutorialGameObject(WarfareScreenController.Instance.RaidsButton.gameObject);
			break;
		}
		
		// Every object added above moves under the dialog's highlight panel in one pass. The
		// target is recorded afterwards so the next line can tell whether it repeats this one.
		ReparentTutorialGameObjectsToDialog();
		previousLineDialogGameObject = line.DialogGameObject;
	}
	
	/// <summary>
	/// Opens the unassigned creatures panel only when it is closed, so an already open panel is not
	/// toggled again.
	/// </summary>
	void ShowDerpsIfNeeded () {
		if (!Singleton<GlobalUIController>.Instance.UnassignedDerpsShown) {
			Singleton<GlobalUIController>.Instance.ToggleUnassignedDerpsPanel(true);
		}
	}
	
	/// <summary>
	/// Wrapping the object records where it currently sits, which RestoreGameObjectToOriginalParent
	/// later relies on.
	/// </summary>
	void AddTutorialGameObject (GameObject go) {
		tutorialGameObjects.Add(new TutorialGameObject(go));
	}
	
	void ReparentTutorialGameObjectsToDialog () {
		foreach (TutorialGameObject o in tutorialGameObjects) {
			o.ReparentToTransform(DialogController.PanelForHighlightedGameObjects);
		}
	}
	
	/// <summary>
	/// Puts every highlighted object back under its original parent. Widgets then reset their
	/// anchors so they lay out against that parent again instead of the dialog panel. The list is
	/// cleared afterwards, so a second call does nothing.
	/// </summary>
	public void ReparentTutorialGameObjectsToOriginal () {
        foreach (TutorialGameObject o in tutorialGameObjects) {
			o.RestoreGameObjectToOriginalParent();
			
			UIWidget w = o.GameObject.GetComponent<UIWidget>();
			
			if (w != null) {
				w.ResetAndUpdateAnchors();
			}
		}
		tutorialGameObjects.Clear();
	}
	
	// all dialog sequence complete events are centralized here, for building interdependencies
	public void DialogCompleted () {
		// record the dialog as seen
		AddDialogSequenceAsComplete(CurrentDialogSequence);

		// reparent TGOs
		if (tutorialGameObjects.Count > 0) {
			// Highlights must be back in place before the controller reference is dropped, because
			// the objects are still parented under its panel.
			ReparentTutorialGameObjectsToOriginal();
		}

		previousLineDialogGameObject = DIALOG_GAME_OBJECT.NONE;

		// release the dialog controller
		DialogController = null;

		// Runs before the switch, so a finished intro unlocks its button before any follow-up
		// dialog that may point at it.
		UpdateUIForTutorialsSeen();

		// since we let the state control on CurrentDialogSequence when animating dialogs off screen
		// we can safely switch what dialog we've seen here without conflicting with the currently displayed dialogs

		DIALOG_SEQUENCE sequenceCompleted = CurrentDialogSequence;
		CurrentDialogSequence = DIALOG_SEQUENCE.NONE;

		// Each case arms the triggers and quests for the next tutorial step. SanityCheck mirrors
		// these cases so the same state can be rebuilt after a load.
		switch (sequenceCompleted) {
		case DIALOG_SEQUENCE.WELCOME:
			string platform = "Google";
			// Progression events go to GameAnalytics: the welcome step is sent with a fixed
			// platform suffix, and the "Desert" stage is started at the same moment.
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "Welcome-" + platform);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Desert");

			break;
		case DIALOG_SEQUENCE.BREEDING_INTRO:
			// after the breeding intro, show the leadering tutorial if there are three derps
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.THIRD_DERP_ALIVE);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "Breeding");
			
			break;
		case DIALOG_SEQUENCE.LEADERING_INTRO:
			// if the leadering intro has been seen, let's show the user a hit of the sac/powers dialogs together
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.THIRD_DERP_ALIVE);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "Stats");

			// add the sac dialog as the next dialog to show concurrent with powers dialog if possible
			SpawnDialog(DIALOG_SEQUENCE.SACRIFICE_INTRO);
			
			break;
		case DIALOG_SEQUENCE.SACRIFICE_INTRO:
			// when we've shown the sacrifice dialog, if the powers intro has been shown, show the quest unlock dialog
			SpawnDialog(DIALOG_SEQUENCE.POWERS_INTRO);
			SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_PRODUCTION);

			// add triggers to respond when we hit trigger-able points
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.STAT_PRODUCTION_TRIGGER);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "Sacrifice");

			// The sacrifice lesson ends by sacrificing the first unassigned creature, if there is
			// one.
			if (Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers.Count > 0) {
				Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers[0].SacrificeCreature();
			}
			
			break;
		case DIALOG_SEQUENCE.PRODUCTION_INTRO:
			// Found in the scene, so this closes the upgrade panel only if one is open at
			// completion time.
			UpgradePanelController upc = FindObjectOfType<UpgradePanelController>();
			if (upc != null) {
				// close the "distract to win" dialog if it's open
				upc.CloseButtonPressed();
			}

			SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_WARFARE);

			// add triggers to respond when we hit trigger-able points
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.STAT_WARFARE_TRIGGER);
	
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.PRODUCTION_NODES_NOT_UPGRADED);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "Production");
			
			// BACKSTOP FOR FIXING PLAYERS WHO FAILED TO CORRECTLY STEP THROUGH THIS TUTORIAL
			if ((int)g.PopulationLimit < 4) {
				g.PopulationLimit = 4;
				BreedingScreenController.Instance.PopulationSizeChanged();
			}
			
			// backstop to hack a big free present if they've already been here
			// will spam until resolved
			if (g.Cookies < 300) {
				g.UpdateCookies(300);
			}
			
			break;
		case DIALOG_SEQUENCE.ERROR_OUT_OF_ENERGY:
			// give some potions if nothings here
			if ((int)g.PotionCountEnergy == 0) {
			    g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.energypotions");
			}
			break;
		case DIALOG_SEQUENCE.WARFARE_INTRO:
			// add triggers to respond when we hit trigger-able points
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.TILE_SCOUTED);
			SpawnDialog(DIALOG_SEQUENCE.QUEST_SCOUT_TILE);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "Warfare");
			
			break;
		case DIALOG_SEQUENCE.TILE_SCOUTED:
			// add triggers to respond when we hit trigger-able points
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.TILE_CONQUERED);
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.STAT_RESEARCH_TRIGGER);
			SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_RESEARCH);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "Scouted");
			
			break;
		case DIALOG_SEQUENCE.RESEARCH_INTRO:
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.RESEARCH_COMPLETED);
			SpawnDialog(DIALOG_SEQUENCE.QUEST_COMPLETE_RESEARCH);
			
			break;
		case DIALOG_SEQUENCE.RESEARCH_COMPLETED:
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.PRODUCTION_UPGRADES_UNLOCKED);
			SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_PRODUCTION_UPGRADES);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "Research");
			
			break;
		// The sugar rush trigger is checked immediately rather than on the next tick. If the power
		// is already unlocked, the check removes the trigger and queues the angel and reaper step
		// itself. If the trigger survives, the sugar rush quest is spawned. Otherwise the angel
		// and reaper trigger is tried the same way. Only one of the two quests is spawned by this
		// case. The immediate checks return early while progress is paused, which leaves the
		// trigger in place, so the sugar rush quest is spawned.
		case DIALOG_SEQUENCE.PRODUCTION_UPGRADES_UNLOCKED:
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.SUGAR_RUSH_UNLOCKED);

			CheckTriggerConditions();
			
			// don't trigger two quests at once if both of the upgrades are available, due to the time warp / ui taps.
			if (DialogTriggers.Contains(DIALOG_TRIGGER_CONDITION.SUGAR_RUSH_UNLOCKED)) { 
				SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_SUGAR_RUSH);
			} else {
				DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.ANGEL_AND_REAPER_UNLOCKED);			
				CheckTriggerConditions();
				if (DialogTriggers.Contains(DIALOG_TRIGGER_CONDITION.ANGEL_AND_REAPER_UNLOCKED)) { 
					SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_ANGEL_AND_REAPER);
				}
			}
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "Upgrades");
			
			break;
		case DIALOG_SEQUENCE.TIME_WARP:
			// These cases clear PauseProgress; CheckTriggerConditions does nothing while it is
			// set, so pending triggers resume after this.
			Singleton<GameController>.Instance.PauseProgress = false;
			break;
		case DIALOG_SEQUENCE.SPECIES_UNLOCKED:
			DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.EVOLUTION_TRIGGERED);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "SpeciesUnlocked");
			
			break;
		case DIALOG_SEQUENCE.FIRST_META_EVOLUTION:
			g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.hotminutepotions", true);
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "MetaEvolved");
			
			break;
		case DIALOG_SEQUENCE.CANDY_GAME_INTRO:
			g.UpdateChronoCandy(10, true, true);
			break;
		case DIALOG_SEQUENCE.POWERS_INTRO:
			Singleton<GameController>.Instance.PauseProgress = false;
			break;
		}
		
		// continue any observed dialogs
		if (CurrentDialogSequence == DIALOG_SEQUENCE.NONE && Dialogs.Count > 0) {
			ShowDialog(Dialogs[0]);
		}
		
		// and reset the god if needed, because the dialog line might have reset it to none
		Singleton<GlobalUIController>.Instance.SetGodForScreen();
	}
	
	/// <summary>
	/// The button shows for the first queued dialog if one exists, with its icon animations on.
	/// Otherwise it shows, still, for the first active quest. The tweens are switched off and alpha
	/// and scale are reset, so a still button never freezes mid-animation. With neither a queued
	/// dialog nor a quest, the button is hidden.
	/// </summary>
	void UpdateGodsDialogButtonState () {
		GameDialog gd = null;
		bool show = false;
		// The loop runs at most once; it only reads the front of the queue.
		foreach (Dialog d in Dialogs) {
			gd = Singleton<DataController>.Instance.GameData.GameDialog.Find(i => i.DialogSequence == d.DialogSequence);
			show = true;
			break;
		}
		
		if (gd == null && ActiveQuests.Count > 0) {
			gd = Singleton<DataController>.Instance.GameData.GameDialog.Find(i => i.DialogSequence == ActiveQuests[0].DialogSequence);
			show = false;
		}
		
		if (gd != null) {
			if (show) {
				// enable the animations
				GodsDialogActionSprite.gameObject.GetComponent<TweenAlpha>().enabled = true;
				GodsDialogActionSprite.gameObject.GetComponent<TweenPosition>().enabled = true;
				GodsDialogGodSprite.gameObject.GetComponent<TweenScale>().enabled = true;				
			} else {
				// disable the animation
				GodsDialogActionSprite.gameObject.GetComponent<TweenAlpha>().enabled = false;
				GodsDialogActionSprite.gameObject.GetComponent<TweenPosition>().enabled = false;
				GodsDialogGodSprite.gameObject.GetComponent<TweenScale>().enabled = false;
				GodsDialogActionSprite.alpha = 1;
				GodsDialogGodSprite.transform.localScale = Vector3.one;
			}
			// The action icon follows the Quest flag of the chosen dialog, and the god icon
			// follows the speaker of its first line.
			if (gd.Quest) {
				GodsDialogActionSprite.spriteName = "scroll"; 	// quest icon name here
			} else {
				GodsDialogActionSprite.spriteName = "speech bubble"; 	// talk icon here
			}
			
			GodsDialogGodSprite.spriteName = SBUtils.SpriteNameForDialogCharacter(gd.DialogLines[0].Character);
			
			GodsDialogButton.gameObject.SetActive(true);
		} else {
			GodsDialogButton.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Does nothing while progress is paused or before GameController finishes its offline time
	/// check, so a trigger can never fire during that startup work. Triggers are walked from the
	/// end, so removing the current one does not shift entries still to be visited, and triggers
	/// appended during the pass wait for the next tick.
	/// </summary>
	void CheckTriggerConditions () {
		if (DialogTriggers.Count == 0) {
			return;
		}
		
		// don't check trigger conditions until tutorial controller is satisfied game is started
		if (!Singleton<GameController>.Instance.OfflineTimeCheckComplete || Singleton<GameController>.Instance.PauseProgress) {
			return;
		}

		for (int i = DialogTriggers.Count - 1; i >= 0; i--) {
			DIALOG_TRIGGER_CONDITION t = DialogTriggers[i];
			bool removeTrigger = false;
			// Stays NONE unless a case completes a quest. Find on a quest that is not active
			// yields NONE here too, so a trigger firing with no matching quest shows no
			// notification.
			DIALOG_SEQUENCE questCompleted = DIALOG_SEQUENCE.NONE;
			switch (t) {
			case DIALOG_TRIGGER_CONDITION.THIRD_DERP_ALIVE:
				// Three creatures is the threshold. A player who already finished leadering goes
				// straight to the sacrifice dialog, and progress is paused until a later dialog or
				// advance condition clears the pause.
				removeTrigger = g.Creatures.Count >= 3;
				if (removeTrigger) {
					// if we haven't seen the leadering dialog, then do that
					if (!g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.LEADERING_INTRO)) { 
						SpawnDialog(DIALOG_SEQUENCE.LEADERING_INTRO);
					} else { // otherwise go straight to sac ... probably d/c'd during the BREED_DERP quest and resumed post-resolution
						SpawnDialog(DIALOG_SEQUENCE.SACRIFICE_INTRO);
						Singleton<GameController>.Instance.PauseProgress = true;
					}
				}
				break;
			case DIALOG_TRIGGER_CONDITION.STAT_PRODUCTION_TRIGGER:
				// The stat thresholds step up with each area: 20 for production, 40 for warfare,
				// 60 for research, all compared against PopulationController.MaxPopulationStat.
				removeTrigger = CheckStatTrigger(20, DIALOG_SEQUENCE.PRODUCTION_INTRO, DIALOG_TRIGGER_CONDITION.STAT_PRODUCTION_TRIGGER);
				if (removeTrigger) {
{
	questCompleted = ActiveQuests.Find(d => d.DialogSequence == DIALOG_SEQUENCE.QUEST_UNLOCK_PRODUCTION).DialogSequence;
}
				}
				break;
			case DIALOG_TRIGGER_CONDITION.STAT_WARFARE_TRIGGER:
				removeTrigger = CheckStatTrigger(40, DIALOG_SEQUENCE.WARFARE_INTRO, DIALOG_TRIGGER_CONDITION.STAT_WARFARE_TRIGGER);
				if (removeTrigger) {
					questCompleted = ActiveQuests.Find(d => d.DialogSequence == DIALOG_SEQUENCE.QUEST_UNLOCK_WARFARE).DialogSequence;
				}
				break;
			case DIALOG_TRIGGER_CONDITION.STAT_RESEARCH_TRIGGER:
				removeTrigger = CheckStatTrigger(60, DIALOG_SEQUENCE.RESEARCH_INTRO, DIALOG_TRIGGER_CONDITION.STAT_RESEARCH_TRIGGER);
				if (removeTrigger) {
					questCompleted = ActiveQuests.Find(d => d.DialogSequence == DIALOG_SEQUENCE.QUEST_UNLOCK_RESEARCH).DialogSequence;
				}
				break;
			case DIALOG_TRIGGER_CONDITION.PRODUCTION_UPGRADES_UNLOCKED:
				// Ten thousand total cookies produced unlocks upgrades; the screen is switched to
				// production first so the dialog appears where the upgrades are.
				removeTrigger = g.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_COOKIES_PRODUCED).StatValue >= 10000;
				
				if (removeTrigger) {
					Singleton<GlobalUIController>.Instance.SwitchScreenIfNeeded(GAME_SCREEN.PRODUCTION_SCREEN);
					SpawnDialog(DIALOG_SEQUENCE.PRODUCTION_UPGRADES_UNLOCKED);
					questCompleted = ActiveQuests.Find(d => d.DialogSequence == DIALOG_SEQUENCE.QUEST_UNLOCK_PRODUCTION_UPGRADES).DialogSequence;
				}
				break;
			case DIALOG_TRIGGER_CONDITION.SUGAR_RUSH_UNLOCKED:
				removeTrigger = g.UnlockedPowers.Contains(POWER_TYPE.SUGAR_RUSH);
				
				if (removeTrigger) {
					questCompleted = ActiveQuests.Find(d => d.DialogSequence == DIALOG_SEQUENCE.QUEST_UNLOCK_SUGAR_RUSH).DialogSequence;
					GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "SugarRush");
					// queue up the next dialog trigger
					if (!g.UnlockedPowers.Contains(POWER_TYPE.ANGEL) || !g.UnlockedPowers.Contains(POWER_TYPE.REAPER)) {
						DialogTriggers.Add(DIALOG_TRIGGER_CONDITION.ANGEL_AND_REAPER_UNLOCKED);			
						SpawnDialog(DIALOG_SEQUENCE.QUEST_UNLOCK_ANGEL_AND_REAPER);
					}
				}
				break;
			case DIALOG_TRIGGER_CONDITION.ANGEL_AND_REAPER_UNLOCKED:
				removeTrigger = g.UnlockedPowers.Contains(POWER_TYPE.ANGEL) && g.UnlockedPowers.Contains(POWER_TYPE.REAPER);
				
				if (removeTrigger) {
					questCompleted = ActiveQuests.Find(d => d.DialogSequence == DIALOG_SEQUENCE.QUEST_UNLOCK_ANGEL_AND_REAPER).DialogSequence;
					GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Tutorial", "AutoBreeding");
				}
				break;
			case DIALOG_TRIGGER_CONDITION.TILE_SCOUTED:
{
	removeTrigger = g.GetPlayerStat(PLAYER_STAT_TYPE.TILES_SCOUTED).StatValue >= 1;
	if (removeTrigger) {
		Singleton<GlobalUIController>.Instance.SwitchScreenIfNeeded(GAME_SCREEN.WARFARE_SCREEN);
		SpawnDialog(DIALOG_SEQUENCE.TILE_SCOUTED);
		questCompleted = ActiveQuests.Find(d => d.DialogSequence == DIALOG_SEQUENCE.QUEST_SCOUT_TILE).DialogSequence;
	}
}
				break;
			case DIALOG_TRIGGER_CONDITION.TILE_CONQUERED:
{
	removeTrigger = g.GetPlayerStat(PLAYER_STAT_TYPE.TILES_CONQUERED).StatValue >= 1;
	if (removeTrigger) {
		SpawnDialog(DIALOG_SEQUENCE.TILE_CONQUERED);
	}
}
				break;
			case DIALOG_TRIGGER_CONDITION.RESEARCH_COMPLETED:
				// Any research item completed at least once is enough.
				removeTrigger = g.ResearchItems.FindAll(item => item.CompletedCount > 0).Count > 0;
				
				if (removeTrigger) {
					SpawnDialog(DIALOG_SEQUENCE.RESEARCH_COMPLETED);
					questCompleted = ActiveQuests.Find(d => d.DialogSequence == DIALOG_SEQUENCE.QUEST_COMPLETE_RESEARCH).DialogSequence;
				}
				break;
			case DIALOG_TRIGGER_CONDITION.SPECIES_UNLOCKED:
{
	removeTrigger = g.GetPlayerStat(PLAYER_STAT_TYPE.SPECIES_UNLOCKED).StatValue >= 1;
	if (removeTrigger) {
		SpawnDialog(DIALOG_SEQUENCE.SPECIES_UNLOCKED);
	}
}
				break;
			case DIALOG_TRIGGER_CONDITION.EVOLUTION_TRIGGERED:
{
	removeTrigger = g.GetPlayerStat(PLAYER_STAT_TYPE.EVOLUTIONS).StatValue >= 1;
	if (removeTrigger) {
		SpawnDialog(DIALOG_SEQUENCE.EVOLUTION_TRIGGERED);
	}
}
				break;
			case DIALOG_TRIGGER_CONDITION.SLURPY_EARNED:
{
	removeTrigger = g.GetPlayerStat(PLAYER_STAT_TYPE.SLURPIES_EARNED).StatValue >= 1;
	if (removeTrigger) {
		SpawnDialog(DIALOG_SEQUENCE.FIRST_SLURPY_EARNED);
	}
}
				break;
			case DIALOG_TRIGGER_CONDITION.PRODUCTION_NODES_NOT_UPGRADED:
				// Over 100000 total cookies produced. If CookieProductionLimit is still 1, the
				// upgrade hint is shown; otherwise it is marked finished without being shown.
				removeTrigger = g.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_COOKIES_PRODUCED).StatValue > 100000;
				if (removeTrigger) {
					if (g.CookieProductionLimit == 1) {
						SpawnDialog(DIALOG_SEQUENCE.NODE_POPULATION_UPGRADE);
					} else {
						AddDialogSequenceAsComplete(DIALOG_SEQUENCE.NODE_POPULATION_UPGRADE);
					}
				}
				break;
			}
			
			if (removeTrigger) {
				DialogTriggers.Remove(t);
			}
			
			// do this after we remove the trigger in case this accidentally retriggers one that shouldn't have happened yet
			if (questCompleted != DIALOG_SEQUENCE.NONE) {
				Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Quest Complete!", "scroll", SFX_TYPE.ACHIEVEMENT));
				// Removes the quest by sequence after the notification, then refreshes the button,
				// which may switch from quest icon to hidden or to another quest.
				ActiveQuests.Remove(ActiveQuests.Find(d => d.DialogSequence == questCompleted));
				UpdateGodsDialogButtonState();
			}
		}
	}
	
	/// <summary>
	/// Spawns the given dialog and reports success once the population's max stat reaches the
	/// required value. For example, with a required value of 40 and a max stat of 39, nothing
	/// happens; at 40 the dialog spawns and the caller removes its trigger.
	/// </summary>
	bool CheckStatTrigger (int statValueRequired, DIALOG_SEQUENCE sequenceToTrigger, DIALOG_TRIGGER_CONDITION triggerCondition) {
		if (Singleton<PopulationController>.Instance.MaxPopulationStat >= statValueRequired) {
			SpawnDialog(sequenceToTrigger);
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Polls the advance condition of the shown dialog's current line. Most cases pass once a given
	/// panel or menu exists in the scene or a stat reaches one; the controller is told only when
	/// the condition holds, and decides itself what advancing means.
	/// </summary>
	void CheckAdvanceConditions () {
		if (DialogController == null || DialogController.CurrentDialogLine.AdvanceCondition == DIALOG_ADVANCE_CONDITION.NONE) {
			return;
		}

		// store whether we should advance dialog to the next condition
		bool advanceCondition = false;
		
		switch (DialogController.CurrentDialogLine.AdvanceCondition) {
		
		case DIALOG_ADVANCE_CONDITION.OPEN_POWERS_MENU:
			PowerActionMenuController pamc = FindObjectOfType<PowerActionMenuController>();
			if (pamc != null) {
				advanceCondition = true;
			}
			break;
			
		case DIALOG_ADVANCE_CONDITION.DERP_MANUALLY_SPAWNED:
			// Three creatures counts as the manual spawn. Meeting it also closes the powers action
			// menu and unpauses progress, because the line before required that menu and paused
			// the game.
			advanceCondition = g.Creatures.Count >= 3;
			
			if (advanceCondition) {
				// close the active menu because we're done
				PowerActionMenuController pamcClose = FindObjectOfType<PowerActionMenuController>();
				if (pamcClose != null) {
					pamcClose.CloseMenu(true);
				}
				
				// unpause game
				Singleton<GameController>.Instance.PauseProgress = false;
			}
			break;
			
		case DIALOG_ADVANCE_CONDITION.BREED_DERP:
			advanceCondition = Singleton<DataController>.Instance.CurrentGameState.Creatures.Count >= 1;
			break;
			
		case DIALOG_ADVANCE_CONDITION.BREED_SECOND_DERP:
			advanceCondition = Singleton<DataController>.Instance.CurrentGameState.Creatures.Count >= 2;
			break;
			
		case DIALOG_ADVANCE_CONDITION.KING_REPLACED:
			advanceCondition = g.GetPlayerStat(PLAYER_STAT_TYPE.LEADERS_REPLACED).StatValue >= 1;
			break;
			
		case DIALOG_ADVANCE_CONDITION.DERP_SACRIFICED:
			advanceCondition = g.GetPlayerStat(PLAYER_STAT_TYPE.DERPS_SACRIFICED).StatValue >= 1;
			break;
			
		case DIALOG_ADVANCE_CONDITION.OPEN_POTIONS_MENU:
			// give people some potions
			if ((int)g.PotionCountEnergy == 0) {
			    g.UpdatePotionCount(5, "com.norlafen.slurpyderpy.energypotions", true);
			}
			PotionsMenuActionMenuController pmamc = FindObjectOfType<PotionsMenuActionMenuController>();
			if (pmamc != null) {
				advanceCondition = true;
			}
			break;
			
		case DIALOG_ADVANCE_CONDITION.ENERGY_POTION_USED:
			advanceCondition = g.GetPlayerStat(PLAYER_STAT_TYPE.ENERGY_POTIONS_USED).StatValue > 0;
			break;
			
		case DIALOG_ADVANCE_CONDITION.OPENED_PRODUCTION_SCREEN:
			advanceCondition = Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.PRODUCTION_SCREEN;
			break;

		case DIALOG_ADVANCE_CONDITION.OPENED_RESEARCH_SCREEN:
			advanceCondition = Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.RESEARCH_SCREEN;
			break;

		case DIALOG_ADVANCE_CONDITION.OPENED_WARFARE_SCREEN:
			advanceCondition = Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN;
			break;
			
		case DIALOG_ADVANCE_CONDITION.SET_PRODUCTION_WORKER:
			if (ProductionScreenController.Instance.CookieWorkers.Count >= 1) {
				advanceCondition = true;
			}
			break;
			
		case DIALOG_ADVANCE_CONDITION.OPENED_BREEDING_SCREEN:
			advanceCondition = Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.BREEDING_SCREEN;
			break;
			
		case DIALOG_ADVANCE_CONDITION.GLOBAL_POPULATION_DETAILS_OPENED:
			// Tops cookies up whenever they are below 300. The condition passes only when the open
			// node details panel belongs to leader creatures; any other node panel keeps the line
			// waiting.
			if (g.Cookies < 300) {
				g.UpdateCookies(300);
				Singleton<NotificationController>.Instance.SpawnNotification(new Notification("+300 Cookies!", "Awesome Biscuit"));
			}
			
			if (Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController != null && Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.NodeCreaturesRole == CREATURE_ROLE.LEADER) {
				advanceCondition = true;
			}
			break;
			
		case DIALOG_ADVANCE_CONDITION.UPGRADE_PANEL_OPENED:
			UpgradePanelController upc = FindObjectOfType<UpgradePanelController>();
			
			if (upc != null) {
				advanceCondition = true;
			}
			break;

		case DIALOG_ADVANCE_CONDITION.POPULATION_UPGRADED:
			// Four matches the floor that DialogCompleted enforces after the production intro.
			advanceCondition = g.PopulationLimit >= 4;
			break;
			
		case DIALOG_ADVANCE_CONDITION.EVOLUTIONS_PANEL_OPENED:
			EvolutionsPanelController epc = FindObjectOfType<EvolutionsPanelController>();
			
			if (epc != null) {
				advanceCondition = true;
			}
			break;
			
		case DIALOG_ADVANCE_CONDITION.OPEN_RADS_PANEL:
			RADsPanelController rpc = FindObjectOfType<RADsPanelController>();
			
			if (rpc != null) {
				advanceCondition = true;
			}
			break;
			
		case DIALOG_ADVANCE_CONDITION.OPEN_RAIDS_PANEL:
			RaidPanelController raidPanelController = FindObjectOfType<RaidPanelController>();
			
			if (raidPanelController != null) {
				advanceCondition = true;
			}
			break;
		}
		
		// if we met the condition, advance to the next dialog
		if (advanceCondition) {
			DialogController.AdvanceConditionMet();
		}
	}
	
	/// <summary>
	/// With no dialog on screen, the button shows the front of the queue, or else the first active
	/// quest even if already finished, because ShowDialog does not check the finished list. During
	/// POWERS_INTRO it closes that dialog and returns before refreshing the button. During
	/// DIALOG_SKIPPED it shows a try-again notification, and for any other current sequence it does
	/// nothing.
	/// </summary>
	public void GodsDialogButtonPressed () {
		// can do through animating controller, but its too performance heavy in a hot open tree situation
		if (CurrentDialogSequence == DIALOG_SEQUENCE.POWERS_INTRO || CurrentDialogSequence == DIALOG_SEQUENCE.NONE) {
			AudioController.PlaySelectSFX();
			// be paranoid about the sequence unlink before we close the dialog
			if (CurrentDialogSequence == DIALOG_SEQUENCE.POWERS_INTRO) {
				DialogController.Close();
				return;
			} else {
				// if there are dialogs waiting to show, show them first
				if (Dialogs.Count > 0) {
					ShowDialog(Dialogs[0]);
					// otherwise just show the next quest instead of the proximal for maximum chance to complete a status
				} else if (ActiveQuests.Count > 0) {
					ShowDialog(ActiveQuests[0]);
				}
			}
			UpdateGodsDialogButtonState();
		} else if (CurrentDialogSequence == DIALOG_SEQUENCE.DIALOG_SKIPPED) {
			// display 'unable to complete purchase right now, try again later' notification
			Singleton<NotificationController>.Instance.SpawnTryAgainLaterNotification();
		}
	}
	
	// DEBUG
	
	public void ShowPastDialogs () {
		// Opens the panel listing past dialogs under the global overlay; the returned instance is
		// not kept here.
		PastDialogPanelPrefab.GetPooledInstance<PastDialogPanelController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
	}
}
