/*
 * Pooled button for one power. It shows the power's icon, its energy cost when that is above zero,
 * and a tooltip, and it greys itself out when the power can't be used. From reuse until it returns
 * to the pool it listens for mutation changes, and it rebuilds the tooltip on power-duration
 * mutations. Pressing an unusable button opens an explanatory dialog and then checks the state
 * again.
 */
using UnityEngine;

public class PowerActionButtonController : ActionButtonController {

	public UILabel PowerCostLabel;
	public UISprite EnergySprite;

	private PowerActionItem powerActionItem;

	private bool affordable;

	protected override void ResetState() {
		base.ResetState();
		PopulationController.Instance.OnMutationChanged.Add(MutationChanged);
	}

	/// <summary>
	/// Sets the button up without the spread tween: it resets scale and position and marks the
	/// previous actionability as unknown.
	/// </summary>
	public void InitWithPowerActionItem(PowerActionItem ai) {
		transform.localScale = Vector3.one;
		transform.localPosition  = Vector3.zero;

		wasActionable = ACTIONABLE.UNKNOWN;

		ActionItem = powerActionItem = ai;

		InitUI();
	}

	public void InitWithDetails(float delay, Vector3 startPosition, PowerActionItem actionItem, Vector3 buttonTweenPositionFrom, Vector3 buttonTweenPositionTo) {
		base.InitWithDetails(delay, startPosition, actionItem, buttonTweenPositionFrom, buttonTweenPositionTo);
		powerActionItem = actionItem;

		InitUI();
	}

	private void InitUI() {
		if (powerActionItem.Power.PowerCost > 0) {
			PowerCostLabel.gameObject.SetActive(true);
			EnergySprite.gameObject.SetActive(true);
			PowerCostLabel.text = powerActionItem.Power.PowerCost + string.Empty;
		} else {
			PowerCostLabel.gameObject.SetActive(false);
			EnergySprite.gameObject.SetActive(false);
		}

		ButtonSprite.spriteName = SBUtils.SpriteNameForPowerType(powerActionItem.Power.PowerType);

		SetTooltipDescription();
	}

	public override void SetTooltipDescription() {
		base.SetTooltipDescription();

		// The shared builder is cleared first so the new tooltip doesn't append to the previous
		// text.
		sb.Length = 0;

		Power p = powerActionItem.Power;

		sb.Append("[00FF00]");
		sb.Append(p.PowerName);
		sb.Append("[-]\n");
		sb.Append(p.FormattedPowerDescription("[00FF00]"));

		if (p.PowerCost > 0) {
			sb.Append("\n\nEnergy Cost: ");
			sb.Append("[00FF00]");
			sb.Append(p.PowerCost);
			sb.Append("[-]");
		}

		sb.Append(SBUtils.HotKeyString(powerActionItem.Power.HotKey));

		TooltipTool.TooltipText = sb.ToString();
	}

	public override void CheckIfButtonActionable() {
		GameState g = DataController.Instance.CurrentGameState;

		// Example: 5 energy against a cost of 8 tints the cost red and disables the button. The
		// power's own check runs only when the cost is affordable.
		affordable = g.Energy >= powerActionItem.Power.PowerCost;
		if (affordable) {
			PowerCostLabel.color = Color.white;
		} else {
			PowerCostLabel.color = Constants.RED_TINT;
		}

		Actionable = affordable ? ACTIONABLE.YES : ACTIONABLE.NO;
		
		if (affordable) {
			Actionable = powerActionItem.Power.Actionable(true) ? ACTIONABLE.YES : ACTIONABLE.NO;
		}

		ButtonSprite.alpha = Actionable == ACTIONABLE.YES ? 1f : 0.5f;
	}

	public override void ExecuteCallback() {
		base.ExecuteCallback();

		GameState g = DataController.Instance.CurrentGameState;

		// An energy shortage is reported first. Otherwise a dialog appears only for an insta-breed
		// blocked by the population limit while no dialog is open, and which one depends on
		// whether any cookies have been produced.
		if (Actionable == ACTIONABLE.NO) {
			if (g.Energy < powerActionItem.Power.PowerCost) {
				TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.ERROR_OUT_OF_ENERGY);
			} else if (powerActionItem.Power.PowerType == POWER_TYPE.INSTA_BREED &&
						g.Creatures.Count >= (int)g.PopulationLimit &&
						TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.NONE) {
				if (g.GetPlayerStat(PLAYER_STAT_TYPE.COOKIES_PRODUCED).StatValue > 0) {
					TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.ERROR_POPULATION_LIMIT_HIT);
				} else {
					TutorialController.Instance.SpawnDialog(DIALOG_SEQUENCE.ERROR_POP_LIMIT_REACHED_NO_COOKIES);
				}
			}
		}

		// Checks again so the cost tint, alpha and Actionable are refreshed after the press.
		CheckIfButtonActionable();
	}
	
	private void MutationChanged(MutationItem mi) {
		if (mi.MutationType == MUTATION_TYPE.POWER_DURATIONS) {
			SetTooltipDescription();
		}
	}

	public override void ReturnToPool() {
		PopulationController.Instance.OnMutationChanged.Remove(MutationChanged);
		base.ReturnToPool();
	}
}
