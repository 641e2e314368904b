/*
 * Controls one row of the raid panel for a single RAID_TYPE. InitState looks up this type's
 * running raid in the game state, passes the type to the duration buttons and sets their states.
 * UpdateState only refreshes the running button's timer or marks it collectable.
 * DurationButtonPressed acts on the pressed button's state: it starts a raid, collects a finished
 * one or asks to cancel a running one. Every change to the raid list goes through
 * RaidPanelController.
 */
using System.Collections.Generic;
using UnityEngine;

public class RaidItemController : MonoBehaviour
{
    public RAID_TYPE RaidType;
    public GameObject LockUI;
    public UILabel LockLabel;
    public List<RaidDurationButtonController> DurationButtonControllers;
    /// <summary>
    /// Null when no raid of this type is running. StartRaid refuses a second raid of the same type,
    /// so there is at most one.
    /// </summary>
    public ActiveRaidItem ActiveRaidItem;
    private RaidDurationButtonController ActiveDurationButtonController;
    private GameState g;
    private RaidPanelController RaidPanelController;

    public void InitState(RaidPanelController rpc)
    {
        g = DataController.Instance.CurrentGameState;

        this.RaidPanelController = rpc;

        // Cleared before the search so a re-initialised row doesn't keep a raid that has since
        // been removed.
        this.ActiveRaidItem = null;
        // Hidden here. The panel's UpdateUILocksState may show it again when the raid limit is
        // reached.
        this.LockUI.SetActive(false);

        foreach (ActiveRaidItem ari in g.ActiveRaidItems)
        {
            if (ari.RaidType == this.RaidType)
            {
                this.ActiveRaidItem = ari;
                break;
            }
        }

        foreach (RaidDurationButtonController rdbc in this.DurationButtonControllers)
        {
            // Buttons need the type to look up their loot range.
            rdbc.RaidType = this.RaidType;
        }

        this.UpdateButtonStates();
    }

    /// <summary>
    /// With no raid, all buttons are AVAILABLE. Otherwise the button matching the raid's duration
    /// shows RAIDING or COLLECTABLE, and every other button is DISABLED.
    /// </summary>
    private void UpdateButtonStates()
    {
        if (this.ActiveRaidItem == null)
        {
            this.ActiveDurationButtonController = null;

            foreach (RaidDurationButtonController rdbc in this.DurationButtonControllers)
            {
                rdbc.SetState(RAID_DURATION_BUTTON_STATE.AVAILABLE);
            }
        }
        else
        {
            // Find returns null if no button has that duration. In that case every button compares
            // unequal and becomes DISABLED.
            this.ActiveDurationButtonController = DurationButtonControllers.Find(i => i.RaidDuration == this.ActiveRaidItem.RaidDuration);

            foreach (RaidDurationButtonController rdbc in this.DurationButtonControllers)
            {
                if (this.ActiveDurationButtonController == rdbc)
                {
                    // A remaining time of exactly zero marks the raid as finished and collectable.
                    if (this.ActiveRaidItem.ActiveTimeRemaining == 0)
                    {
                        rdbc.SetState(RAID_DURATION_BUTTON_STATE.COLLECTABLE);
                    }
                    else
                    {
                        rdbc.SetState(RAID_DURATION_BUTTON_STATE.RAIDING, this.ActiveRaidItem.ActiveTimeRemaining);
                    }
                }
                else
                {
                    rdbc.SetState(RAID_DURATION_BUTTON_STATE.DISABLED);
                }
            }
        }
    }

    /// <summary>
    /// Relies on UpdateButtonStates having already found the button for the current raid in
    /// ActiveDurationButtonController.
    /// </summary>
    public void UpdateState()
    {
        if (this.ActiveRaidItem != null)
        {
            if (this.ActiveRaidItem.ActiveTimeRemaining > 0)
            {
                this.ActiveDurationButtonController.SetState(RAID_DURATION_BUTTON_STATE.RAIDING, this.ActiveRaidItem.ActiveTimeRemaining);
            }
            else
            {
                this.ActiveDurationButtonController.SetState(RAID_DURATION_BUTTON_STATE.COLLECTABLE);
            }
        }
    }

