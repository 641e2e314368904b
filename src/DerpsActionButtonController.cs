/*
 * Drives one button in the population-wide action menu; its behaviour depends on a DERPS_ACTION
 * and on the game screen the menu was opened from. InitWithDetails stores both and calls
 * UpdateButtonUI, which chooses the sprites and label style, then rebuilds the tooltip.
 * ExecuteCallback calls UpdateButtonUI again, so changed state is redrawn. CheckIfButtonActionable
 * sets Actionable from tutorial progress, creature counts and limits read from several singleton
 * controllers. Update keeps the GENERAL button's countdown label current each frame.
 */
using UnityEngine;

public class DerpsActionButtonController : ActionButtonController {

	public DerpsActionItem derpsActionItem;

	public UILabel ButtonLabel;

	/// <summary>
	/// The male and female species sprites replace ButtonSprite only for NODE_DETAILS.
	/// </summary>
	public UISprite MaleSpeciesSprite;

	public UISprite FemaleSpeciesSprite;

	/// <summary>
	/// Screen the menu was opened from. It selects which creature list is counted, which role name
	/// appears in tooltips, and which upgrade text is shown.
	/// </summary>
	private GAME_SCREEN screenContext;

	public void InitWithDetails(float delay, Vector3 startPosition, DerpsActionItem dai, GAME_SCREEN context, Vector3 buttonTweenPositionFrom, Vector3 buttonTweenPositionTo) {
		base.InitWithDetails(delay, startPosition, dai, buttonTweenPositionFrom, buttonTweenPositionTo);
		this.derpsActionItem = dai;
		this.screenContext = context;
		this.UpdateButtonUI();
	}

	/// <summary>
	/// The label is hidden first, so only SetSprite can turn it back on (for GENERAL in a
	/// non-inactive mode, or for SORT). The tooltip is rebuilt last, after the sprite state is
	/// settled.
	/// </summary>
	private void UpdateButtonUI() {
		this.ButtonLabel.gameObject.SetActive(false);
		if (this.derpsActionItem.DerpsAction == DERPS_ACTION.NODE_DETAILS) {
			this.SetSprites();
		} else {
			this.SetSprite();
		}
		// GENERAL uses the monospaced font at size 42, placed 40 units below the icon. Every other
		// action uses the normal font at size 52, centred.
		if (this.derpsActionItem.DerpsAction == DERPS_ACTION.GENERAL) {
			this.ButtonLabel.bitmapFont = Singleton<GlobalUIController>.Instance.MonospacedFont;
			this.ButtonLabel.fontSize = 42;
			this.ButtonLabel.transform.localPosition = new Vector3(0f, -40f, 0f);
		} else {
			this.ButtonLabel.bitmapFont = Singleton<GlobalUIController>.Instance.NormalFont;
			this.ButtonLabel.fontSize = 52;
			this.ButtonLabel.transform.localPosition = Vector3.zero;
		}
		this.SetTooltipDescription();
	}

	protected override void Update() {
		base.Update();
		// Runs every frame but rewrites the label only for GENERAL while a general mode is on.
		// Remaining time is the auto-action period minus the time since the last general action,
		// clamped at zero. With 30 and 12.5 the label shows 17.5 seconds as formatted by SBUtils;
		// once the elapsed time passes 30 it shows zero rather than a negative value.
		if (this.derpsActionItem.DerpsAction == DERPS_ACTION.GENERAL && Singleton<PowersController>.Instance.GeneralMode != GENERAL_TUNDA_MODE.INACTIVE) {
			this.ButtonLabel.text = SBUtils.FormatSecondsAsTimeString(Mathf.Max(0f, WarfareScreenController.Instance.GeneralAutoActionTime - WarfareScreenController.Instance.TimeSinceGeneralAction));
		}
	}

	/// <summary>
	/// Shows the current species' male and female sprites and hides the single ButtonSprite.
	/// </summary>
	private void SetSprites() {
		this.ButtonSprite.gameObject.SetActive(false);
		this.MaleSpeciesSprite.gameObject.SetActive(true);
		this.FemaleSpeciesSprite.gameObject.SetActive(true);
		if (this.derpsActionItem.DerpsAction == DERPS_ACTION.NODE_DETAILS) {
			this.MaleSpeciesSprite.spriteName = Singleton<PopulationController>.Instance.CurrentSpecies.MaleSpriteName;
			this.FemaleSpeciesSprite.spriteName = Singleton<PopulationController>.Instance.CurrentSpecies.FemaleSpriteName;
		}
	}

