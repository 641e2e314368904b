/*
 * Serves as the one hub of the game's screen UI: it holds shared atlases, fonts, prefabs and HUD
 * widgets, tracks the open GAME_SCREEN, and turns key presses into screen switches, derp role
 * changes, potions and toggles. Awake hides the screen panels and subscribes to data-load and
 * species events. GameStateLoaded then opens the saved screen through OpenScreen, which hides the
 * old screen, shows the new one and fires OnScreenChanged. Update sends Escape to the newest
 * panel, a shown battle's retreat or quitting, and other keys through CheckHotKeyPressed, whose
 * handlers run in order until one reports the key handled.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;
using System.Collections.Generic;
using System;

public class GlobalUIController : Singleton<GlobalUIController> {

	/// <summary>
	/// SetAreaButtonStates casts this value to an int and uses it as an index into
	/// AreaButtonControllers, so the enum order and the list order must match.
	/// </summary>
	public GAME_SCREEN CurrentScreen;

	public UIAtlas GodsAtlas = null;
	public UIAtlas GUI1Atlas = null;
	public UIAtlas GUI2Atlas = null;
	public UIAtlas GUI3Atlas = null;

	public UIFont NormalFont = null;
	public UIFont MonospacedFont = null;

	/// <summary>
	/// Entry i must be the button for GAME_SCREEN value i. ScreenSelected also finds the pressed
	/// button here, so every area button must be listed.
	/// </summary>
	public List<AreaButtonController> AreaButtonControllers = null;
	
	/// <summary>
	/// OpenScreen and GameStateLoaded look screens up here by GameScreen with Find. A screen that
	/// can be opened needs an entry, because a missing one yields null and the call made on it
	/// right after fails.
	/// </summary>
	public List<ScreenController> ScreenControllers = new List<ScreenController>();
	public ScreenController CurrentScreenController = null;

	/// <summary>
	/// Used as a stack with the newest panel last. Escape closes only the last entry, and
	/// CloseAllOpenGamePanels walks from the end so indexes stay valid if a closed panel drops out
	/// of the list.
	/// </summary>
	public List<CloseablePanel> OpenGamePanels = new List<CloseablePanel>();

	/// <summary>
	/// CloseAllActionMenus walks this list and skips menus marked StayOpenByDefault unless it is
	/// forced.
	/// </summary>
	public List<ActionMenuController> OpenActionMenuControllers = new List<ActionMenuController>();

	public UIGrid ScreenItemsGrid = null;

	/// <summary>
	/// Start fills in from and to after the first layout. PlayForward slides the UI to the hidden
	/// position and PlayReverse slides it back to the shown one.
	/// </summary>
	public TweenPosition ScreenUITweenPosition = null;

	/// <summary>
	/// Plays alongside ScreenUITweenPosition. SpeciesChanged rewrites the tooltip found on its
	/// parent.
	/// </summary>
	public TweenRotation ScreenUIToggleArrowRotation = null;

	public Transform UIRoot = null;
	public Transform GlobalOverlayUI = null;
	public Transform ScreenUI = null;
	public Transform UnadjustedScreenUI = null;

	// prefabs
	public GameObject IntroUIPrefab = null;
	public NodeDetailsController NodeDetailsPrefab = null;
	public UpgradePanelController UpgradePanelPrefab = null;
	public FloatingLabelController FloatingLabelControllerPrefab = null;
	public GiftSpawnController GiftSpawnControllerPrefab = null;
	public CandySpawnController CandySpawnControllerPrefab = null;
	public DailySpinSpawnController DailySpinSpawnControllerPrefab = null;
	public SlurpySpawnController SlurpySpawnControllerPrefab = null;
	public TradePanelController TradePanelControllerPrefab = null;
	public SortSelectController SortSelectControllerPrefab = null;
	public ArtifactSpawnController ArtifactSpawnControllerPrefab = null;
	public ClickLabel ClickLabelPrefab = null;
	public DerpsActionMenuController DerpsActionMenuControllerPrefab = null;
	
	public GameObject SlurpiesButton = null;
	public GameObject SpecialOfferNag = null;
	public UILabel SlurpyCountLabel = null;

	public GameObject VideoAdButton = null;
	public UISprite GodSprite;

	public ScrollWheelScale ScrollWheelScaleWidget = null;

	public UITexture WorldBackgroundTexture = null;
	public UILabel EnergyLabel = null;
	public UISprite EnergyMeter = null;
	public UILabel CookieCountLabel = null;

	public bool SkipBattleAnimation = false;
	public bool DisplayStatDeltasAsPercentages = false;

	public bool ToastNotifications = true;
	public bool ShowTooltips = true;
	/// <summary>
	/// While true, SpawnFloatingLabel shows nothing unless its caller forces it.
	/// </summary>
	public bool LowAnimationMode = true;

	/// <summary>
	/// Called in list order at the end of every OpenScreen, including the first one from
	/// GameStateLoaded, so listeners see the new CurrentScreen and CurrentScreenController.
	/// </summary>
	public List<Action> OnScreenChanged = new List<Action>();

	/// <summary>
	/// When its NodeCreaturesRole matches a creature's role, promotions target its background and
	/// UpdateNodeDetailsInfoForRole refreshes its numbers.
	/// </summary>
	public NodeDetailsController CurrentNodeDetailsController = null;

	/// <summary>
	/// UNKNOWN means no node is hovered. Any other value makes TriggerHoveredNodeActions run mass
	/// actions for that role, and it blocks TriggerGlobalActions. OpenScreen and the hover-out
	/// callbacks reset it.
	/// </summary>
	public CREATURE_ROLE CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
	/// <summary>
	/// These three card slots are only read here. CurrentSelectedCreatureCardController picks from
	/// them with the pressed card first, then the hovered card, then the menued card.
	/// </summary>
	public StandardCreatureCardController CurrentHoveredCreatureCardController = null;
	public StandardCreatureCardController CurrentMenuedCreatureCardController = null;
	public StandardCreatureCardController CurrentPressedCreatureCardController = null;

	/// <summary>
	/// ToggleUnassignedDerpsPanel flips this before it acts, so afterwards it always holds the
	/// state that was just shown.
	/// </summary>
	public bool UnassignedDerpsShown = true;

	private PowerActionMenuController PowersActionMenuController = null;

	protected GlobalUIController () { } // guarantee this will be always a singleton only - can't use the constructor!
	
	/// <summary>
	/// Hooks GameStateLoaded to DataController and SpeciesChanged to PopulationController here. The
	/// screen is only opened once data has loaded, and until then CurrentScreen defaults to
	/// breeding.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		// workaround to prevent screens from displaying in inspector! (as nested children...otherwise positions are tainted)
		foreach(ScreenController sc in ScreenControllers) {
			sc.PanelRevealTweenAlpha.gameObject.SetActive(false);
		}

		// Creates a new intro UI under UIRoot each time this singleton wakes.
		NGUITools.AddChild(UIRoot.gameObject, IntroUIPrefab);

		CurrentScreen = GAME_SCREEN.BREEDING_SCREEN;
		Singleton<DataController>.Instance.OnGameStateLoaded.Add(GameStateLoaded);
		Singleton<PopulationController>.Instance.OnSpeciesChanged.Add(SpeciesChanged);
		SlurpiesButton.GetComponent<TooltipTool>().TooltipText = "[00FF00]Slurpy Trading![-]\nBuy more Slurpies, trade with the Gods or activate ancient Artifacts!";
		VideoAdButton.GetComponent<TooltipTool>().TooltipText = "Watch a video ad, get a FREE [00FF00]Gift[-]!";
	}
	
	/// <summary>
	/// Area buttons are set right away, but the tween endpoints wait one frame so the anchored
	/// widget has its final localPosition. For example, a panel laid out at y = 20 gives from.y =
	/// 20 and to.y = 20 - 514 = -494.
	/// </summary>
	private IEnumerator Start () {
		SetAreaButtonStates();
		yield return Yielders.EndOfFrame; // need to wait until the UIWidget updates!
		ScreenUITweenPosition.from = ScreenUITweenPosition.transform.localPosition;
		ScreenUITweenPosition.to = ScreenUITweenPosition.transform.localPosition + new Vector3(0, -514.0f, 0);
	}

	private void Update () {
		// Escape has a fixed order: close the newest open panel, otherwise retreat from a battle
		// panel that is on screen, and only then quit.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(OpenGamePanels.Count > 0) { // close all panels in reverse order (most recent panel first)
				OpenGamePanels[OpenGamePanels.Count-1].CloseButtonPressed();
			} else if(CurrentScreen == GAME_SCREEN.WARFARE_SCREEN && WarfareScreenController.Instance.BattlePanelController != null && WarfareScreenController.Instance.ShowBattlePanelOnScreen) {
				WarfareScreenController.Instance.BattlePanelController.RetreatButtonPressed();
			} else {
				Singleton<GameController>.Instance.QuitGame();
			}
		} else {
			// The search runs only on frames where some key went down. An active UIInputOnGUI
			// means text entry is live, so single-key shortcuts are skipped, and they are also
			// skipped on the splash screen.
			if(Input.anyKeyDown) {
				UIInputOnGUI inputOnGUI = FindObjectOfType<UIInputOnGUI>();
				if(inputOnGUI == null && !Singleton<GameController>.Instance.OnSplashScreen) { // no one should be editing text - safe to use single key shortcuts
					CheckHotKeyPressed();
				}
			}
		}
	}

	/// <summary>
	/// ARTIFACTS maps to GUI3Atlas. An unmapped value logs a warning and falls back to GUI1Atlas
	/// rather than returning null.
	/// </summary>
	public UIAtlas UIAtlasForAtlasType(ATLAS_TYPE atlas) {
		switch(atlas) {
		case ATLAS_TYPE.GODS:
			return GodsAtlas;
		case ATLAS_TYPE.GUI1:
			return GUI1Atlas;
		case ATLAS_TYPE.GUI2:
			return GUI2Atlas;
		case ATLAS_TYPE.ARTIFACTS:
			return GUI3Atlas;
		default:
			Debug.LogWarning("forgot to map atlas type!");
			return GUI1Atlas;
		}
	}

	/// <summary>
	/// Order decides which meaning a key gets. Plain 1 switches to the breeding screen, but with
	/// Shift the screen handler refuses. Shift+1 then passes the power check (unless a power uses
	/// that key) and the derp handlers, which return -1 because no X/U/C/V/B was pressed, so it
	/// reaches TriggerPotionActions and uses an energy potion.
	/// </summary>
	private void CheckHotKeyPressed() {
		if(TriggerScreenOrPanelAction()) return;

		if(TriggerPowers()) return;

		// hovering over nodes
		if(TriggerHoveredNodeActions()) return;

		if(TriggerActionsFromCardSelected()) return;

		if(TriggerGlobalActions()) return;
		
		if(TriggerPotionActions()) return;

		if(OtherKeyActions()) return;
	}

	/// <summary>
	/// Screen keys 2 to 4 only work once the matching intro dialog has finished. Otherwise the key
	/// is not consumed and falls through to later handlers. M and E always consume the key: they
	/// close their panel if one exists, or close every open panel and then open it.
	/// </summary>
	private bool TriggerScreenOrPanelAction() {
		if(Singleton<TutorialController>.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.NONE && !Input.GetKey(KeyCode.LeftShift) && ! Input.GetKey(KeyCode.RightShift)) { // don't allow screen or panel change if tutorial is happening, or shift is being held!
			// screens
			if(Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1)) {
				Singleton<GlobalUIController>.Instance.ScreenSelectTriggered(GAME_SCREEN.BREEDING_SCREEN);
				return true;
			}
			if(Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2)) {
				if(g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO)) {
					Singleton<GlobalUIController>.Instance.ScreenSelectTriggered(GAME_SCREEN.PRODUCTION_SCREEN);
					return true;
				}
			}
			if(Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3)) {
				if(g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.WARFARE_INTRO)) {
					Singleton<GlobalUIController>.Instance.ScreenSelectTriggered(GAME_SCREEN.WARFARE_SCREEN);
					return true;
				}
			}
			if(Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4)) {
				if(g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.RESEARCH_INTRO)) {
					Singleton<GlobalUIController>.Instance.ScreenSelectTriggered(GAME_SCREEN.RESEARCH_SCREEN);
					return true;
				}
			}

			// panels
			if(Input.GetKeyDown(KeyCode.M)) {
				MutationsPanelController mpc = FindObjectOfType<MutationsPanelController>();
				if(mpc == null) {
					CloseAllOpenGamePanels();
					BreedingScreenController.Instance.MutationsButtonPressed();
				} else {
					mpc.CloseButtonPressed();
				}
				return true;
			}
			if(Input.GetKeyDown(KeyCode.E)) {
				EvolutionsPanelController epc = FindObjectOfType<EvolutionsPanelController>();
				if(epc == null) {
					CloseAllOpenGamePanels();
					BreedingScreenController.Instance.EvolutionsButtonPressed();
				} else {
					epc.CloseButtonPressed();
				}
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Powers are checked in list order and the first whose hotkey went down wins. HotKey must hold
	/// a KeyCode member name, because Enum.Parse throws on anything else, and the name is parsed
	/// again on every key-down frame.
	/// </summary>
	private bool TriggerPowers() {
		for(int i = 0; i < Singleton<DataController>.Instance.GameData.Powers.Count; i++) {
			Power p = Singleton<DataController>.Instance.GameData.Powers[i];
			if(!string.IsNullOrEmpty(p.HotKey)) {
				KeyCode kc = (KeyCode)Enum.Parse(typeof(KeyCode), p.HotKey);
				if(Input.GetKeyDown(kc)) {
					Singleton<PowersController>.Instance.TryToTriggerPower(p, true, true);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns false when the chosen card is the pressed card, and also when nothing is chosen and
	/// no card is pressed (both null), so the key falls through. In derpsActioned, -1 means no key
	/// matched, 0 means matched but refused, and a positive value counts the derps changed.
	/// </summary>
	private bool TriggerActionsFromCardSelected() {
		StandardCreatureCardController scc = CurrentSelectedCreatureCardController();
		if(scc == CurrentPressedCreatureCardController) {
			return false;
		}
		if(scc == null || scc.Creature.isFighting) { // return if derp is in battle
			return false;
		}

		// Looked up before any action runs, so it reflects whether a derps menu was open when the
		// key was pressed.
		DerpsActionMenuController dam = FindObjectOfType<DerpsActionMenuController>();
		int derpsActioned = -1;

		// With Shift held, the card stands for its whole role, as if its node were hovered.
		// Without Shift, leaders get no single-card keys.
		if(KeyModifierHeld()) {
			derpsActioned = TriggerMassDerpActions(scc.Creature.Role);
		} else {
			if(scc.Creature.Role == CREATURE_ROLE.LEADER) {
				return false;
			}
			
			if(Input.GetKeyDown(KeyCode.Z) && Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.PRODUCTION_INTRO) {
				// Promotion can fail, which gives 0 and the error sound. The other single-card
				// actions below always count as 1.
				derpsActioned = scc.PromoteToRole(CREATURE_ROLE.LEADER, true) ? 1 : 0;
			} else if(Input.GetKeyDown(KeyCode.X) && g.DialogsStarted.Contains((int)DIALOG_SEQUENCE.SACRIFICE_INTRO) && Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.PRODUCTION_INTRO) {
				scc.SacrificeCreature();
				derpsActioned = 1;
			} else if(Input.GetKeyDown(KeyCode.U) && scc.Creature.Role != CREATURE_ROLE.UNASSIGNED) {
				scc.MoveCardToUnassigned();
				derpsActioned = 1;
			} else if(Input.GetKeyDown(KeyCode.C) && g.DialogsStarted.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO)) {
				scc.SetAsCookieProduction();
				derpsActioned = 1;
			} else if(Input.GetKeyDown(KeyCode.V) && g.DialogsStarted.Contains((int)DIALOG_SEQUENCE.WARFARE_INTRO)) {
				scc.SetAsSoldier();
				derpsActioned = 1;
			} else if(Input.GetKeyDown(KeyCode.B) && g.DialogsStarted.Contains((int)DIALOG_SEQUENCE.RESEARCH_INTRO)) {
				scc.SetAsResearch();
				derpsActioned = 1;
			}
		}
		// Menus close after a success if this card is the menued one or a derps action menu was
		// open.
		return DerpsKeyComboActioned(derpsActioned, scc == CurrentMenuedCreatureCardController || dam != null);
	}

	/// <summary>
	/// Only acts with Shift held, because TriggerMassDerpActions returns -1 otherwise, and in that
	/// case the key falls through.
	/// </summary>
	private bool TriggerHoveredNodeActions() {
		if(CurrentHoveredDerpNodeRole == CREATURE_ROLE.UNKNOWN) {
			return false;
		}

		int derpsActioned = TriggerMassDerpActions(CurrentHoveredDerpNodeRole);
		return DerpsKeyComboActioned(derpsActioned, false);
	}

	/// <summary>
	/// Runs only when no node is hovered and no card is chosen, and then uses the unassigned pool
	/// as the source role.
	/// </summary>
	private bool TriggerGlobalActions() {
		if(CurrentHoveredDerpNodeRole != CREATURE_ROLE.UNKNOWN || CurrentSelectedCreatureCardController() != null) {
			 return false;
		}

		int derpsActioned = TriggerMassDerpActions(CREATURE_ROLE.UNASSIGNED);
		return DerpsKeyComboActioned(derpsActioned, false);
	}

	/// <summary>
	/// Every branch needs Shift. A LEADER source stands for all three worker roles added together:
	/// for example, sacrificing 3 producers, 2 soldiers and 0 researchers returns 5. For C/V/B, a
	/// source equal to the target pulls unassigned derps into that role, while any other source
	/// moves its derps to the target.
	/// </summary>
	private int TriggerMassDerpActions(CREATURE_ROLE fromRole) {
		int derpsActioned = -1;
		if(KeyModifierHeld()) {
			if(Input.GetKeyDown(KeyCode.X) && g.DialogsStarted.Contains((int)DIALOG_SEQUENCE.SACRIFICE_INTRO) && Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.PRODUCTION_INTRO) { // sacrifice all
				if(fromRole == CREATURE_ROLE.LEADER) {
					derpsActioned = Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(CREATURE_ROLE.COOKIE_PRODUCTION);
					derpsActioned += Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(CREATURE_ROLE.SOLDIER);
					derpsActioned += Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(CREATURE_ROLE.RESEARCH);
				} else {
					derpsActioned = Singleton<PopulationController>.Instance.SacrificeAllCreaturesInRole(fromRole);
				}
			} else if(Input.GetKeyDown(KeyCode.U)) { // unassign all
				if(fromRole == CREATURE_ROLE.LEADER) {
					derpsActioned = Singleton<PopulationController>.Instance.UnassignFromRole(CREATURE_ROLE.COOKIE_PRODUCTION);
					derpsActioned += Singleton<PopulationController>.Instance.UnassignFromRole(CREATURE_ROLE.SOLDIER);
					derpsActioned += Singleton<PopulationController>.Instance.UnassignFromRole(CREATURE_ROLE.RESEARCH);
				} else {
					derpsActioned = Singleton<PopulationController>.Instance.UnassignFromRole(fromRole);
				}
			} else {
				// move to all of a particular type
				if(fromRole != CREATURE_ROLE.LEADER) {
					if(Input.GetKeyDown(KeyCode.C)) {
						if(fromRole == CREATURE_ROLE.COOKIE_PRODUCTION) {
							derpsActioned = Singleton<PopulationController>.Instance.MoveToRoleFromRole(CREATURE_ROLE.COOKIE_PRODUCTION, CREATURE_ROLE.UNASSIGNED, DRAFT_OPTION.PREFER_REAPERS);
						} else {
							derpsActioned = Singleton<PopulationController>.Instance.MoveToRoleFromRole(CREATURE_ROLE.COOKIE_PRODUCTION, fromRole, DRAFT_OPTION.PREFER_REAPERS);
						}
					} else if(Input.GetKeyDown(KeyCode.V)) {
						if(fromRole == CREATURE_ROLE.SOLDIER) {
							derpsActioned = Singleton<PopulationController>.Instance.MoveToRoleFromRole(CREATURE_ROLE.SOLDIER, CREATURE_ROLE.UNASSIGNED, DRAFT_OPTION.PREFER_REAPERS);
						} else {
							derpsActioned = Singleton<PopulationController>.Instance.MoveToRoleFromRole(CREATURE_ROLE.SOLDIER, fromRole, DRAFT_OPTION.PREFER_REAPERS);
						}
					} else if(Input.GetKeyDown(KeyCode.B)) {
						if(fromRole == CREATURE_ROLE.RESEARCH) {
							derpsActioned = Singleton<PopulationController>.Instance.MoveToRoleFromRole(CREATURE_ROLE.RESEARCH, CREATURE_ROLE.UNASSIGNED, DRAFT_OPTION.PREFER_REAPERS);
						} else {
							derpsActioned = Singleton<PopulationController>.Instance.MoveToRoleFromRole(CREATURE_ROLE.RESEARCH, fromRole, DRAFT_OPTION.PREFER_REAPERS);
						}
					}
				}
			}
		}
		return derpsActioned;
	}

	/// <summary>
	/// Shift+1 to 5 picks a potion. The key is consumed whether or not the potion works, and the
	/// sound tells the player which happened.
	/// </summary>
	private bool TriggerPotionActions() {
		bool actionTriggered = false;
		bool potionTriggered = false;
		if(KeyModifierHeld()) {
			// potions
			if(Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1)) {
				actionTriggered = true;
				potionTriggered = Singleton<PotionsMenuController>.Instance.TryToUseEnergyPotion();
			} else if(Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2)) {
				actionTriggered = true;
				potionTriggered = Singleton<PotionsMenuController>.Instance.TryToUseBreedingPotion();
			} else if(Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3)) {
				actionTriggered = true;
				potionTriggered = Singleton<PotionsMenuController>.Instance.TryToUseHotMinutePotion();
			} else if(Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4)) {
				actionTriggered = true;
				potionTriggered = Singleton<PotionsMenuController>.Instance.TryToUseFarsightPotion();
			} else if(Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5)) {
				actionTriggered = true;
				potionTriggered = Singleton<PotionsMenuController>.Instance.TryToUseTimeWarpPotion();
			}
		}
		if(actionTriggered) {
			if(potionTriggered) {
				AudioController.PlaySelectSFX();
			} else {
				AudioController.PlayErrorSFX();
			}
		}
		return actionTriggered;
	}

	private bool OtherKeyActions() {
		// Marks that a handled key was pressed. The key press is consumed even when the action is
		// refused.
		bool keyHandled = false;
		// Chooses the select sound over the error sound for a handled key.
		bool keyTriggered = false;

		if(Input.GetKeyDown(KeyCode.T)) {
			Singleton<PowersController>.Instance.ToggleTimeWarpPause();
			keyHandled = true;
			// Counts as a success only if a TIME_WARP power is active after the toggle.
			keyTriggered = (g.ActivePowers.Find (i => i.PowerType == POWER_TYPE.TIME_WARP) != null);
		} else if(Input.GetKeyDown(KeyCode.K)) { // K for kull
			keyHandled = true;
			if(g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.PRODUCTION_INTRO)) {
				BreedingScreenController.Instance.ToggleAutoSacrifice();
				keyTriggered = true;
			}
		} else if(Input.GetKeyDown(KeyCode.N)) {
			keyHandled = true;
			if(Singleton<TutorialController>.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.NONE) { // don't want any playing with the tutorials going on!
				ToggleUnassignedDerpsPanel();
				keyTriggered = true;
			}
		}

		if(keyHandled) {
			if(keyTriggered) {
				AudioController.PlaySelectSFX();
			} else {
				AudioController.PlayErrorSFX();
			}
		}

		return keyHandled;
	}

	/// <summary>
	/// Turns the derp action count into the handler result. Negative is not handled. Zero plays the
	/// error sound but is still handled. A positive count closes non-sticky action menus when
	/// asked, or when any card menu is open, and then plays the select sound.
	/// </summary>
	private bool DerpsKeyComboActioned(int derpsActioned, bool closeMenusIfActioned) {
		if(derpsActioned > 0) {		
			if(closeMenusIfActioned || Singleton<GlobalUIController>.Instance.CurrentMenuedCreatureCardController != null) {
				CloseAllActionMenus(false);
			}
			AudioController.PlaySelectSFX();
			return true;
		} else if(derpsActioned == 0) {
			AudioController.PlayErrorSFX();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Either Shift key counts. Mass derp actions and potions require it, and screen and panel keys
	/// are refused while it is held.
	/// </summary>
	private bool KeyModifierHeld() {
		if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the UI object for a creature's new role: the open node details background when it
	/// shows that role, otherwise the target for the current screen. It returns null when the role
	/// is not the one that screen shows, for example a soldier while on the production screen.
	/// </summary>
	public UnityEngine.GameObject GetGameObjectForPromotion(Creature c) {
		if(CurrentNodeDetailsController != null && CurrentNodeDetailsController.NodeCreaturesRole == c.Role) { // open node details panel of a derp
			return CurrentNodeDetailsController.BackgroundSprite.gameObject;
		} else {
			switch(CurrentScreen) {
			case GAME_SCREEN.PRODUCTION_SCREEN:
				if(c.Role == CREATURE_ROLE.COOKIE_PRODUCTION) {
					return ProductionScreenController.Instance.BakeNode.gameObject;
				}
				break;
			case GAME_SCREEN.BREEDING_SCREEN:
				if(c.Role == CREATURE_ROLE.LEADER) {
					if(c.Sex == SEX.MALE) {
						return BreedingScreenController.Instance.MaleLeaderUIParent;
					} else {
						return BreedingScreenController.Instance.FemaleLeaderUIParent;
					}
				}
				break;
			case GAME_SCREEN.WARFARE_SCREEN:
				if(c.Role == CREATURE_ROLE.SOLDIER) {
					return Singleton<GlobalUIController>.Instance.ScreenUI.gameObject;
				}
				break;
			case GAME_SCREEN.RESEARCH_SCREEN:
				if(c.Role == CREATURE_ROLE.RESEARCH) {
					return Singleton<GlobalUIController>.Instance.ScreenUI.gameObject;
				}
				break;
			}
		}
		return null;
	}
	
	/// <summary>
	/// A pressed card that is inactive in the hierarchy is skipped. A pressed card with its trigger
	/// disabled returns null and blocks the hovered and menued fallbacks. The hovered and menued
	/// cards need an enabled trigger and an active object.
	/// </summary>
	private StandardCreatureCardController CurrentSelectedCreatureCardController() { // Pressed/Menued 1st, as pressed activates menued
		if(CurrentPressedCreatureCardController != null && CurrentPressedCreatureCardController.gameObject.activeInHierarchy) {
			if(!CurrentPressedCreatureCardController.ActionMenuTriggerButton.isEnabled) { // lock derp active, don't return!
				return null;
			} else {
				return CurrentPressedCreatureCardController;
			}
		} else if(CurrentHoveredCreatureCardController != null && CurrentHoveredCreatureCardController.ActionMenuTriggerButton.isEnabled && CurrentHoveredCreatureCardController.gameObject.activeInHierarchy) {
			return CurrentHoveredCreatureCardController;
		} else if(CurrentMenuedCreatureCardController != null && CurrentMenuedCreatureCardController.ActionMenuTriggerButton.isEnabled && CurrentMenuedCreatureCardController.gameObject.activeInHierarchy) {
			return CurrentMenuedCreatureCardController;
		}
		return null;
	}

	public void CloseAllOpenGamePanels () { // close all panels in reverse order (most recent panel first)
		for(int i = OpenGamePanels.Count-1; i >= 0; i--) {
			OpenGamePanels[i].CloseButtonPressed();
		}
	}

	/// <summary>
	/// Deactivating the nag first makes UpdateSpecialOfferNag treat it as newly shown, so its
	/// animation restarts when offers exist.
	/// </summary>
	protected override void GameStateChanged (GameState gs) {
		base.GameStateChanged(gs);

		CurrentScreen = GAME_SCREEN.BREEDING_SCREEN;
		SpecialOfferNag.SetActive(false); // special offer stuff
		UpdateSpecialOfferNag();
	}

	/// <summary>
	/// The nag is turned on and the timer is scheduled only when it is not already active, so
	/// repeated calls while it is shown do not stack Invoke timers. It is hidden when no special
	/// offer items are available.
	/// </summary>
	public void UpdateSpecialOfferNag() {
		List<ShopItemData> availableSpecialOfferItems = Singleton<IAPController>.Instance.AvailableShopItemsForArea(SHOP_AREA.SPECIAL_OFFERS);
		
		if(availableSpecialOfferItems.Count > 0) {
			if(!SpecialOfferNag.activeInHierarchy) {
				SpecialOfferNag.SetActive(true);
				SpecialOfferNag.GetComponent<TweenRotation>().enabled = true;
				SpecialOfferNag.GetComponent<TweenPosition>().enabled = true;
				Invoke("DisableSpecialOfferNagAnimation", 15.0f); // disable annoying animation after 15s
			}
		} else {
			SpecialOfferNag.SetActive(false);
		}
	}

	/// <summary>
	/// Stopping the tweens leaves the nag wherever it stopped, so it is reset to identity rotation
	/// and the position tween's start.
	/// </summary>
	private void DisableSpecialOfferNagAnimation() {
		SpecialOfferNag.GetComponent<TweenRotation>().enabled = false;
		SpecialOfferNag.GetComponent<TweenPosition>().enabled = false;
		SpecialOfferNag.transform.rotation = Quaternion.identity;
		SpecialOfferNag.transform.localPosition = SpecialOfferNag.GetComponent<TweenPosition>().from;
	}

	/// <summary>
	/// CurrentScreenController is set before OpenScreen. Because the screen passed equals
	/// CurrentScreen, OpenScreen skips the hide step and only shows it, without sound.
	/// </summary>
	public void GameStateLoaded() {
		CurrentScreenController = ScreenControllers.Find (i => i.GameScreen == CurrentScreen);
		ScrollWheelScaleWidget.UpdateScrollContentScale();
		UpdateEnergyUI();
		UpdateSlurpiesCountLabel();
		OpenScreen(CurrentScreen, false);
		SetWorldBackground();
	}

	private void SpeciesChanged(Species s) {
		TooltipTool tt = ScreenUIToggleArrowRotation.GetComponentInParent<TooltipTool>();
		// The hotkey text for N is appended after the species name.
		tt.TooltipText = "Hide / Reveal the unassigned " + s.SpeciesName + "." + SBUtils.HotKeyString("N");
	}

	public void SetWorldBackground() {
		WorldBackgroundTexture.mainTexture = SBUtils.TextureForWorldType(g.CurrentWorld);
	}

	public void UpdateEnergyUI() {
		EnergyLabel.text = NumberFormatting.MegaFormat(g.Energy, false) + "/" + NumberFormatting.MegaFormat(g.EnergyLimit);
		// The fill is the energy ratio, for example 30 / 120 = 0.25.
		EnergyMeter.fillAmount = (float)g.Energy / (float)g.EnergyLimit;
	}

	public void UpdateSlurpiesCountLabel() {
		SlurpyCountLabel.text = NumberFormatting.MegaFormat(g.DerpySlurps, true);
	}

	/// <summary>
	/// UIButton.current is the button NGUI is firing for. It must appear in AreaButtonControllers,
	/// or Find returns null and reading GameScreen fails.
	/// </summary>
	public void ScreenSelected () { // receiving call from button press
		GAME_SCREEN screen = AreaButtonControllers.Find (i => i.ScreenSelectButton == UIButton.current).GameScreen;
		ScreenSelectTriggered(screen);
	}

	/// <summary>
	/// Choosing the screen that is already open opens its node details panel instead of reopening
	/// the screen.
	/// </summary>
	public void ScreenSelectTriggered (GAME_SCREEN screen) {
		if(screen != CurrentScreen) {
			CloseAllOpenGamePanels();
			OpenScreen(screen, true);
		} else {
			CurrentScreenController.OpenNodeDetailsPanel();
		}
	}

	/// <summary>
	/// Unlike ScreenSelectTriggered, this also closes non-sticky action menus and does nothing when
	/// the screen is already open.
	/// </summary>
	public void SwitchScreenIfNeeded(GAME_SCREEN newScreen) { // used as a NGUI callback
		if(CurrentScreen != newScreen) {
			CloseAllOpenGamePanels();
			CloseAllActionMenus(false);
			OpenScreen(newScreen, true);
		}
	}

	/// <summary>
	/// The old screen is hidden only on a real change. The hovered role is reset because the old
	/// screen's node hover no longer applies. Listeners run last so they see the updated state.
	/// </summary>
	public void OpenScreen (GAME_SCREEN screen, bool playSFX) {
		if(playSFX) {
			AudioController.PlaySelectSFX();
		}

		if(CurrentScreen != screen) {
			ScreenController closeMeAndHide = ScreenControllers.Find(i => i.GameScreen == CurrentScreen);
			closeMeAndHide.HideScreenController();
		}
		CurrentScreen = screen;
		ScreenController sc = ScreenControllers.Find (i => i.GameScreen == CurrentScreen);
		CurrentScreenController = sc;
		sc.ShowScreenController();
		SetAreaButtonStates();
		SetGodForScreen();
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
		for(int i = 0; i < OnScreenChanged.Count; i++) {
			OnScreenChanged[i]();
		}
	}

	/// <summary>
	/// An unlock level of 0 or below sets an empty sprite name, which clears the god portrait for
	/// that screen.
	/// </summary>
	public void SetGodForScreen() {
		switch(CurrentScreen) {
		case GAME_SCREEN.BREEDING_SCREEN:
			GodSprite.spriteName = g.VitaUnlockLevel <= 0 ? string.Empty : "Vita";
			break;
		case GAME_SCREEN.PRODUCTION_SCREEN:
			GodSprite.spriteName = g.FortuaUnlockLevel <= 0 ? string.Empty : "Fortua";
			break;
		case GAME_SCREEN.WARFARE_SCREEN:
			GodSprite.spriteName = g.TundaUnlockLevel <= 0 ? string.Empty : "Tunda";
			break;
		case GAME_SCREEN.RESEARCH_SCREEN:
			GodSprite.spriteName = g.LokoUnlockLevel <= 0 ? string.Empty : "Loko";
			break;
		}
	}

	/// <summary>
	/// The open state comes from the index matching the CurrentScreen value.
	/// </summary>
	private void SetAreaButtonStates() {  // visuals only - no true behavior change
		for(int i = 0; i < AreaButtonControllers.Count; i++) {
			if(i == (int)CurrentScreen) {
				AreaButtonControllers[i].Open();
			} else {
				AreaButtonControllers[i].Close();
			}
		}
	}

	/// <summary>
	/// Passing true also closes menus marked StayOpenByDefault.
	/// </summary>
	public void CloseAllActionMenus(bool forceCloseMenus) { // does not close active node menus
		foreach(ActionMenuController amc in OpenActionMenuControllers) {
			if(!amc.StayOpenByDefault || forceCloseMenus) {
				amc.CloseMenu(false);
			}
		}
	}

	public void RemoveAllSpawns() {
		// Only one slurpy spawn is looked up, while candy, gift and daily spin spawns are returned
		// to their pools for every instance found.
		SlurpySpawnController sc = FindObjectOfType<SlurpySpawnController>();
		if(sc != null) sc.ReturnToPool();
	
		CandySpawnController[] cscs = FindObjectsOfType<CandySpawnController>();
		foreach(CandySpawnController c in cscs) c.ReturnToPool();
	
		GiftSpawnController[] gscs = FindObjectsOfType<GiftSpawnController>();
		foreach(GiftSpawnController g in gscs) g.ReturnToPool();
	
		DailySpinSpawnController[] dsscs = FindObjectsOfType<DailySpinSpawnController>();
		foreach(DailySpinSpawnController d in dsscs) d.ReturnToPool();
	}
	
	public void DestroyThenRepositionGrid(GameObject g, UIGrid grid) {
		StartCoroutine(_DestroyThenRepositionGrid(g, grid));
	}
	
	/// <summary>
	/// Deactivating hides the object at once. The grid is repositioned only after the frame ends,
	/// so the layout no longer includes the destroyed object. A null grid skips the reposition.
	/// </summary>
	private IEnumerator _DestroyThenRepositionGrid(GameObject g, UIGrid grid) {
		g.SetActive(false);
		NGUITools.Destroy(g);
		yield return Yielders.EndOfFrame;
		if(grid != null)  {
			grid.Reposition();
		}
	}

	////// IMPORTANT ACTIONS SO PLAYER KNOWS WHAT IS HAPPENING

	public void UpdateNodeDetailsInfoForRole(CREATURE_ROLE role) {
		// Only refreshes the panel when it is open for the role that changed.
		if(CurrentNodeDetailsController != null && CurrentNodeDetailsController.NodeCreaturesRole == role) {
			CurrentNodeDetailsController.UpdateInfoPanelNumbers();
		}
	}

	/// <summary>
	/// Returns null when low animation mode suppresses the label and forceShow is false, so callers
	/// must allow for null. Otherwise a pooled label is placed under GlobalOverlayUI and set up to
	/// follow the given parent.
	/// </summary>
	public FloatingLabelController SpawnFloatingLabel(string message, string spriteName, Color labelColor, Transform parent, int depth = 0, int fontSize = 80, bool forceShow = false) {
		if(!Singleton<GlobalUIController>.Instance.LowAnimationMode || forceShow) {
			FloatingLabelController flc = FloatingLabelControllerPrefab.GetPooledInstance<FloatingLabelController>(GlobalOverlayUI);
			flc.InitWithInfo(message, spriteName, labelColor, parent, depth, fontSize);
			return flc;
		}
		return null;
	}

	/// <summary>
	/// Updates every unassigned card plus the king and queen cards if they exist.
	/// </summary>
	public void LowAnimationToggled() {
		foreach(StandardCreatureCardController scc in Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers) {
			scc.UpdateForLowAnimationSetting();
		}
		if(BreedingScreenController.Instance.KingCreatureCardController != null) {
			BreedingScreenController.Instance.KingCreatureCardController.UpdateForLowAnimationSetting();
		}
		if(BreedingScreenController.Instance.QueenCreatureCardController != null) {
			BreedingScreenController.Instance.QueenCreatureCardController.UpdateForLowAnimationSetting();
		}
	}

	/// <summary>
	/// The pinch delta is scaled by 1/100, so 250 becomes a scroll of 2.5. It is ignored on screens
	/// without ScaleableUI.
	/// </summary>
	public void PinchZoomed(float delta) {
		if(CurrentScreenController.ScaleableUI != null) {
			ScrollWheelScaleWidget.OnScroll(delta / 100.0f);
		}
	}

	////// CREATURE GENERIC CARD STUFF

	public virtual void ButtonHoveredOver () {
		SetHoveredRole();
	}

	public virtual void ButtonHoveredOut () {
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
	}

	public void ButtonDraggedOver () {
		SetHoveredRole();
	}
	
	public void ButtonDraggedOut () {
		Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
	}

	/// <summary>
	/// Sets UNASSIGNED only while a pressed card whose creature is not already unassigned is
	/// hovered or dragged over this button, which targets the unassigned pool. Every other case
	/// clears the role to UNKNOWN.
	/// </summary>
	private void SetHoveredRole() {
		if(Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController != null && 
		   Singleton<GlobalUIController>.Instance.CurrentPressedCreatureCardController.Creature.Role != CREATURE_ROLE.UNASSIGNED) {
			Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNASSIGNED;
		} else {
			Singleton<GlobalUIController>.Instance.CurrentHoveredDerpNodeRole = CREATURE_ROLE.UNKNOWN;
		}
	}

	/// <summary>
	/// The state is flipped first. The instant path disables the tweens and snaps them to an
	/// endpoint, and the arrow's Euler from/to vectors become quaternions. Showing also re-anchors
	/// the population scroll view's parent widget. A notification reports the new state either way.
	/// </summary>
	public void ToggleUnassignedDerpsPanel(bool instant = false) {
		UnassignedDerpsShown = !UnassignedDerpsShown;
		if(UnassignedDerpsShown) {
			if(instant) {
				ScreenUITweenPosition.enabled = false;
				ScreenUITweenPosition.value = ScreenUITweenPosition.from;
				Singleton<PopulationController>.Instance.PopulationScrollView.GetComponentInParent<UIWidget>().UpdateAnchors();
				ScreenUIToggleArrowRotation.enabled = false;
				ScreenUIToggleArrowRotation.value = Quaternion.Euler(ScreenUIToggleArrowRotation.from);
			} else {
				ScreenUITweenPosition.PlayReverse();
				ScreenUIToggleArrowRotation.PlayReverse();
			}
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Unassigned Derps shown", string.Empty, SFX_TYPE.NONE, false));
		} else {
			if(instant) {
				ScreenUITweenPosition.enabled = false;
				ScreenUITweenPosition.value = ScreenUITweenPosition.to;
				ScreenUIToggleArrowRotation.enabled = false;
				ScreenUIToggleArrowRotation.value = Quaternion.Euler(ScreenUIToggleArrowRotation.to);
			} else {
				ScreenUITweenPosition.PlayForward();
				ScreenUIToggleArrowRotation.PlayForward();
			}
			Singleton<NotificationController>.Instance.SpawnNotification(new Notification("Unassigned Derps hidden", string.Empty, SFX_TYPE.NONE, false));
		}
	}
}