    public void ShowLockUI(int costForNextUnlock)
    {
        // Rows with a running raid never show the lock, so the player can still collect or cancel
        // them at the limit.
        if (this.ActiveRaidItem == null)
        {
            this.LockUI.SetActive(true);

            this.LockLabel.text = string.Empty + costForNextUnlock;

            // With zero allowed raids the tooltip explains how to enable raiding. Otherwise it
            // explains how to get more raid slots.
            if (WarfareScreenController.Instance.AllowedRaids == 0)
            {
                this.LockUI.GetComponentInChildren<TooltipTool>().TooltipText = "Find and activate [00FF00]2[-] Artifacts to enable Raiding!";
            }
            else
            {
                this.LockUI.GetComponentInChildren<TooltipTool>().TooltipText = "Activate another [00FF00]2[-] Artifacts to enable more Raids.";
            }
        }
    }

    public void DurationButtonPressed()
    {
        // UIButton.current is the button that raised this click. It must carry a
        // RaidDurationButtonController.
        RaidDurationButtonController rdbc = UIButton.current.GetComponent<RaidDurationButtonController>();

        switch (rdbc.RaidDurationButtonState)
        {
            case RAID_DURATION_BUTTON_STATE.AVAILABLE:
                // StartRaid returns null when the raid limit is reached or this type is already
                // running. In that case nothing else happens.
                this.ActiveRaidItem = this.RaidPanelController.StartRaid(this.RaidType, rdbc.RaidDuration);

                if (this.ActiveRaidItem != null)
                {
                    AudioController.PlaySelectSFX();

                    this.UpdateButtonStates();

                    // Starting a raid may reach the limit, so other rows may now need their locks.
                    this.RaidPanelController.UpdateUILocksState();
                    this.RaidPanelController.UpdateInfoLabel();

                    // The duration and type words are joined into one analytics value such as
                    // "candy short".
                    string duration = string.Empty;

                    switch (rdbc.RaidDuration)
                    {
                        case RAID_DURATION.SHORT:
                            duration = "short";
                            break;
                        case RAID_DURATION.MEDIUM:
                            duration = "medium";
                            break;
                        case RAID_DURATION.LONG:
                            duration = "long";
                            break;
                    }

                    string type = string.Empty;

                    switch (rdbc.RaidType)
                    {
                        case RAID_TYPE.BUILDINGS:
                            type = "buildings";
                            break;
                        case RAID_TYPE.CANDY:
                            type = "candy";
                            break;
                        case RAID_TYPE.MUTATION_POINTS:
                            type = "mutationPoints";
                            break;
                        case RAID_TYPE.POTIONS:
                            type = "potions";
                            break;
                        case RAID_TYPE.SLURPIES:
                            type = "slurpies";
                            break;
                    }

                    AnalyticsHelper.LogEvent("RAID_STARTED", 
                        new Dictionary<string, object>() { { "raid", type + " " + duration } });
                }
                break;
            case RAID_DURATION_BUTTON_STATE.COLLECTABLE:
                AudioController.PlaySelectSFX();

                // Disabled at once so a second tap can't collect the same raid again. The row is
                // rebuilt once the loot overlay finishes.
                UIButton.current.isEnabled = false;

                this.RaidPanelController.CollectLootForRaid(this.ActiveRaidItem);
                break;
            case RAID_DURATION_BUTTON_STATE.RAIDING:
                AudioController.PlaySelectSFX();

                // CancelRaid is passed as the popup's action.
                var popup = new Popup("Cancel Raid?", "Are you sure you want to [FF4444]cancel[-] the raid?", this.CancelRaid, "Yes!");

                NotificationController.Instance.SpawnPopup(popup);                
                break;
        }
    }

    private void CancelRaid()
    {
        // The raid may finish while the popup is open. Then its loot is collected rather than
        // discarded.
        if (this.ActiveRaidItem.ActiveTimeRemaining > 0)
        {
            this.RaidPanelController.CancelRaid(this.ActiveRaidItem);
        }
        else
        {
            this.RaidPanelController.CollectLootForRaid(this.ActiveRaidItem);
        }
    }
}