	private void SetSprite() {
		this.ButtonSprite.gameObject.SetActive(true);
		this.MaleSpeciesSprite.gameObject.SetActive(false);
		this.FemaleSpeciesSprite.gameObject.SetActive(false);
		// Alpha and width are reset on every call so dimming from an earlier state does not carry
		// over. The cases below override them where needed.
		this.ButtonSprite.alpha = 1f;
		this.ButtonSprite.width = 98;
		switch(this.derpsActionItem.DerpsAction) {
				case DERPS_ACTION.GENERAL:
					this.ButtonSprite.spriteName = "Tunda-head";
					this.ButtonSprite.width = 120;
				// The general mode sets the tint and the label. INACTIVE is white at half alpha
				// with no label, FORGIVING is white with the countdown label, and STRICT is red
				// with the label.
				switch(Singleton<PowersController>.Instance.GeneralMode) {
		case GENERAL_TUNDA_MODE.INACTIVE:
			this.ButtonSprite.color = Color.white.ChangeAlpha(0.5f);
			this.ButtonLabel.gameObject.SetActive(false);
						break;
		case GENERAL_TUNDA_MODE.FORGIVING:
			this.ButtonSprite.color = Color.white;
			this.ButtonLabel.gameObject.SetActive(true);
						break;
		case GENERAL_TUNDA_MODE.STRICT:
			this.ButtonSprite.color = Color.red;
			this.ButtonLabel.gameObject.SetActive(true);
						break;
}
					break;
				case DERPS_ACTION.MASS_UNASSIGN:
					this.ButtonSprite.spriteName = "Modifiers_Sleep";
					break;
				case DERPS_ACTION.MASS_SACRIFICE:
					this.ButtonSprite.spriteName = "mass-sacrifice";
					break;
				case DERPS_ACTION.REAPER_TOGGLE:
					this.ButtonSprite.spriteName = "reaper";
					// Half alpha marks a toggle that is off. CheckIfButtonActionable leaves alpha
					// alone for reaper, auto-sacrifice and angel, so this state is kept.
					if (!Singleton<PowersController>.Instance.ReaperEnabled) {
						this.ButtonSprite.alpha = 0.5f;
					}
					break;
				case DERPS_ACTION.DRAFT_UNASSIGNED:
					this.ButtonSprite.spriteName = "summon";
					break;
				case DERPS_ACTION.UPGRADE:
					this.ButtonSprite.spriteName = "gold plus";
					break;
				case DERPS_ACTION.AUTO_SACRIFICE_LEADERS:
					this.ButtonSprite.spriteName = "auto-sacrifice";
					if (!Singleton<PopulationController>.Instance.AutoSacrificeOnReplace) {
						this.ButtonSprite.alpha = 0.5f;
					}
					break;
				case DERPS_ACTION.EVOLUTIONS:
					this.ButtonSprite.spriteName = "dna strand";
					break;
				case DERPS_ACTION.MUTATIONS:
					this.ButtonSprite.spriteName = "ColorBubbles";
					break;
				case DERPS_ACTION.ANGEL_TOGGLE:
				// The angel sprite is dimmed when inactive and switches to the green variant in
				// ONLY_PROMOTE_GREENIES mode.
				switch (Singleton<PowersController>.Instance.AngelMode)
				{
				case ANGEL_MODE.INACTIVE_NO_PROMOTION:
					this.ButtonSprite.spriteName = "angel";
					this.ButtonSprite.alpha = 0.5f;
					break;
				case ANGEL_MODE.PROMOTE_ANYONE_BETTER:
					this.ButtonSprite.spriteName = "angel";
					break;
				case ANGEL_MODE.ONLY_PROMOTE_GREENIES:
					this.ButtonSprite.spriteName = "angel-green";
					break;
				}
					break;
				case DERPS_ACTION.SORT:
					this.ButtonLabel.gameObject.SetActive(true);
					// Reads the stored unassigned-sort preference, using 0 when it is unset, casts
					// it to DERP_SORT_MODE and shows its description in the label.
					DERP_SORT_MODE sortMode = (DERP_SORT_MODE)Singleton<DataController>.Instance.CurrentGameState.GetIntPlayerPref("USER_PREF_UNASSIGNED_DERP_SORT_MODE", 0);
					this.ButtonLabel.text = "Sort:\n" + SBUtils.SortModeDescriptionForSortType(sortMode, true);
					this.ButtonSprite.spriteName = "Arrows";
					break;
				case DERPS_ACTION.RADS:
					this.ButtonSprite.spriteName = "RAD Point";
					break;
				default:
					// Unmapped actions log a warning and keep whatever spriteName the button last
					// had.
					Debug.LogWarning("forgot to map derps action spritename");
					break;
		}
	}

