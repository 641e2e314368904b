/*
 * Shows one pooled card per RAD in the game data and tracks how many RAD points are spent. On
 * ResetState the panel caches the current game state, sets its texts and builds the cards.
 * ResetRADPointsButton recomputes spent points from each item's count and updates the free-points
 * label and the reset button. A reset first opens a Slurpies-cost popup; confirming charges the
 * cost, zeroes every RAD count and refreshes the counts and cards. ReturnToPool releases the cards
 * before the panel itself.
 */
using System.Collections.Generic;

public class RADsPanelController : CloseablePanel
{
    public RADCardController RadCardControllerPrefab;

    public UIButton RADResetButton;
    public UIGrid CardGrid;

    public UILabel InfoLabel;
    public UILabel RADPointsCountLabel;

    public int UsedRADPoints;

    private GameState g;

    private List<RADCardController> RADCards = new List<RADCardController>();

    protected override void ResetState()
    {
        base.ResetState();

        GetComponent<UIPanel>().SetAnchor(Singleton<GlobalUIController>.Instance.UIRoot);

        g = Singleton<DataController>.Instance.CurrentGameState;

        PanelTitle.text = "Reality Alignment Devices!";
        InfoLabel.text = "Spend RAD Points on RADs to boost your " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName
            + "!\nWant to reallocate RPs? Hit the reset button!";

        Singleton<GlobalUIController>.Instance.CloseAllActionMenus(true);

        ResetRADPointsButton();
        AddRADCards();
    }

    protected override void SetCloseButtonAnchors() {}

    private void AddRADCards()
    {
        foreach (RAD rad in Singleton<DataController>.Instance.GameData.RADs)
        {
            RADCardController card = RadCardControllerPrefab.GetPooledInstance<RADCardController>(CardGrid.transform);
            card.InitWithRAD(rad, this);
            RADCards.Add(card);
        }

        CardGrid.cellWidth = 450f;
        CardGrid.Reposition();
        CardGrid.GetComponentInParent<UIScrollView>().ResetPosition();
    }

    public void ResetRADPointsButton()
    {
        UsedRADPoints = 0;
        foreach (RADItem radItem in g.RADItems)
        {
            int radCount = radItem.RADCount;
            // Level n of a RAD costs n points, so a count of 3 uses 1+2+3 = 6; n(n+1) is always
            // even, so the division is exact.
            UsedRADPoints += radCount * (radCount + 1) / 2;
        }

        int freeRADPoints = g.EarnedRADPoints - UsedRADPoints;
        // The label is hidden when no points are free, including when spent points exceed earned
        // ones.
        RADPointsCountLabel.gameObject.SetActive(freeRADPoints > 0);
        if (freeRADPoints > 0)
        {
            RADPointsCountLabel.text = string.Empty + freeRADPoints;
        }
        
        RADResetButton.isEnabled = UsedRADPoints > 0;
    }

    public void ResetRADPointsButtonPressed()
    {
        AudioController.PlaySelectSFX();

        int slurpiesCost = SBUtils.ResetCostByPlayerStatType(PLAYER_STAT_TYPE.RAD_POINT_RESETS);
        // The popup compares current Slurpies with the cost to set CanAfford, and only confirming
        // calls ResetRADsConfirmed; cancelling does nothing.
        Singleton<NotificationController>.Instance.SpawnPopup(new Popup("[FFE900]Reset RADs", 
            "Refund [00FF00]" + UsedRADPoints + "[-] RAD Point(s) so that you can reallocate them. Cost caps at 20 Slurpies.", 
            ResetRADsConfirmed, null, string.Empty + slurpiesCost, g.DerpySlurps >= slurpiesCost, POPUP_COST_TYPE.SLURPIES));
    }

    public void ResetRADsConfirmed()
    {
        int slurpiesCost = SBUtils.ResetCostByPlayerStatType(PLAYER_STAT_TYPE.RAD_POINT_RESETS);
        if (slurpiesCost > 0)
        {
            g.UpdateSlurpies(-slurpiesCost, true, true);
        }
        // The stat is raised after the cost was read, so this reset is charged at the
        // pre-increment count.
        g.IncrementPlayerStat(PLAYER_STAT_TYPE.RAD_POINT_RESETS, 1d);

        foreach (RADItem item in g.RADItems)
        {
            int oldRADCount = item.RADCount;
            // Items already at zero are skipped, so RADChanged is only told about real changes.
            if (oldRADCount == 0)
            {
                continue;
            }

            item.RADCount = 0;
            Singleton<PopulationController>.Instance.RADChanged(item, -oldRADCount);
        }

        // UsedRADPoints still holds the pre-reset total here, because ResetRADPointsButton
        // recalculates it only afterwards.
        Singleton<NotificationController>.Instance.SpawnNotification(new Notification(UsedRADPoints + " RAD Point(s) refunded.", 
            "RAD Point", SFX_TYPE.NONE, false));

        AnalyticsHelper.LogEvent("RESET_RAD_POINTS");

        ResetRADPointsButton();          
        UpdateRADCardsDisplay();
    }

    private void UpdateRADCardsDisplay()
    {
        foreach (RADCardController card in RADCards)
        {
            card.UpdateDisplay();
        }
    }

    public void RADUpgraded()
    {
        ResetRADPointsButton();
        UpdateRADCardsDisplay();
    }

    private void ReturnRADCards()
    {
        foreach (RADCardController card in RADCards)
        {
            card.ReturnToPool();
        }
        // Clearing the list keeps the next ResetState from adding cards to stale pooled ones.
        RADCards.Clear();
        CardGrid.Reposition();
    }

    public override void ReturnToPool()
    {
        ReturnRADCards();
        base.ReturnToPool();
    }
}
