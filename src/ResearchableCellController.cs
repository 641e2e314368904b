/*
 * A pooled cell for one research item in the tree. ResetState subscribes to research completion,
 * points earned and mutation changes, and ReturnToPool removes those same three. UpdateUI rechecks
 * affordability and colours the button: grey while the tier is locked, purple once completed at
 * least once, green otherwise, and darker when the cost can't be paid. Power unlocks show the
 * power's name and icon. Other rewards show a benefit, a stack count and the cost. A press passes
 * the data to ResearchScreenController.
 */
using UnityEngine;

public class ResearchableCellController : PooledObject
{
    public UILabel ResearchBenefitLabel;
    public UILabel StackCountLabel;
    public UISprite ResearchIcon;
    public UIButton CellButton;
    public UILabel CostLabel;

    private ResearchData researchData;
    private bool canAfford;

    protected override void ResetState()
    {
        base.ResetState();

        ResearchScreenController.Instance.OnResearchComplete.Add(this.ResearchComplete);
        
		PopulationController.Instance.OnMutationChanged.Add(this.MutationChanged);
        ResearchScreenController.Instance.OnResearchPointEarned.Add(this.ResearchPointAdded);
    }

    public void InitWithResearchData(ResearchData data)
    {
        this.researchData = data;
        this.UpdateUI();
    }

    private void UpdateUI()
    {
        int researchCost = this.researchData.ResearchItem.ResearchUpgradeCost();
        // Stored so that both the button colour and the cost label below use the same check.
        canAfford = researchCost <= Singleton<DataController>.Instance.CurrentGameState.FreeResearchPoints;

        if (this.researchData.ResearchTier.Unlocked())
        {
            if (this.researchData.ResearchItem.CompletedCount > 0)
            {
                if (canAfford)
                {
                    SBUtils.SetDefaultButtonColors(this.CellButton, Constants.PURPLE_TINT);
                }
                else
                {
                    SBUtils.SetDefaultButtonColors(this.CellButton, Constants.PURPLE_TINT.DarkenColor(0.2f));
                }
            }
            else
            {
                if (canAfford)
                {
                    SBUtils.SetDefaultButtonColors(this.CellButton, Constants.GREEN_TINT);
                }
                else
                {
                    SBUtils.SetDefaultButtonColors(this.CellButton, Constants.GREEN_TINT.DarkenColor(0.2f));
                }
            }

            if (this.CostLabel != null)
            {
                // The cost label appears only after the first completion.
                this.CostLabel.gameObject.SetActive(this.researchData.ResearchItem.CompletedCount > 0);
            }
        }
        else
        {
			SBUtils.SetDefaultButtonColors(this.CellButton, Constants.LIGHT_GREY_TINT);

            if (this.CostLabel != null)
            {
                this.CostLabel.gameObject.SetActive(false);
            }
        }

        // This branch sets only the name and the icon, leaving the stack and cost labels as they
        // were.
        if (researchData.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER_UNLOCKED)
        {
            Power p = Singleton<DataController>.Instance.GameData.Powers.Find(
                i => i.PowerType == researchData.PowerGranted);

            this.ResearchBenefitLabel.text = p.PowerName;
            this.ResearchIcon.spriteName = p.PowerSpriteName;
        }
        else
        {
            this.ResearchBenefitLabel.text = this.researchData.BenefitFormatted(1, "[FFFFFF]");

            if (this.researchData.ResearchItem.CompletedCount > 0)
            {
                this.StackCountLabel.text = "x" + this.researchData.ResearchItem.CompletedCount;
            }
            else
            {
                this.StackCountLabel.text = string.Empty;
            }

            if (canAfford)
            {
                this.CostLabel.text = string.Empty + researchCost;
            }
            else
            {
                // The red markup marks an unaffordable cost, for example "[FF4444]12".
                this.CostLabel.text = "[FF4444]" + researchCost;
            }

            this.ResearchIcon.spriteName = this.researchData.ResearchTypeReward.SpriteNameForResearchType();
        }

        SetTooltipText();
    }

    public void CellButtonPressed()
    {
        ResearchScreenController.Instance.ResearchSelected(this.researchData);
    }

    /// <summary>
    /// Any completed research changes the shared point pool, so every cell rechecks its
    /// affordability.
    /// </summary>
    private void ResearchComplete(ResearchData completed)
    {
        this.UpdateUI();
    }

    private void ResearchPointAdded()
    {
        this.UpdateUI();
    }

    private void MutationChanged(MutationItem mi)
    {
        // Only POWER_DURATIONS mutations rebuild the tooltip. Colours and labels are left alone.
        if (mi.MutationType == MUTATION_TYPE.POWER_DURATIONS)
        {
            this.SetTooltipText();
        }
    }

    public override void ReturnToPool()
    {
        ResearchScreenController.Instance.OnResearchComplete.Remove(this.ResearchComplete);
        
        PopulationController.Instance.OnMutationChanged.Remove(this.MutationChanged);
        ResearchScreenController.Instance.OnResearchPointEarned.Remove(this.ResearchPointAdded);

        base.ReturnToPool();
    }

    public void SetTooltipText()
    {
        TooltipTool tt = this.GetComponent<TooltipTool>();

        // Cells without a TooltipTool skip the tooltip.
        if (tt == null)
        {
            return;
        }

        tt.TooltipText = this.researchData.Description(true);
    }
}
