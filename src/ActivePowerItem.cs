/*
 * Saved record of a power that is running now, with its remaining active time, serialized under
 * explicit keys. The obscured time is written as a plain float and converted back on load.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Runtime.Serialization;

[Serializable]
public class ActivePowerItem : ISerializable
{
    /// <summary>
    /// Obscured in memory, but written to the save as a plain float.
    /// </summary>
    public ObscuredFloat ActiveTimeRemaining;
    public POWER_TYPE PowerType;

    public ActivePowerItem(POWER_TYPE powerType, float activeTimeRemaining)
    {
        PowerType = powerType;
        ActiveTimeRemaining = activeTimeRemaining;
    }

    private ActivePowerItem(SerializationInfo info, StreamingContext context)
    {
        ActiveTimeRemaining = (float)info.GetValue("ActiveTimeRemaining", typeof(float));
        PowerType = (POWER_TYPE)info.GetValue("PowerType", typeof(POWER_TYPE));
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) 
    {
        info.AddValue("ActiveTimeRemaining", (float)ActiveTimeRemaining);
        info.AddValue("PowerType", PowerType);
    }
}
