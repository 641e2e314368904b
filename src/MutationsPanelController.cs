/*
 * Nothing about the points is stored here. Every button and MutationPointGained end in
 * UpdateDisplay, which recomputes free points from the game state and the PopulationController's
 * RAD bonus each time, so the labels and buttons follow changes made elsewhere. ResetState binds
 * the game state and starts at the first mutation; the other methods read g, so it must run first.
 * A reset goes through a popup, and only its confirm callback charges and clears.
 */
using UnityEngine;

/// <summary>
/// Mutations panel: shows one mutation at a time with its current and next-level benefit, spends
/// free Mutation Points on its next level, and refunds every spent point for a Slurpy fee. Free
/// points are those earned plus the RAD bonus, less the points already invested.
/// </summary>
public class MutationsPanelController : CloseablePanel
{
	public UILabel MutationPointsLabel;
	public UILabel MutationDescriptionLabel;
	public UILabel MutationLevelLabel;
	public UILabel UpgradeCostLabel;
	public UILabel InfoLabel;
	public UIButton UpgradeButton;
	public UIButton ResetButton;

	/// <summary>
	/// The arrow buttons wrap this modulo the mutation count, so it stays within the list.
	/// </summary>
	private int mutationIndex;
	private GameState g;

	protected override void ResetState()
	{
		base.ResetState();
		g = Singleton<DataController>.Instance.CurrentGameState;
		PanelTitle.text = "Mutations!";
		mutationIndex = 0;
		Singleton<GlobalUIController>.Instance.CloseAllActionMenus(true);
		UpdateDisplay();
	}

	public void MutationPointGained()
	{
		UpdateDisplay();
	}

	int InvestedMutationPoints()
	{
		int invested = 0;
		foreach (MutationItem mi in g.MutationItems) {
			invested += mi.InvestedMutationPoints();
		}
		return invested;
	}

	int FreeMutationPoints()
	{
		// With 5 earned, 2 from RADs and 4 invested, 3 are free.
		return (int)g.EarnedMutationPoints + (int)Singleton<PopulationController>.Instance.RADMutationPoints - InvestedMutationPoints();
	}

	Mutation CurrentMutation()
	{
		return Singleton<DataController>.Instance.GameData.Mutations[mutationIndex];
	}

	void UpdateDisplay()
	{
		int free = FreeMutationPoints();
		Mutation m = CurrentMutation();
		MutationItem mi = m.MutationItem;
		// The cost of the next level, looked up at the current count.
		int cost = mi.UpgradeCost(mi.MutationCount);

		MutationPointsLabel.text = string.Empty + free;
		MutationDescriptionLabel.text = SBUtils.MutationBenefitDescription(m);
		MutationLevelLabel.text = "Level " + (int)mi.MutationCount + "   (" + (mutationIndex + 1) + "/" + Singleton<DataController>.Instance.GameData.Mutations.Count + ")";
		UpgradeCostLabel.text = string.Empty + cost;
		// The points are checked here, when the button is drawn; UpgradeButtonPressed raises the
		// level directly.
		UpgradeButton.isEnabled = free >= cost;
		ResetButton.isEnabled = InvestedMutationPoints() > 0;

		InfoLabel.text = "Mutation Points come from the goals on each screen, Raids ([00FF00]" + (int)g.RaidMutationPoints
			+ "[-]), the Trading Post ([00FF00]" + (int)g.TradeMutationPoints + "[-]) and RADs ([00FF00]"
			+ (int)Singleton<PopulationController>.Instance.RADMutationPoints + "[-]).";
	}

	public void NextMutationButtonPressed()
	{
		AudioController.PlaySelectSFX();
		mutationIndex = (mutationIndex + 1) % Singleton<DataController>.Instance.GameData.Mutations.Count;
		UpdateDisplay();
	}

	public void PreviousMutationButtonPressed()
	{
		AudioController.PlaySelectSFX();
		int count = Singleton<DataController>.Instance.GameData.Mutations.Count;
		// Adding count before the modulo keeps the result from going negative: from 0 with 6
		// mutations, (0 + 6 - 1) % 6 = 5, the last one.
		mutationIndex = (mutationIndex + count - 1) % count;
		UpdateDisplay();
	}

	public void UpgradeButtonPressed()
	{
		MutationItem mi = CurrentMutation().MutationItem;
		AudioController.PlayMagicalSFX();
		// No points are deducted. The higher count raises InvestedMutationPoints, which lowers the
		// free total on the next UpdateDisplay.
		mi.MutationCount++;
		Singleton<PopulationController>.Instance.UpdateMutationBenefit(mi.MutationType);
		UpdateDisplay();
	}

	public void ResetButtonPressed()
	{
		AudioController.PlaySelectSFX();

		int slurpiesCost = SBUtils.ResetCostByPlayerStatType(PLAYER_STAT_TYPE.MUTATION_POINT_RESETS);
		Singleton<NotificationController>.Instance.SpawnPopup(new Popup("[FFE900]Reset Mutations",
			"Refund [00FF00]" + InvestedMutationPoints() + "[-] Mutation Point(s) so that you can reallocate them. Cost caps at 20 Slurpies.",
			ResetMutationsConfirmed, null, string.Empty + slurpiesCost, g.DerpySlurps >= slurpiesCost, POPUP_COST_TYPE.SLURPIES));
	}

	public void ResetMutationsConfirmed()
	{
		// The cost is read again, and the reset counted after charging, as for RADs.
		int slurpiesCost = SBUtils.ResetCostByPlayerStatType(PLAYER_STAT_TYPE.MUTATION_POINT_RESETS);
		// A zero cost skips the charge, but the reset is still counted.
		if (slurpiesCost > 0) {
			g.UpdateSlurpies(-slurpiesCost, true, true);
		}
		g.IncrementPlayerStat(PLAYER_STAT_TYPE.MUTATION_POINT_RESETS, 1d);

		// Read before the counts are zeroed, since afterwards the sum would be 0.
		int refunded = InvestedMutationPoints();
		foreach (MutationItem mi in g.MutationItems) {
			// Only mutations with a level change, so the benefit is recomputed just for those.
			if ((int)mi.MutationCount > 0) {
				mi.MutationCount = 0;
				Singleton<PopulationController>.Instance.UpdateMutationBenefit(mi.MutationType);
			}
		}

		Singleton<NotificationController>.Instance.SpawnNotification(new Notification(refunded + " Mutation Point(s) refunded.", "ColorBubbles", SFX_TYPE.NONE, false));
		AnalyticsHelper.LogEvent("RESET_MUTATION_POINTS");
		UpdateDisplay();
	}
}
