using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lists every achievement with its levels claimed and progress; secret ones stay hidden until
/// earned. Achievements with a level earned but not claimed are marked, and the claim button pays
/// out all of them.
/// </summary>
public class AchievementsPanelController : CloseablePanel
{
	public EncyclopediaItemController AchievementItemPrefab;
	public UIGrid AchievementsGrid;
	public UIButton ClaimButton;
	public UILabel ClaimButtonLabel;

	private List<EncyclopediaItemController> rows = new List<EncyclopediaItemController>();
	private GameState g;

	protected override void ResetState()
	{
		base.ResetState();
		g = Singleton<DataController>.Instance.CurrentGameState;
		PanelTitle.text = "Achievements";
		AddAchievementRows();
	}

	void AddAchievementRows()
	{
		ReturnRows();
		int claimableRewards = 0;
		foreach (AchievementItem ai in g.AchievementItems) {
			EncyclopediaItemController row = AchievementItemPrefab.GetPooledInstance<EncyclopediaItemController>(AchievementsGrid.transform);
			rows.Add(row);
			row.ItemSprite.spriteName = SBUtils.SpriteNameForAchievementType(ai.AchievementType);

			if (ai.ad.Secret && (int)ai.LevelEarned == 0) {
				row.ItemTitle.text = "? ? ?";
				row.ItemDescription.text = "A secret achievement.";
				continue;
			}

			row.ItemTitle.text = ai.ad.AchievementName + " (" + (int)ai.LevelClaimed + "/" + (int)ai.ad.AchievementLevels + ")";
			if (ai.AchievementState == ACHIEVEMENT_STATE.COMPLETE) {
				row.ItemDescription.text = "[00FF00]Complete![-]";
			} else {
				row.ItemDescription.text = NumberFormatting.MegaFormat(ai.Progress, true) + " / " + NumberFormatting.MegaFormat(ai.Requirement, true) + " " + ai.ad.RequirementSuffix;
			}
			if (ai.AchievementState == ACHIEVEMENT_STATE.CLAIMABLE) {
				row.NotificationLabel.gameObject.SetActive(true);
				// The item's reward is for its next level; each level after it pays one more.
				for (int level = 0; level < (int)ai.LevelEarned - (int)ai.LevelClaimed; level++) {
					claimableRewards += ai.SlurpyReward + level;
				}
			}
		}
		AchievementsGrid.Reposition();

		ClaimButton.isEnabled = claimableRewards > 0;
		ClaimButtonLabel.text = claimableRewards > 0 ? "Claim " + claimableRewards + " Slurpies" : "Nothing to claim";
	}

	/// <summary>
	/// Each claim pays one level, so an achievement several levels ahead is claimed until it is
	/// caught up.
	/// </summary>
	public void ClaimButtonPressed()
	{
		foreach (AchievementItem ai in g.AchievementItems) {
			while (ai.AchievementState == ACHIEVEMENT_STATE.CLAIMABLE) {
				ai.ClaimReward();
			}
		}
		AudioController.PlayAchievementSFX();
		AddAchievementRows();
	}

	void ReturnRows()
	{
		foreach (EncyclopediaItemController row in rows) {
			row.ReturnToPool();
		}
		rows.Clear();
	}

	public override void ReturnToPool()
	{
		ReturnRows();
		base.ReturnToPool();
	}
}