	public override void SetTooltipDescription() {
		base.SetTooltipDescription();
		// Cleared here, and again inside the REAPER and ANGEL cases, before appending. Most cases
		// append a coloured title, a description and a hotkey hint from SBUtils.HotKeyString.
		this.sb.Length = 0;
		switch(this.derpsActionItem.DerpsAction) {
		case DERPS_ACTION.GENERAL:
			// GENERAL takes its whole text from WarfareScreenController.UpdateGeneralTooltip.
			this.sb.Append(WarfareScreenController.Instance.UpdateGeneralTooltip());
				break;
			case DERPS_ACTION.MASS_UNASSIGN:
				this.sb.Append("[00FF00]");
				this.sb.Append("Unassign[-] all ");
				// The role name comes from mapping the screen context to a creature role, so the
				// same button reads differently on each screen.
				this.sb.Append(SBUtils.NameForCreatureRole(SBUtils.RoleForGameScreen(this.screenContext)));
				this.sb.Append(" Derps.");
				this.sb.Append(SBUtils.HotKeyString("Shift", "U"));
				break;
			case DERPS_ACTION.MASS_SACRIFICE:
				this.sb.Append("[FF4444]");
				this.sb.Append("Mass Sacrifice[-] all ");
				this.sb.Append(SBUtils.NameForCreatureRole(SBUtils.RoleForGameScreen(this.screenContext)));
				this.sb.Append(" Derps.");
				this.sb.Append(SBUtils.HotKeyString("Shift", "X"));
				break;
			case DERPS_ACTION.AUTO_SACRIFICE_LEADERS:
				this.sb.Append("Toggle ");
				this.sb.Append("[00FF00]");
				this.sb.Append("Auto Sacrificing[-] of creatures when they're unassigned.");
				this.sb.Append(SBUtils.HotKeyString("K"));
				break;
			case DERPS_ACTION.REAPER_TOGGLE:
				this.sb.Length = 0;
				if (Singleton<PowersController>.Instance.ReaperEnabled)
				{
					this.sb.Append("[00FF00]");
					this.sb.Append("Reaper Active[-]");
				}
				else
				{
					this.sb.Append("[FF4444]");
					this.sb.Append("Reaper Inactive[-]");
				}
				this.sb.Append("\n");
				this.sb.Append("When active the Reaper will auto - sacrifice Derps if they have lower stats than the current King or Queen.");
				// The reaper hotkey is looked up in the powers data by POWER_TYPE.REAPER. That
				// list must hold a REAPER entry, or reading HotKey from the null result throws.
				this.sb.Append(SBUtils.HotKeyString(Singleton<DataController>.Instance.GameData.Powers.Find((Power i) => i.PowerType == POWER_TYPE.REAPER).HotKey));
				break;
			case DERPS_ACTION.DRAFT_UNASSIGNED:
				this.sb.Append("[00FF00]");
				this.sb.Append("Draft[-] unassigned Derps to this job.");
				// CurrentNodeDetailsController must be set when this tooltip is built, because the
				// hotkey letter comes from its NodeCreaturesRole.
				this.sb.Append(SBUtils.HotKeyString("Shift", SBUtils.KeyForRole(Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.NodeCreaturesRole)));
				break;
			case DERPS_ACTION.UPGRADE:
				this.sb.Append("[00FF00]");
				// Screens without a case leave only the opening colour tag in the text.
				switch (this.screenContext)
				{
				case GAME_SCREEN.BREEDING_SCREEN:
					this.sb.Append("Upgrade[-] the global population limit.");
					break;
				case GAME_SCREEN.PRODUCTION_SCREEN:
					this.sb.Append("Upgrade[-] the number of Derps that can work in Production.");
					break;
				case GAME_SCREEN.WARFARE_SCREEN:
					this.sb.Append("Upgrade[-] the max army size limit.");
					break;
				case GAME_SCREEN.RESEARCH_SCREEN:
					this.sb.Append("Upgrade[-] the number of Derps you can have as researchers.");
					break;
				}
				break;
			case DERPS_ACTION.EVOLUTIONS:
				this.sb.Append("[00FF00]");
				this.sb.Append("Evolutions[-]: Unlock completely new species!");
				this.sb.Append(SBUtils.HotKeyString("E"));
				break;
			case DERPS_ACTION.MUTATIONS:
				this.sb.Append("[00FF00]");
				this.sb.Append("Mutations[-]: Earn points to unlock powerful mutations for your Derps.");
				this.sb.Append(SBUtils.HotKeyString("M"));
				break;
			case DERPS_ACTION.ANGEL_TOGGLE:
				this.sb.Length = 0;
			switch(Singleton<PowersController>.Instance.AngelMode) {
				case ANGEL_MODE.INACTIVE_NO_PROMOTION:
					this.sb.Append("[FF4444]");
					this.sb.Append("Angel - Inactive[-]");
					break;
				case ANGEL_MODE.PROMOTE_ANYONE_BETTER:
					this.sb.Append("[00FF00]");
					this.sb.Append("Angel - promote best Derp[-]");
					break;
				case ANGEL_MODE.ONLY_PROMOTE_GREENIES:
					this.sb.Append("[00FF00]");
					this.sb.Append("Angel - promote all green stats only[-]");
					break;
				}
				this.sb.Append("\n");
				this.sb.Append("When active the Angel will auto - leader Derps if they have higher stats than the current King or Queen.");
				this.sb.Append(SBUtils.HotKeyString("A"));
				break;
			case DERPS_ACTION.SORT:
				this.sb.Append("[00FF00]");
				this.sb.Append("Sort Derps[-]: Change how ");
				this.sb.Append(SBUtils.NameForCreatureRole(SBUtils.RoleForGameScreen(this.screenContext)));
				this.sb.Append(" Derps are sorted.");
				break;
			case DERPS_ACTION.NODE_DETAILS:
				this.sb.Append("View the Derps assigned to this role");
				break;
			case DERPS_ACTION.RADS:
				this.sb.Append("View or change your ");
				this.sb.Append("[00FF00]");
				this.sb.Append("RADs[-].");
				break;
			default:
				// Unmapped actions log a warning and get an empty tooltip from the cleared
				// builder.
				Debug.LogWarning("forgot to map derps action tooltip");
				break;
		}
		this.TooltipTool.TooltipText = this.sb.ToString();
	}

