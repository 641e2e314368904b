/*
 * Extends the creature stat row for the leader card: on init it shows the stat's name, and each
 * label refresh rebuilds the row's tooltip as a green stat-name heading, a blank line and the
 * stat's description.
 */
using UnityEngine;

// Created for Talent Tree
public class LeaderCreatureStatItemController : CreatureStatItemController
{
    public TooltipTool TooltipTool;
    public UILabel StatNameLabel;

    public override void InitWithStat(Stat s, Creature c, bool utilizedStat)
    {
        base.InitWithStat(s, c, utilizedStat);

        StatNameLabel.text = SBUtils.StatNameForStatType(s.StatType);
    }

    public override void UpdateStatLabel(bool pulseScale = false)
    {
        base.UpdateStatLabel(pulseScale);

        // The shared builder is cleared so earlier text doesn't carry into this tooltip.
        sb.Length = 0;

        sb.Append("[00FF00]");
        // Only strength, vitality, intelligence and agility add a name; any other type leaves the
        // green heading empty.
        switch (Stat.StatType)
        {
            case STAT_TYPE.STRENGTH:
                sb.Append(SBUtils.StatNameForStatType(STAT_TYPE.STRENGTH));
                break;
            case STAT_TYPE.VITALITY:
                sb.Append(SBUtils.StatNameForStatType(STAT_TYPE.VITALITY));
                break;
            case STAT_TYPE.INTELLIGENCE:
                sb.Append(SBUtils.StatNameForStatType(STAT_TYPE.INTELLIGENCE));
                break;
            case STAT_TYPE.AGILITY:
                sb.Append(SBUtils.StatNameForStatType(STAT_TYPE.AGILITY));
                break;
        }
        sb.Append("[-]\n\n");

        sb.Append(SBUtils.StatDescriptionForStatType(Stat.StatType));

        TooltipTool.TooltipText = sb.ToString();
    }
}
