/*
 * Drives one duration button on a raid row. SetState sets the colours, the enabled flag and the
 * labels for one of four states. It also stores the state, which RaidItemController reads when the
 * button is pressed. The owning row sets RaidType before any state is applied, because the
 * loot-range label depends on it.
 */
using UnityEngine;

public class RaidDurationButtonController : MonoBehaviour
{
    public RAID_DURATION RaidDuration;
    public RAID_DURATION_BUTTON_STATE RaidDurationButtonState;
    public UIButton Button;
    public UILabel DurationLabel;
    public UILabel RewardRangeLabel;
    public UILabel NotificationLabel;

    private RAID_TYPE _raidType;
    public RAID_TYPE RaidType
    {
        get { return _raidType; }
        set { _raidType = value; }
    }

    public void SetState(RAID_DURATION_BUTTON_STATE state, float durationRemaining = 0)
    {
        RaidDurationButtonState = state;

        // Hidden on every call, so that only the COLLECTABLE case shows the notification.
        this.NotificationLabel.gameObject.SetActive(false);

        switch (state)
        {
            case RAID_DURATION_BUTTON_STATE.AVAILABLE:
                SBUtils.SetDefaultButtonColors(this.Button, Constants.GREEN_TINT);
                this.SetDefaultButtonTexts();
                this.Button.isEnabled = true;
                break;
            case RAID_DURATION_BUTTON_STATE.DISABLED:
                SBUtils.SetAllButtonColors(this.Button, Constants.GREEN_TINT.DarkenColor(0.2f));
                this.SetDefaultButtonTexts();
                this.Button.isEnabled = false;
                break;
            // RAIDING leaves isEnabled as it was. The duration label shows the remaining time
            // instead of the full raid length.
            case RAID_DURATION_BUTTON_STATE.RAIDING:
                SBUtils.SetAllButtonColors(this.Button, Constants.YELLOW_TINT);
                this.DurationLabel.text = SBUtils.FormatSecondsAsTimeString(durationRemaining);
                this.SetLootRange();
                break;
            case RAID_DURATION_BUTTON_STATE.COLLECTABLE:
                SBUtils.SetDefaultButtonColors(this.Button, Constants.YELLOW_TINT);
                // Both labels are blanked so that only the notification marks a finished raid.
                this.DurationLabel.text = string.Empty;
                this.RewardRangeLabel.text = string.Empty;
                this.Button.isEnabled = true;
                this.NotificationLabel.gameObject.SetActive(true);
                break;
        }
    }

    private void SetDefaultDuration()
    {
        this.DurationLabel.text = SBUtils.FormatSecondsAsTimeString(SBUtils.RaidTimeForDuration(this.RaidDuration));
    }

    private void SetLootRange()
    {
        int[] lootRange = SBUtils.LootRangeForRaid(this.RaidType, this.RaidDuration);

        // Renders the inclusive range as "min-max", for example {3, 7} becomes "3-7".
        this.RewardRangeLabel.text = lootRange[0] + "-" + lootRange[1];
    }

    private void SetDefaultButtonTexts()
    {
        this.SetDefaultDuration();
        this.SetLootRange();
    }
}
