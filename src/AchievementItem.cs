/*
 * Tracks a player's progress on one achievement. Only the type, LevelEarned and LevelClaimed are
 * saved; the state, requirement, progress, reward and cached definition are rebuilt by
 * ResetAchievementState. That method looks up the definition, derives the state from the two
 * levels, sets Requirement for the level on show, then calls RecalcProgress. RecalcProgress reads
 * the live game value for the type and passes it to UpdateStateVsCurrentProgress, which clamps it
 * and, when the goal is reached, raises LevelEarned and sends a notification. ClaimReward pays
 * out, advances LevelClaimed and reports the level's ID. ResetAchievementState must run first,
 * because the other methods use the g and ad it fills in.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Runtime.Serialization;
using System.Linq;

[Serializable]
public class AchievementItem : ISerializable
{
    public ACHIEVEMENT_TYPE AchievementType;
    /// <summary>
    /// LevelEarned is the highest level whose requirement has been met; LevelClaimed counts the
    /// levels whose reward has been taken.
    /// </summary>
    public ObscuredInt LevelEarned;
    public ObscuredInt LevelClaimed;
    /// <summary>
    /// Not saved. These fields hold their defaults after loading until ResetAchievementState
    /// recomputes them.
    /// </summary>
    [NonSerialized]
    public ACHIEVEMENT_STATE AchievementState;
    [NonSerialized]
    public AchievementData ad;
    [NonSerialized]
    public double Progress;
    [NonSerialized]
    public double Requirement;
    [NonSerialized]
    public int SlurpyReward;
    /// <summary>
    /// Cached game state, set only in ResetAchievementState; ClaimReward and RecalcProgress read
    /// it.
    /// </summary>
    [NonSerialized]
    private GameState g;

    public AchievementItem(ACHIEVEMENT_TYPE type)
    {
        AchievementType = type;
        LevelEarned = 0;
        LevelClaimed = 0;
    }

    /// <summary>
    /// Restores only the three saved keys.
    /// </summary>
    private AchievementItem(SerializationInfo info, StreamingContext context)
    {
        LevelEarned = (int)info.GetValue("LevelEarned", typeof(int));
        LevelClaimed = (int)info.GetValue("LevelClaimed", typeof(int));
        AchievementType = (ACHIEVEMENT_TYPE)info.GetValue("AchievementType", typeof(ACHIEVEMENT_TYPE));
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) 
    {
        info.AddValue("AchievementType", AchievementType);
        info.AddValue("LevelEarned", (int)LevelEarned);
        info.AddValue("LevelClaimed", (int)LevelClaimed);
    }

    public void ResetAchievementState()
    {
        g = DataController.Instance.CurrentGameState;

        // The definition is looked up only once; later resets reuse the cached ad.
        if(ad == null)
            ad = DataController.Instance.GameData.Achievements.Find(i => i.AchievementType == AchievementType);
        
        // Example with a 3-level achievement: claimed 3 and earned 3 gives COMPLETE; claimed 2 and
        // earned 3 gives CLAIMABLE; claimed 2 and earned 2 gives EARNING. The LevelClaimed > 0
        // test keeps a fresh item out of COMPLETE.
        if((int)LevelClaimed > 0 && (int)LevelClaimed == (int)LevelEarned && (int)LevelClaimed == (int)ad.AchievementLevels)
        {
            AchievementState = ACHIEVEMENT_STATE.COMPLETE;
        }
        else if(LevelEarned > LevelClaimed)
        {
            AchievementState = ACHIEVEMENT_STATE.CLAIMABLE;
        }
        else
        {
            AchievementState = ACHIEVEMENT_STATE.EARNING;
        }
        // Order matters here. UpdateRequirement picks its level from AchievementState, and
        // RecalcProgress clamps against the Requirement it sets.
        UpdateRequirement();
        RecalcProgress();

        // The reward grows by one per claimed level: 0 claimed pays 3, 2 claimed pays 5.
        SlurpyReward = 3 + (int)LevelClaimed;
    }

    public void ClaimReward()
    {
        // Pays the SlurpyReward computed at the last reset, which matches the level being claimed
        // now, before the increment.
        g.UpdateSlurpies(SlurpyReward, true, true);

        LevelClaimed++;
        ResetAchievementState();

        // After the increment, LevelClaimed - 1 is the index of the level just claimed: claiming
        // level 1 reads AchievementIDs[0].
        string id = ad.AchievementIDs[LevelClaimed - 1];
        AchievementsController.Instance.ReportAchievementComplete(id);
    }

    public void RecalcProgress()
    {
        // Each polled type feeds its current value to UpdateStateVsCurrentProgress. The
        // event-style types listed at the end are left unchanged here.
        switch(AchievementType)
        {
            case ACHIEVEMENT_TYPE.STAT_REACHED:
                UpdateStateVsCurrentProgress(PopulationController.Instance.MaxPopulationStat);
                break;
            case ACHIEVEMENT_TYPE.COOKIES_EARNED:
                UpdateAchievementForStat(PLAYER_STAT_TYPE.TOTAL_COOKIES_PRODUCED);
                break;
            case ACHIEVEMENT_TYPE.EVOLUTIONS:
                UpdateAchievementForStat(PLAYER_STAT_TYPE.EVOLUTIONS);
                break;
            case ACHIEVEMENT_TYPE.MAPS_CONQUERED:
                UpdateAchievementForStat(PLAYER_STAT_TYPE.TOTAL_MAPS_CONQUERED);
                break;
            case ACHIEVEMENT_TYPE.RESEARCH_COMPLETE:
                UpdateStateVsCurrentProgress((int)g.EarnedResearchPoints);
                break;
            case ACHIEVEMENT_TYPE.TILES_CONQUERED:
                UpdateAchievementForStat(PLAYER_STAT_TYPE.TOTAL_TILES_CONQUERED);
                break;
            case ACHIEVEMENT_TYPE.DERPS_SACRIFICED:
                UpdateAchievementForStat(PLAYER_STAT_TYPE.DERPS_SACRIFICED);
                break;
            case ACHIEVEMENT_TYPE.CLOUD_SAVED:
                // A recorded cloud save counts as 1 against its requirement of 1.
                UpdateStateVsCurrentProgress(DataController.Instance.CurrentGameState.LastCloudSaveTime == DateTime.MinValue ? 0 : 1);
                break;
            case ACHIEVEMENT_TYPE.TWELFTH_MAN:
                UpdateStateVsCurrentProgress(g.PopulationLimit);
                break;
            case ACHIEVEMENT_TYPE.ARM_CANDY:
                // Uses the generation gap between King and Queen, and is skipped while either one
                // is missing.
                if(PopulationController.Instance.King != null && PopulationController.Instance.Queen != null) 
                {
                    UpdateStateVsCurrentProgress(Mathf.Abs(PopulationController.Instance.King.Generation - PopulationController.Instance.Queen.Generation));
                }
                break;
            case ACHIEVEMENT_TYPE.META_EVOLUTIONS:
                UpdateAchievementForStat(PLAYER_STAT_TYPE.META_EVOLUTIONS);
                break;
            case ACHIEVEMENT_TYPE.WHEEL_SPINS:
                UpdateAchievementForStat(PLAYER_STAT_TYPE.CASINO_WHEEL_SPINS);
                break;
            case ACHIEVEMENT_TYPE.LEET_DERP:
                // Guarded because Max throws on an empty sequence.
                if(g.Creatures.Count > 0)
                {
                    UpdateStateVsCurrentProgress(g.Creatures.Max(o => (int)o.Level));
                }
                break;
            case ACHIEVEMENT_TYPE.ONE_DERP_ARMY:
            case ACHIEVEMENT_TYPE.DOH:
            case ACHIEVEMENT_TYPE.DERP:
            case ACHIEVEMENT_TYPE.KAPITAAL:
            case ACHIEVEMENT_TYPE.MAXIMUM_QQ:
            case ACHIEVEMENT_TYPE.DOING_IT_WRONG:
            case ACHIEVEMENT_TYPE.UNPLUG:
            case ACHIEVEMENT_TYPE.OVER_9000:
            case ACHIEVEMENT_TYPE.DERP_WRANGLER:
            case ACHIEVEMENT_TYPE.DERPOMANCER:
            case ACHIEVEMENT_TYPE.FOLLIES_OF_WAR:
            case ACHIEVEMENT_TYPE.UNPREPARED:
            case ACHIEVEMENT_TYPE.GIRL_POWER:
            case ACHIEVEMENT_TYPE.GAME_COMPLETE:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_ICE:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_DESERT:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_LAVA:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_SPACE:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_CELESTIAL:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_SWAMP:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_FOREST:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_CANDY:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_ANOTHER_LEVEL:
                break;
            default:
                Debug.LogWarning("wah wah, no case mapped for achievement type to update progress! " + AchievementType);
                break;
        }
    }

    private void UpdateAchievementForStat(PLAYER_STAT_TYPE statType)
    {
        UpdateStateVsCurrentProgress(DataController.Instance.CurrentGameState.GetPlayerStat(statType).StatValue);
    }

    /// <summary>
    /// A negative Requirement means the target is at or below that value, so progress is clamped
    /// from below; otherwise it is clamped from above. Either way, Progress equals Requirement
    /// exactly when the goal is met. Example: with requirement 12 and current 15, progress is 12
    /// and the level is met; with requirement -100 and current -150, progress is -100 and it is
    /// met.
    /// </summary>
    public void UpdateStateVsCurrentProgress(double current)
    {
        if(Requirement < 0)
        {
            Progress = Math.Max(current, Requirement);
        }
        else
        {
            Progress = Math.Min(current, Requirement);
        }

        // Only the EARNING state moves forward, so later calls do not notify again until a claim
        // resets the state. LevelEarned rises by one level per transition, even when the value
        // passes several levels' requirements.
        if(AchievementState == ACHIEVEMENT_STATE.EARNING && Progress == Requirement)
        {
            AchievementState = ACHIEVEMENT_STATE.CLAIMABLE;

            LevelEarned = (int)LevelClaimed + 1;
            string achievementCompleteMessage;
            if((int)ad.AchievementLevels > 1)
            {
                achievementCompleteMessage = ad.AchievementName + " " + SBUtils.RomanNumeralsForInt((int)LevelEarned) + " Unlocked!";
            }
            else
            {
                achievementCompleteMessage = ad.AchievementName + " Unlocked!";
            }
            NotificationController.Instance.SpawnNotification(new Notification(achievementCompleteMessage, "achievements", SFX_TYPE.ACHIEVEMENT, false));
            AchievementsController.Instance.AchievementEarned(this);
        }
    }

    private void UpdateRequirement()
    {
        // Types without a case keep double.MaxValue. The Min clamp cannot reach it, so they are
        // never earned.
        Requirement = double.MaxValue;

        int levelToShow;
        // While EARNING or CLAIMABLE, the target is the next level. Once COMPLETE, the last
        // claimed level is shown.
        if(AchievementState == ACHIEVEMENT_STATE.EARNING || AchievementState == ACHIEVEMENT_STATE.CLAIMABLE)
        {
            levelToShow = (int)LevelClaimed + 1;
        }
        else
        {
            levelToShow = (int)LevelClaimed;
        }

        switch(AchievementType)
        {
            case ACHIEVEMENT_TYPE.STAT_REACHED: 
                // Raw value before truncation: level 1 is 1·300·1 = 300; level 2 is 4·300·2^4 =
                // 19200.
                Requirement = ( Math.Pow(levelToShow, levelToShow) * 300 ) * ( Math.Pow(levelToShow, Math.Pow(2, levelToShow) ) );
                Requirement = Requirement.TruncateToSignificantDigits(1);
                break;

            case ACHIEVEMENT_TYPE.COOKIES_EARNED:
                // Level 1 gives 5000 before truncation, since 1 raised to any power is 1.
                Requirement = ( Math.Pow(levelToShow, levelToShow) * 5000 ) * ( Math.Pow(levelToShow, Math.Pow(2.2, levelToShow) ) );
                Requirement = Requirement.TruncateToSignificantDigits(1);
                break;

            case ACHIEVEMENT_TYPE.TILES_CONQUERED:
                // Level 1 gives 50 before truncation.
                Requirement = levelToShow * 50 * (Math.Pow(levelToShow, Math.Pow(1.125, levelToShow)));
                Requirement = Requirement.TruncateToSignificantDigits(2);
                break;

            case ACHIEVEMENT_TYPE.MAPS_CONQUERED:
                // Level 1 gives 1. The int cast drops the fraction.
                Requirement = levelToShow * Math.Pow(levelToShow, Math.Pow(1.11, levelToShow));
                Requirement = (int)Requirement;
                break;

            case ACHIEVEMENT_TYPE.RESEARCH_COMPLETE:
                // Uses the float Mathf.Pow: level 3 gives 9·10 = 90.
                Requirement = Mathf.Pow(levelToShow, 2) * 10;
                break;

            case ACHIEVEMENT_TYPE.EVOLUTIONS:
                // Level 1 gives floor(1.6) = 1, level 2 gives floor(2.56) = 2, and level 3 gives
                // floor(4.096) = 4.
                Requirement = Math.Floor(Math.Pow(1.6, levelToShow));
                break;

            case ACHIEVEMENT_TYPE.TWELFTH_MAN:
                Requirement = 12;
                break;

            case ACHIEVEMENT_TYPE.DERPS_SACRIFICED:
                // Level 1 gives 50 before truncation. The result is then cut to an int.
                Requirement = (levelToShow * 50 * (Math.Pow(levelToShow, Math.Pow(1.198, levelToShow))));
                Requirement = (int)Requirement.TruncateToSignificantDigits(2);
                break;

            case ACHIEVEMENT_TYPE.ARM_CANDY:
                Requirement = 10;
                break;

            case ACHIEVEMENT_TYPE.UNPLUG:
                Requirement = 100;
                break;

            case ACHIEVEMENT_TYPE.OVER_9000:
                Requirement = 9001;
                break;

            case ACHIEVEMENT_TYPE.MAXIMUM_QQ:
                // This negative value selects the Max clamp in UpdateStateVsCurrentProgress.
                Requirement = -100;
                break;

            case ACHIEVEMENT_TYPE.DERP_WRANGLER:
                Requirement = 7;
                break;

            case ACHIEVEMENT_TYPE.DERPOMANCER:
                Requirement = 30;
                break;

            case ACHIEVEMENT_TYPE.DOING_IT_WRONG:
                // Zero takes the Min clamp, so any current value of 0 or more meets it.
                Requirement = 0;
                break;

            case ACHIEVEMENT_TYPE.GIRL_POWER:
                Requirement = 6;
                break;

            case ACHIEVEMENT_TYPE.FOLLIES_OF_WAR:
                Requirement = 20;
                break;

            case ACHIEVEMENT_TYPE.META_EVOLUTIONS:
                // Level 1 gives 1; level 2 gives 2·2^1.25 ≈ 4.76, which rounds to 5.
                Requirement = levelToShow * Math.Pow(levelToShow, 1.25);
                Requirement = Math.Round(Requirement);
                break;

            case ACHIEVEMENT_TYPE.WHEEL_SPINS:
                Requirement = 1000;
                break;

            case ACHIEVEMENT_TYPE.LEET_DERP:
                Requirement = 137;
                break;

            case ACHIEVEMENT_TYPE.CLOUD_SAVED:
            case ACHIEVEMENT_TYPE.ONE_DERP_ARMY:
            case ACHIEVEMENT_TYPE.UNPREPARED:
            case ACHIEVEMENT_TYPE.GAME_COMPLETE:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_ICE:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_DESERT:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_LAVA:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_SPACE:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_CELESTIAL:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_SWAMP:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_FOREST:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_CANDY:
            case ACHIEVEMENT_TYPE.META_EVOLVED_FROM_ANOTHER_LEVEL:
                // These one-off achievements are met by a value of 1.
                Requirement = 1;
                break;
        }
    }
}
