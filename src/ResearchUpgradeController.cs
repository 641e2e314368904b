/*
 * Detail panel for the selected research item. It shows the description, the icon and an upgrade
 * button with the cost. The button is hidden while the tier is locked or once a power has been
 * unlocked. Otherwise it is enabled only when the free research points cover the cost. Earning a
 * point refreshes the button. A press spends the points, raises the completion count, notifies
 * ResearchScreenController, and then recomputes the cost and the button.
 */
using UnityEngine;

public class ResearchUpgradeController : MonoBehaviour
{
    public UISprite ResearchIcon;
    public UISprite UpgradeButtonIcon;
    public UIButton UpgradeButton;
    public UILabel ResearchInfoLabel;
    public UILabel UpgradeButtonLabel;
    public UILabel ResearchActionLabel;
    public TweenScale IconTweenScale;

    private ResearchData researchData;
    private int researchCost;
    private GameState g;

    private void Awake()
    {
        // The subscription is made in Awake, so a point can arrive before any research is set.
        // UpdateUpgradeButton returns early in that case.
        ResearchScreenController.Instance.OnResearchPointEarned.Add(this.ResearchPointEarned);
    }

    public void InitWithResearchData(ResearchData data)
    {
        g = DataController.Instance.CurrentGameState;

        this.researchData = data;

        this.UpdateInfo();
        this.UpdateUpgradeButton();

        IconTweenScale.ResetToBeginning();
        IconTweenScale.PlayForward();
    }

    private void ResearchPointEarned()
    {
        this.UpdateUpgradeButton();
    }

    private void UpdateInfo()
    {
        // The cost is cached here and used by both the button and the press. UpdateInfo therefore
        // has to run before them, and again after each completion.
        researchCost = this.researchData.ResearchItem.ResearchUpgradeCost();

        this.ResearchInfoLabel.text = this.researchData.Description(true);

        if (this.researchData.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER_UNLOCKED)
        {
            Power p = DataController.Instance.GameData.Powers.Find(i => i.PowerType == this.researchData.PowerGranted);

            this.ResearchIcon.spriteName = p.PowerSpriteName;

            this.ResearchActionLabel.text = "Unlock";
        }
        else
        {
            this.ResearchIcon.spriteName = this.researchData.ResearchTypeReward.SpriteNameForResearchType();

            this.ResearchActionLabel.text = "Upgrade";
        }
    }

    private void UpdateUpgradeButton()
    {
        if (this.researchData == null)
        {
            return;
        }

        this.UpgradeButtonLabel.text = string.Empty + researchCost;

        // Shown by default, then hidden in the two cases below.
        this.UpgradeButton.gameObject.SetActive(true);

        if (!this.researchData.ResearchTier.Unlocked())
        {
            this.UpgradeButton.gameObject.SetActive(false);
        }
        else if (this.researchData.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER_UNLOCKED
            && this.researchData.ResearchItem.CompletedCount > 0)
        {
            this.UpgradeButton.gameObject.SetActive(false);
        }
        else
        {
            // For example, a cost of 10 with 8 free points gives a red label and a disabled
            // button.
            if (this.researchCost > g.FreeResearchPoints)
            {
                this.UpgradeButtonLabel.color = Constants.RED_TINT;
                this.UpgradeButton.isEnabled = false;
            }
            else
            {
                this.UpgradeButtonLabel.color = Color.white;
                this.UpgradeButton.isEnabled = true;
            }
        }
    }

    public void UpgradeButtonPressed()
    {
        // Disabled at once so a double tap can't buy twice. UpdateUpgradeButton enables it again
        // if the upgrade is still affordable.
        this.UpgradeButton.isEnabled = false;

        if (this.researchCost <= g.FreeResearchPoints)
        {
            // Research can be completed
            this.researchData.ResearchItem.CompletedCount++;
            g.FreeResearchPoints -= this.researchCost;
        }
        else
        {
            // When points are short, the button stays disabled until the next refresh.
            return;
        }

        // Notified after the points are spent and the count is raised, so listeners see the new
        // state.
        ResearchScreenController.Instance.ResearchCompleted(this.researchData);

        this.UpdateInfo();
        this.UpdateUpgradeButton();
    }
}
