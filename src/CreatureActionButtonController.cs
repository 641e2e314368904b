/*
 * Drives one button in a creature's radial action menu: it shows the sprite for the role the
 * action item names, builds the tooltip, and decides whether the button can be pressed.
 * InitWithDetails stores the creature and the action item, and records the role the creature has
 * at that moment, then builds the tooltip. CheckIfButtonActionable compares the button's role with
 * that recorded role and with the creature's live state, then dims the sprite when the action is
 * blocked. ExecuteCallback runs the base callback and can open a tutorial dialog when the button
 * is a blocked job button.
 */
using UnityEngine;

public class CreatureActionButtonController : ActionButtonController {

	public CreatureActionItem creatureActionItem;

	/// <summary>
	/// Role the creature held when the button was initialised. It is not refreshed later, so a
	/// button whose role matches it stays blocked even if the creature's live role changes.
	/// </summary>
	private CREATURE_ROLE currentCreatureRole;

	private Creature creature;

	/// <summary>
	/// Calls the base setup first, then stores the creature and the item. The tooltip is built last
	/// because SetTooltipDescription reads both creature and creatureActionItem.
	/// </summary>
	public void InitWithDetails(Creature c, float delay, Vector3 startPosition, CreatureActionItem actionItem, Vector3 buttonTweenPositionFrom, Vector3 buttonTweenPositionTo) {
		base.InitWithDetails(delay, startPosition, actionItem, buttonTweenPositionFrom, buttonTweenPositionTo);
		this.creature = c;
		this.creatureActionItem = actionItem;
		this.ButtonSprite.spriteName = this.creatureActionItem.SpriteName;
		this.currentCreatureRole = c.Role;
		this.SetTooltipDescription();
	}

	public override void SetTooltipDescription() {
		base.SetTooltipDescription();
		// The builder is reused between calls, so it is emptied before each rebuild. Each [RRGGBB]
		// tag opens an NGUI label colour span and [-] closes it.
		this.sb.Length = 0;
		switch(this.creatureActionItem.Role) {
			case CREATURE_ROLE.SACRIFICED:
				this.sb.Append("[FF4444]");
				this.sb.Append("Sacrifice[-] ");
				this.sb.Append(this.creature.Name);
				// In the CELESTIAL world the sacrifice text stops after the creature's name. Other
				// worlds append the energy that SBUtils computes for sacrificing this creature.
				if (Singleton<DataController>.Instance.CurrentGameState.CurrentWorld == WORLD_TYPE.CELESTIAL) {
				} else {
					this.sb.Append(" to free population space and gain ");
					this.sb.Append("[0C98D4]");
					this.sb.Append(SBUtils.EnergyForSacrificingCreature(this.creature));
					this.sb.Append("[-] Energy.");
				}
				break;
			case CREATURE_ROLE.LEADER:
				this.sb.Append("Promote ");
				this.sb.Append(this.creature.Name);
				this.sb.Append(" to be the new ");
				this.sb.Append("[00FF00]");
				// Any sex other than MALE gets the title Queen.
				this.sb.Append((this.creature.Sex != SEX.MALE) ? "Queen" : "King");
				this.sb.Append("[-].");
				break;
			case CREATURE_ROLE.COOKIE_PRODUCTION:
				this.sb.Append("Assign ");
				this.sb.Append(this.creature.Name);
				this.sb.Append(" to ");
				this.sb.Append("[00FF00]");
				this.sb.Append("Cookie[-] production.\n\nUses: ");
				this.sb.Append("[00FF00]");
				this.sb.Append(SBUtils.StatNameForStatType(STAT_TYPE.AGILITY));
				this.sb.Append("[-].");
				break;
			case CREATURE_ROLE.SOLDIER:
				this.sb.Append("Assign ");
				this.sb.Append(this.creature.Name);
				this.sb.Append(" as a ");
				this.sb.Append("[00FF00]");
				this.sb.Append("Soldier[-].\n\nUses: ");
				this.sb.Append("[00FF00]");
				this.sb.Append(SBUtils.StatNameForStatType(STAT_TYPE.STRENGTH));
				this.sb.Append("[-], ");
				this.sb.Append("[00FF00]");
				this.sb.Append(SBUtils.StatNameForStatType(STAT_TYPE.VITALITY));
				this.sb.Append("[-], ");
				this.sb.Append("[00FF00]");
				this.sb.Append(SBUtils.StatNameForStatType(STAT_TYPE.AGILITY));
				this.sb.Append("[-].");
				break;
			case CREATURE_ROLE.RESEARCH:
				this.sb.Append("Assign ");
				this.sb.Append(this.creature.Name);
				this.sb.Append(" as a ");
				this.sb.Append("[00FF00]");
				this.sb.Append("Researcher[-].\n\nUses: ");
				this.sb.Append("[00FF00]");
				this.sb.Append(SBUtils.StatNameForStatType(STAT_TYPE.INTELLIGENCE));
				this.sb.Append("[-].");
				break;
			case CREATURE_ROLE.UNASSIGNED:
				this.sb.Append("Unassign ");
				this.sb.Append(this.creature.Name);
				this.sb.Append(" from their current job.");
				break;
			default:
				// Roles without a case log a warning and get an empty tooltip, because the builder
				// was cleared above.
				Debug.LogWarning("missing description for action button type " + this.creatureActionItem.Role);
				break;
		}
		this.TooltipTool.TooltipText = this.sb.ToString();
	}

