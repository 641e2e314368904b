/*
 * Tracks achievement progress from game events and sends achievement and leaderboard results to
 * Unity's Social API. Awake subscribes to game-load and population events, registers two
 * leaderboards and creates the secret-achievement cache. When the game state loads, leaderboard
 * submissions are scheduled. After post-load, achievement states are reset and the secret items
 * still in EARNING are cached, along with the arm-candy and leet-derp items. Creature events then
 * pass values to achievement items, either through that cache or by looking the item up by type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementsController : Singleton<AchievementsController>
{
    /// <summary>
    /// AchievementEarned calls these listeners in list order, passing each one the earned item.
    /// </summary>
    public List<Action<AchievementItem>> OnAchievementEarned = new List<Action<AchievementItem>>();

    // keep references to these because they will be checked a lot
    private Dictionary<ACHIEVEMENT_TYPE, AchievementItem> UnearnedSecretAchievements;
    /// <summary>
    /// PostGameLoaded sets these two fields. CreatureRoleChanged and CreatureLevelledUp use them
    /// directly, so they rely on post-load having run first.
    /// </summary>
    private AchievementItem armCandyAchievementItem;
    private AchievementItem leetDerpAchievementItem;

    public List<LeaderboardDetails> Leaderboards = new List<LeaderboardDetails>();

    protected override void Awake()
    {
        base.Awake();
        // These subscriptions are the only way the handlers below get called.
        Singleton<DataController>.Instance.OnGameStateLoaded.Add(GameLoaded);
        Singleton<DataController>.Instance.OnPostGameLoaded.Add(PostGameLoaded);
        Singleton<PopulationController>.Instance.OnCreatureSpawned.Add(CreatureSpawned);
        Singleton<PopulationController>.Instance.OnCreatureDied.Add(CreatureDied);
        Singleton<PopulationController>.Instance.OnCreatureRoleChanged.Add(CreatureRoleChanged);
        Singleton<PopulationController>.Instance.OnCreatureLevelledUp.Add(CreatureLevelledUp);
        // The ID string is the key that SubmitLeaderboardScore later receives.
        Leaderboards.Add(new LeaderboardDetails("LEADERBOARD_ID_GENERATIONS", "Generations"));
        Leaderboards.Add(new LeaderboardDetails("LEADERBOARD_ID_MAPS_CONQUERED", "Maps Conquered"));
        UnearnedSecretAchievements = new Dictionary<ACHIEVEMENT_TYPE, AchievementItem>();
    }

    void GameLoaded()
    {
        // Both calls look up the method by its name, so renaming either method breaks them. Maps
        // conquered is sent once after 10 seconds, and generations after 10 seconds and then every
        // 60.
        Invoke("SubmitMapsConqueredLeaderboardScore", 10f);
        InvokeRepeating("SubmitGenerationsLeaderboardScore", 10f, 60f);
    }

    public void SubmitMapsConqueredLeaderboardScore()
    {
        var totalMapsConqueredStat = Singleton<DataController>.Instance.CurrentGameState.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_MAPS_CONQUERED);
        // A zero stat submits nothing.
        if(totalMapsConqueredStat.StatValue > 0)
        {
            SubmitLeaderboardScore(totalMapsConqueredStat.StatValue, "LEADERBOARD_ID_MAPS_CONQUERED");
        }
    }

    void SubmitGenerationsLeaderboardScore()
    {
        // Keeps the highest generation, cut to an int. For example, creatures at 3.7 and 5.2
        // submit 5, and an empty population submits 0.
        double oldestGen = 0;
        for (int i = 0; i < Singleton<PopulationController>.Instance.Creatures.Count; i++)
        {
            Creature creature = Singleton<PopulationController>.Instance.Creatures[i];
            if ((int)creature.Generation > oldestGen)
            {
                oldestGen = (int)creature.Generation;
            }
        }
        SubmitLeaderboardScore(oldestGen, "LEADERBOARD_ID_GENERATIONS");
    }

    void PostGameLoaded()
    {
        // States are reset before the cache is built, so the EARNING filter below sees the reset
        // values.
        for (int i = 0; i < Singleton<DataController>.Instance.CurrentGameState.AchievementItems.Count; i++)
        {
            Singleton<DataController>.Instance.CurrentGameState.AchievementItems[i].ResetAchievementState();
        }

        UnearnedSecretAchievements.Clear();
        foreach (AchievementItem achieve in Singleton<DataController>.Instance.CurrentGameState.AchievementItems)
        {
            if(achieve.ad.Secret && achieve.AchievementState == ACHIEVEMENT_STATE.EARNING)
            {
                // If two secret items shared a type, Dictionary.Add would throw.
                UnearnedSecretAchievements.Add(achieve.AchievementType, achieve);
            }
        }
        // Find returns null when no item has that type.
        armCandyAchievementItem = Singleton<DataController>.Instance.CurrentGameState.AchievementItems.Find((AchievementItem i) => { return i.AchievementType == ACHIEVEMENT_TYPE.ARM_CANDY; });
        leetDerpAchievementItem = Singleton<DataController>.Instance.CurrentGameState.AchievementItems.Find((AchievementItem i) => { return i.AchievementType == ACHIEVEMENT_TYPE.LEET_DERP; });
    }

    void CreatureSpawned(Creature c)
    {
        CheckSecretAchievement(ACHIEVEMENT_TYPE.OVER_9000, (int)c.Generation);
        // DOING_IT_WRONG is checked only when the minimum stat is 0, and 0 is the value passed in.
        if (Singleton<PopulationController>.Instance.MinPopulationStat == 0)
        {
            CheckSecretAchievement(ACHIEVEMENT_TYPE.DOING_IT_WRONG, Singleton<PopulationController>.Instance.MinPopulationStat);
        }
        // update the progress of the generic stat reached achievement to the new stat
        UpdateAchievementProgress(ACHIEVEMENT_TYPE.STAT_REACHED, Singleton<PopulationController>.Instance.MaxPopulationStat);
    }

    void CreatureDied(Creature c)
    {
        // Only non-enemy deaths count, and the creature's level is passed truncated to an int.
        if (!c.isEnemy)
            CheckSecretAchievement(ACHIEVEMENT_TYPE.UNPLUG, (int)c.Level);
    }

    void CreatureRoleChanged(Creature c)
    {
        // Only a change to the leader role triggers recalculation.
        if (c.Role == CREATURE_ROLE.LEADER)
            armCandyAchievementItem.RecalcProgress();
    }

    void CreatureLevelledUp(Creature c)
    {
        leetDerpAchievementItem.UpdateStateVsCurrentProgress((int)c.Level);
    }

    public void CheckSecretAchievement(ACHIEVEMENT_TYPE t, double current)
    {
        // Ignores non-secret types, types already claimable, and everything before post-load has
        // filled the cache.
        if (!UnearnedSecretAchievements.ContainsKey(t)) return;
        AchievementItem achieve = UnearnedSecretAchievements[t];
        if (achieve != null)
        {
            if(achieve.AchievementState == ACHIEVEMENT_STATE.EARNING)
            {
                achieve.UpdateStateVsCurrentProgress(current);
                // Once an item turns CLAIMABLE it leaves the cache and is no longer checked.
                if(achieve.AchievementState == ACHIEVEMENT_STATE.CLAIMABLE)
                {
                    UnearnedSecretAchievements.Remove(achieve.AchievementType);
                }
            }
        }
    }

    public void AchievementEarned(AchievementItem achieve)
    {
        // The dialog is spawned before any listener runs.
        Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.ACHIEVEMENT_EARNED);
        for (int i = 0; i < OnAchievementEarned.Count; i++)
        {
            OnAchievementEarned[i](achieve);
        }
    }

    // called to update one type of achievement with a current value
    public void UpdateAchievementProgress(ACHIEVEMENT_TYPE type, double progress)
    {
        // Returns quietly if no game state has been loaded yet.
        if (Singleton<DataController>.Instance.CurrentGameState == null) return;

        AchievementItem achievement = Singleton<DataController>.Instance.CurrentGameState.AchievementItems.Find((AchievementItem i) => { return i.AchievementType == type; });
        if(achievement != null)
        {
            achievement.UpdateStateVsCurrentProgress(progress);
        }
    }

    // reports every claimed achievement level to the online service
    public void SyncAchievements()
    {
        foreach (AchievementItem item in Singleton<DataController>.Instance.CurrentGameState.AchievementItems)
        {
            // If LevelClaimed is 2 and there are 3 levels, AchievementIDs[0] and [1] are reported.
            // Every sync reports them again, including ones reported before.
            for (int i = 0; i < (int)item.ad.AchievementLevels; i++)
            {
                // see if the local user has levelled this up beyond the index level we're at, in which case the achievement is unlocked
                if ((int)item.LevelClaimed >= i + 1)
                {
                    string achievementID = item.ad.AchievementIDs[i];
                    ReportAchievementComplete(achievementID);
                }
            }
        }
    }

    // report a unique achievement to the online service
    public void ReportAchievementComplete(string achievementID)
    {
        // When the user is not signed in, nothing is queued and nothing is logged.
        if (!Social.localUser.authenticated) return;

        Social.ReportProgress(achievementID, 100.0f, (bool success) =>
        {
            if (success)
            {
                Debug.Log(achievementID + " achievement posted");
            }
            else
            {
                Debug.Log(achievementID + " achievement post failed");
            }
        });
    }

    public void SubmitLeaderboardScore(double value, string leaderboardID)
    {
        if (!Social.localUser.authenticated) return;
        // The cast to long cuts off any fraction, and the callback ignores whether the submission
        // succeeded.
        Social.ReportScore((long)value, leaderboardID, (bool success) =>
        {
        });
    }

}
