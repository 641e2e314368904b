/*
 * Holds the fixed definition of one achievement: its name, its type, how many levels it has, a
 * text suffix, a secret flag and one ID per level. It serializes itself through ISerializable
 * under explicit string keys. The private constructor reads back exactly the keys that
 * GetObjectData writes. The obscured level count is stored as a plain int.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Runtime.Serialization;

[Serializable]
public class AchievementData : ISerializable
{
    /// <summary>
    /// Level count defaults to 1. AchievementItem treats the achievement as COMPLETE once
    /// LevelClaimed equals this value, and adds a Roman numeral to the unlock message only when it
    /// is above 1.
    /// </summary>
    public ObscuredInt AchievementLevels = 1;
    public string AchievementName;
    public ACHIEVEMENT_TYPE AchievementType;
    public bool Secret;
    public string RequirementSuffix;
    /// <summary>
    /// AchievementItem.ClaimReward indexes this array with LevelClaimed - 1, so it needs one entry
    /// per level, in level order.
    /// </summary>
    public string[] AchievementIDs;

    private AchievementData(SerializationInfo info, StreamingContext context)
    {
        AchievementType = (ACHIEVEMENT_TYPE)info.GetValue("AchievementType", typeof(ACHIEVEMENT_TYPE));
        AchievementName = (string) info.GetValue("AchievementName", typeof(string));
        // Reads key "AchievementIDs", the same key GetObjectData writes.
        AchievementIDs = (string[])info.GetValue("AchievementIDs", typeof(string[]));
        RequirementSuffix = (string) info.GetValue("RequirementSuffix", typeof(string));
        // Stored as an int and assigned back into the ObscuredInt field through its conversion
        // from int.
        AchievementLevels = (int)info.GetValue("AchievementLevels", typeof(int));
        Secret = (bool) info.GetValue("Secret", typeof(bool));
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) 
    {
        info.AddValue("AchievementType", AchievementType);
        info.AddValue("AchievementName", AchievementName);
        info.AddValue("AchievementIDs", AchievementIDs);
        info.AddValue("RequirementSuffix", RequirementSuffix);
        info.AddValue("AchievementLevels", (int)AchievementLevels);
        info.AddValue("Secret", Secret);
    }
}
