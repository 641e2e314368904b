using CodeStage.AntiCheat.ObscuredTypes;
using System.Runtime.Serialization;

/// <summary>
/// Unlike the others this class has no [Serializable], so BinaryFormatter-style serialization
/// rejects it unless that is added.
/// </summary>
public class ActiveRaidItem : ISerializable
{
    public RAID_TYPE RaidType;
    public RAID_DURATION RaidDuration;
    public ObscuredFloat ActiveTimeRemaining;

    public ActiveRaidItem(RAID_TYPE raidType, RAID_DURATION raidDuration, float activeTimeRemaining)
    {
        RaidType = raidType;
        RaidDuration = raidDuration;
        ActiveTimeRemaining = activeTimeRemaining;
    }

    /// <summary>
    /// The same keys as GetObjectData; renaming either side breaks loading old saves.
    /// </summary>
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
