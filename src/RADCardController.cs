using UnityEngine;

/// <summary>
/// Pooled card for one RAD in the RADs panel: what it does, its stack count and the upgrade
/// button. Raising a RAD from n to n+1 stacks costs n+1 of the free RAD Points.
/// </summary>
public class RADCardController : PooledObject
{
	public UISprite RADSprite;
	public UILabel NameLabel;
	public UILabel DescriptionLabel;
	public UILabel StackCountLabel;
	public UILabel UpgradeCostLabel;
	public UIButton UpgradeButton;

	private RAD rad;
	private RADItem radItem;
	private RADsPanelController radsPanelController;

	public void InitWithRAD(RAD r, RADsPanelController panel)
	{
		rad = r;
		radsPanelController = panel;
		radItem = Singleton<DataController>.Instance.CurrentGameState.RADItems.Find(i => i.RADType == r.RADType);

		RADSprite.spriteName = SBUtils.SpriteNameForRADType(r.RADType);
		NameLabel.text = r.RADName;
		UpdateDisplay();
	}

	public void UpdateDisplay()
	{
		DescriptionLabel.text = SBUtils.ReplaceTokensInString(rad.RADDescription)
			+ "\n\nCurrent: [00FF00]" + NumberFormatting.MegaFormat(SBUtils.RADBenefit(radItem), true) + "[-]";
		StackCountLabel.text = (int)radItem.RADCount + "/" + (int)rad.MaxStacks;

		if ((int)radItem.RADCount >= (int)rad.MaxStacks)
		{
			UpgradeCostLabel.text = "Max";
			UpgradeButton.isEnabled = false;
		}
		else
		{
			UpgradeCostLabel.text = string.Empty + radItem.UpgradeCost();
			UpgradeButton.isEnabled = FreeRADPoints() >= radItem.UpgradeCost();
		}
	}

	int FreeRADPoints()
	{
		return (int)Singleton<DataController>.Instance.CurrentGameState.EarnedRADPoints - radsPanelController.UsedRADPoints;
	}

	public void UpgradeButtonPressed()
	{
		AudioController.PlaySelectSFX();

		radItem.RADCount++;
		Singleton<PopulationController>.Instance.RADChanged(radItem, 1);
		radsPanelController.RADUpgraded();
	}
}
