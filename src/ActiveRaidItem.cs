/*
 * Saved record of a raid in progress: its type, its duration category and the time it has left. It
 * serializes through ISerializable under named keys, so the constructor can read them in an order
 * different from the one GetObjectData writes them in.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Runtime.Serialization;

/// <summary>
/// Like the others this class is marked [Serializable], so BinaryFormatter-style serialization
/// accepts it.
/// </summary>
[System.Serializable]
public class ActiveRaidItem : ISerializable
{
    public RAID_TYPE RaidType;
    public RAID_DURATION RaidDuration;
    /// <summary>
    /// Converted to and from a plain float when saved and loaded.
    /// </summary>
    public ObscuredFloat ActiveTimeRemaining;

    public ActiveRaidItem(RAID_TYPE raidType, RAID_DURATION raidDuration, float activeTimeRemaining)
    {
        RaidType = raidType;
        RaidDuration = raidDuration;
        ActiveTimeRemaining = activeTimeRemaining;
    }

    private ActiveRaidItem(SerializationInfo info, StreamingContext context)
    {
        ActiveTimeRemaining = (float)info.GetValue("ActiveTimeRemaining", typeof(float));
        RaidType = (RAID_TYPE)info.GetValue("RaidType", typeof(RAID_TYPE));
        RaidDuration = (RAID_DURATION)info.GetValue("RaidDuration", typeof(RAID_DURATION));
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) 
    {
        info.AddValue("ActiveTimeRemaining", (float)ActiveTimeRemaining);
        info.AddValue("RaidType", RaidType);
        info.AddValue("RaidDuration", RaidDuration);
    }
}