	/// <summary>
	/// Returns the size of the creature list that belongs to the current screen. Any other screen
	/// counts as 0, which leaves MASS_UNASSIGN non-actionable there.
	/// </summary>
	private int CreaturesInContext() {
		switch (this.screenContext)
		{
		case GAME_SCREEN.BREEDING_SCREEN:
			return Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers.Count;
		case GAME_SCREEN.PRODUCTION_SCREEN:
			return ProductionScreenController.Instance.CookieWorkers.Count;
		case GAME_SCREEN.WARFARE_SCREEN:
			return WarfareScreenController.Instance.PlayerArmy.Count;
		case GAME_SCREEN.RESEARCH_SCREEN:
			return ResearchScreenController.Instance.Researchers.Count;
		default:
			return 0;
		}
	}

	public override void CheckIfButtonActionable() {
		GameState currentGameState = Singleton<DataController>.Instance.CurrentGameState;
		// Starts from NO, so an unmapped action stays blocked after its warning.
		this.Actionable = ACTIONABLE.NO;
		switch (this.derpsActionItem.DerpsAction)
		{
		case DERPS_ACTION.MASS_UNASSIGN:
			if (this.CreaturesInContext() > 0)
			{
				// An open battle panel on the warfare screen blocks mass actions even when the
				// army has members.
				if (this.screenContext == GAME_SCREEN.WARFARE_SCREEN && WarfareScreenController.Instance.BattlePanelController != null)
				{
					this.Actionable = ACTIONABLE.NO;
				}
				else
				{
					this.Actionable = ACTIONABLE.YES;
				}
			}
			break;
		case DERPS_ACTION.MASS_SACRIFICE:
			if (Singleton<TutorialController>.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.PRODUCTION_INTRO)
			{
				this.Actionable = ACTIONABLE.NO;
			}
			else if (this.screenContext == GAME_SCREEN.BREEDING_SCREEN)
			{
				// On the breeding screen the unassigned card count decides, with no battle-panel
				// check. Other screens use CreaturesInContext together with the same battle-panel
				// block.
				if (Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers.Count > 0)
				{
					this.Actionable = ACTIONABLE.YES;
				}
			}
			else if (this.CreaturesInContext() > 0)
			{
				if (this.screenContext == GAME_SCREEN.WARFARE_SCREEN && WarfareScreenController.Instance.BattlePanelController != null)
				{
					this.Actionable = ACTIONABLE.NO;
				}
				else
				{
					this.Actionable = ACTIONABLE.YES;
				}
			}
			break;
		case DERPS_ACTION.DRAFT_UNASSIGNED:
			// Drafting needs an open node-details panel, at least one unassigned creature, and
			// room under the population limit for that node's role. Example: a limit of 10 with 9
			// creatures in that role gives YES; 10 creatures gives NO.
			if (Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController != null && Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers.Count > 0)
			{
				CREATURE_ROLE nodeCreaturesRole = Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.NodeCreaturesRole;
				int populationLimit = SBUtils.CurrentPopulationLimitForRole(nodeCreaturesRole);
				int count = currentGameState.Creatures.FindAll((Creature i) => i.Role == nodeCreaturesRole).Count;
				if (count < populationLimit)
				{
					this.Actionable = ACTIONABLE.YES;
				}
				else
				{
					this.Actionable = ACTIONABLE.NO;
				}
			}
			else
			{
				this.Actionable = ACTIONABLE.NO;
			}
			break;
		case DERPS_ACTION.AUTO_SACRIFICE_LEADERS:
			// PRODUCTION_INTRO and FIRST_META_EVOLUTION block auto-sacrifice and sort. Evolutions
			// and mutations are blocked only during FIRST_META_EVOLUTION.
			this.Actionable = ((Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.PRODUCTION_INTRO && Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.FIRST_META_EVOLUTION) ? ACTIONABLE.YES : ACTIONABLE.NO);
			break;
		case DERPS_ACTION.SORT:
			this.Actionable = ((Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.PRODUCTION_INTRO && Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.FIRST_META_EVOLUTION) ? ACTIONABLE.YES : ACTIONABLE.NO);
			break;
		case DERPS_ACTION.EVOLUTIONS:
			this.Actionable = ((Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.FIRST_META_EVOLUTION) ? ACTIONABLE.YES : ACTIONABLE.NO);
			break;
		case DERPS_ACTION.MUTATIONS:
			this.Actionable = ((Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.FIRST_META_EVOLUTION) ? ACTIONABLE.YES : ACTIONABLE.NO);
			break;
		case DERPS_ACTION.REAPER_TOGGLE:
		case DERPS_ACTION.UPGRADE:
		case DERPS_ACTION.ANGEL_TOGGLE:
		case DERPS_ACTION.NODE_DETAILS:
		case DERPS_ACTION.GENERAL:
		case DERPS_ACTION.RADS:
			// These actions are always pressable. The toggles among them show on or off through
			// the sprite alpha or colour that SetSprite sets.
			this.Actionable = ACTIONABLE.YES;
			break;
		default:
			Debug.LogWarning("forgot to map derps action actionable");
			break;
		}
		// Alpha is not written for reaper, angel, auto-sacrifice or general, because SetSprite
		// uses their alpha or colour to show on/off state and this line would overwrite it.
		if (this.derpsActionItem.DerpsAction != DERPS_ACTION.REAPER_TOGGLE && this.derpsActionItem.DerpsAction != DERPS_ACTION.ANGEL_TOGGLE && this.derpsActionItem.DerpsAction != DERPS_ACTION.AUTO_SACRIFICE_LEADERS && this.derpsActionItem.DerpsAction != DERPS_ACTION.GENERAL) {
			this.ButtonSprite.alpha = ((this.Actionable == ACTIONABLE.YES) ? 1f : 0.5f);
		}
	}

	public override void ExecuteCallback() {
		base.ExecuteCallback();
		// Rebuilds the sprite, label and tooltip after the base callback, so any mode or sort
		// preference that SetSprite reads is reflected right away.
		this.UpdateButtonUI();
	}
}
