/*
 * Panel that owns the raid rows and every change to the game state's list of running raids. After
 * a start, cancel or collection, it refreshes the rows, locks and info label. Collecting removes
 * the raid at once and opens a RaidCompleteController overlay. The refresh for a collection waits
 * until that overlay calls RaidLootCollected.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaidPanelController : CloseablePanel
{
    public List<RaidItemController> RaidItemControllers;
    public RaidCompleteController RaidCompleteControllerPrefab;
    public UILabel InfoLabel;
    public UISprite GodSprite;

    private GameState g;

    protected override void ResetState()
    {
		base.ResetState();

        g = DataController.Instance.CurrentGameState;

        this.UpdateRaidItemControllerStates();
        this.UpdateUILocksState();
        this.UpdateInfoLabel();

        // The god sprite shows only when at least one raid slot is allowed.
        GodSprite.gameObject.SetActive(WarfareScreenController.Instance.AllowedRaids > 0);
    }

    private void UpdateRaidItemControllerStates()
    {
        foreach (RaidItemController ric in this.RaidItemControllers)
        {
            ric.InitState(this);
        }
    }

    public void UpdateInfoLabel()
    {
        if (WarfareScreenController.Instance.AllowedRaids == 0)
        {
            this.InfoLabel.text = "Find and activate [00FF00]2[-] Artifacts to enable Raiding!"; 
        }
        else if (WarfareScreenController.Instance.ActiveRaids == 0)
        {
            this.InfoLabel.text = "Select a duration to start Raiding!";
        }
        else
        {
            this.InfoLabel.text = WarfareScreenController.Instance.ActiveRaids
                + " of " + WarfareScreenController.Instance.AllowedRaids + " Raids active.";
        }
    }

    /// <summary>
    /// This only shows locks. Hiding them is left to each row's InitState.
    /// </summary>
    public void UpdateUILocksState()
    {
        if (WarfareScreenController.Instance.ActiveRaids >= WarfareScreenController.Instance.AllowedRaids)
        {
            foreach (RaidItemController ric in this.RaidItemControllers)
            {
                // The unlock cost is 2 × (allowed raids + 1). For example, with 1 allowed raid the
                // lock shows 4.
                ric.ShowLockUI(2 * (WarfareScreenController.Instance.AllowedRaids + 1));
            }
        }
    }
    
    public void UpdateState()
    {
        foreach (RaidItemController ric in this.RaidItemControllers)
        {
            ric.UpdateState();
        }
    }

    public ActiveRaidItem StartRaid(RAID_TYPE type, RAID_DURATION duration)
    {
        // A raid starts only if a free slot exists and no raid of the same type is already
        // running.
        if (WarfareScreenController.Instance.AllowedRaids > WarfareScreenController.Instance.ActiveRaids 
            && g.ActiveRaidItems.Find(i => i.RaidType == type) == null)
        {
            ActiveRaidItem ari = new ActiveRaidItem(type, duration, SBUtils.RaidTimeForDuration(duration));
            g.ActiveRaidItems.Add(ari);

            // WarfareScreenController is told about the change after the new raid is added to the
            // list.
            WarfareScreenController.Instance.UpdateRaidsState();

            return ari;
        }

        return null;
    }

    public void CollectLootForRaid(ActiveRaidItem ari)
    {
        // Removed before the overlay opens so the same raid can't be collected twice.
        g.ActiveRaidItems.Remove(ari);

        // The overlay is parented to the global overlay UI rather than to this panel.
        RaidCompleteController rcc = this.RaidCompleteControllerPrefab.GetPooledInstance<RaidCompleteController>(GlobalUIController.Instance.GlobalOverlayUI);
        rcc.InitWithActiveRaidItem(ari);
    }

    public void CancelRaid(ActiveRaidItem ari)
    {
        if (ari != null)
        {
            g.ActiveRaidItems.Remove(ari);

            // A cancelled raid gives no loot, so the UI refreshes straight away.
            this.PostRaidUIUpdate();
        }
    }

    public void RaidLootCollected()
    {
        this.PostRaidUIUpdate();
    }

    public void PostRaidUIUpdate()
    {
        WarfareScreenController.Instance.UpdateRaidsState();
        this.UpdateRaidItemControllerStates();
        this.UpdateUILocksState();
        this.UpdateInfoLabel();
    }
}