	/// <summary>
	/// Starts from YES and applies blocks in order. The tutorial checks run only if nothing earlier
	/// blocked, and the fighting check runs last, so it overrides everything. Example: a SOLDIER
	/// button for a creature recorded as COOKIE_PRODUCTION, outside any tutorial and not fighting,
	/// ends YES with alpha 1. The same button while the creature is fighting ends NO with alpha
	/// 0.5.
	/// </summary>
	public override void CheckIfButtonActionable() {
		this.Actionable = ACTIONABLE.YES;
		if (this.creatureActionItem.Role == this.currentCreatureRole) {
			this.Actionable = ACTIONABLE.NO;
		}
		// Uses the live role, so every button of a creature that is currently the leader is
		// blocked.
		if (this.creature.Role == CREATURE_ROLE.LEADER) {
			this.Actionable = ACTIONABLE.NO;
		}
		if (this.Actionable == ACTIONABLE.YES) {
			switch(this.creatureActionItem.Role) {
				case CREATURE_ROLE.SACRIFICED:
					// Sacrifice is blocked during PRODUCTION_INTRO. Promotion to leader is also
					// blocked during SACRIFICE_INTRO.
					this.Actionable = ((Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.PRODUCTION_INTRO) ? ACTIONABLE.YES : ACTIONABLE.NO);
					break;
				case CREATURE_ROLE.LEADER:
					this.Actionable = ((Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.PRODUCTION_INTRO && Singleton<TutorialController>.Instance.CurrentDialogSequence != DIALOG_SEQUENCE.SACRIFICE_INTRO) ? ACTIONABLE.YES : ACTIONABLE.NO);
					break;
			}
		}
		if (this.creature.isFighting) {
			this.Actionable = ACTIONABLE.NO;
		}
		this.ButtonSprite.alpha = ((this.Actionable == ACTIONABLE.YES) ? 1f : 0.5f);
	}

	public override void ExecuteCallback() {
		base.ExecuteCallback();
		// Only a blocked COOKIE_PRODUCTION, SOLDIER or RESEARCH button spawns the
		// CREATURE_REPLACED dialog, and only while no tutorial sequence is running. Other blocked
		// roles do nothing extra.
		if (this.Actionable == ACTIONABLE.NO && (this.creatureActionItem.Role == CREATURE_ROLE.COOKIE_PRODUCTION || this.creatureActionItem.Role == CREATURE_ROLE.SOLDIER || this.creatureActionItem.Role == CREATURE_ROLE.RESEARCH) && Singleton<TutorialController>.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.NONE) {
			Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.CREATURE_REPLACED);
		}
	}
}
