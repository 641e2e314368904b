using System;
using System.Collections.Generic;
using UnityEngine;

// Created for Talent Tree
public class LeaderCreatureCardController : CreatureCardController
{
    // Prefabs
    public LeaderCreatureStatItemController LeaderStatItemPrefabLeft;  // Prefab for left stat display
    public LeaderCreatureStatItemController LeaderStatItemPrefabRight;  // Prefab for right stat display

    /// <summary>
    /// Calls the base init first, so the stat items and level UI exist before they are flipped and
    /// refreshed here.
    /// </summary>
    public override void InitWithCreature(Creature c, CREATURE_CARD_CONTEXT ccc, List<STAT_TYPE> usedStats)
    {
        base.InitWithCreature(c, ccc, usedStats);

        // Female sprites are mirrored horizontally, and every other sex shows unflipped.
        CreatureSprite.flip = (c.Sex == SEX.FEMALE) ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;

        UpdateLevelUI();
    }

    protected override void AddStatItem(Stat s)
    {
        base.AddStatItem(s);

        LeaderCreatureStatItemController statItem;

        // Figure out which side of the Leader Card to add this statbar
        if (s.StatType == STAT_TYPE.STRENGTH || s.StatType == STAT_TYPE.AGILITY)
        {
            // Strength and agility go to the left column and all other stats go to the right. Both
            // are parented under the same grid.
            statItem = LeaderStatItemPrefabLeft.GetPooledInstance<LeaderCreatureStatItemController>(StatItemGrid.transform);
        }
        else
        {
            statItem = LeaderStatItemPrefabRight.GetPooledInstance<LeaderCreatureStatItemController>(StatItemGrid.transform);
        }

        // The stat is marked as utilized only when its type is in the list passed to
        // InitWithCreature.
        statItem.InitWithStat(s, Creature, utilizedStats.Contains(s.StatType));
        CreatureStatItemControllers.Add(statItem);
    }

    protected override void SetGenerationLabel()
    {
        sb.Length = 0;
        sb.Append("Generation: ");
        sb.Append((int)Creature.Generation);

        InfoLabel.text = sb.ToString();
    }

    // Pure Unity event-related
    public void Evolved()
    {
        UpdateStatLabels(false);
        UpdateLevelLabel();

        // This is required because Leader's don't level up, the Gen level will determine
        // if the Leader has leveled. Therefore this SHOULD be the only time that
        // SetXPRequiredToLevelUp is called, even though it is public to other callers
        // hence it's reuse here, despite its name
        Creature.SetXPRequiredToLevelUp();
        // If XP and XPRequiredToLevelUp are integer types, the division truncates before the cast.
        // For example, 50 / 100 gives 0, so the bar only moves at whole multiples.
        LevelProgressBar.value = (float)(Creature.XP / Creature.XPRequiredToLevelUp);
        UpdateLevelProgressBarLabel();
    }

    // Pure Unity event-related
    public override void SetAsUnassigned()
    {

        // Need to treat the Leader in the Talent Tree as an exception
        if (Creature.Role == CREATURE_ROLE.LEADER && Singleton<GlobalUIController>.Instance.CurrentScreen != GAME_SCREEN.TALENTTREE)
        {
            ReturnToPool();
        }
        else
        {
            StartCoroutine(_AnimateFadeAway());
        }

        base.SetAsUnassigned();
    }

    protected override void UpdateLevelProgressBarLabel()
    {
        base.UpdateLevelProgressBarLabel();

        // The custom tooltip is only written on the talent tree screen. Other screens keep
        // whatever tooltip the base class sets.
        if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.TALENTTREE)
        {
            SetTooltipText();
        }
    }

    /// <summary>
    /// The usual TooltipUIController.SetTooltipText isn't used
    /// for a couple reasons:
    /// 
    /// It bases its calculation on the assumption that the tooltip
    /// is for a leader's xp progress bar, whereas this will be used
    /// for generation XP. That assumption holds true no where but the talent tree.
    /// 
    /// It finds it neccessary to split the remaining xp distance into multiple xp values
    /// to make the tooltip label look clean, whereas this doesn't require much formatting.
    /// It will not work for the talent tree.
    /// 
    /// Therefore, a custom tooltip for the UI is defined here.
    /// </summary>
    public void SetTooltipText()
    {
        // Without a level label there is no parent to hold the TooltipTool, so the tooltip is
        // skipped.
        if (LevelLabel == null)
        {
            return;
        }
        TooltipTool tooltipTool = LevelLabel.transform.parent.GetComponent<TooltipTool>();

        sb.Length = 0;

        sb.Append("[00FF00]");
        sb.Append("Current Level[-]: ");
        sb.Append((int)Creature.Level);
        sb.Append("\n");

        sb.Append("[00FF00]");
        sb.Append("Next Level[-]: ");
        // Shows the remaining XP, XPRequiredToLevelUp minus XP, as one formatted value rather than
        // being split into parts.
        sb.Append(NumberFormatting.MegaFormat(Creature.XPRequiredToLevelUp - Creature.XP));
        sb.Append( " XP");

        tooltipTool.TooltipText = sb.ToString();
    }
}
