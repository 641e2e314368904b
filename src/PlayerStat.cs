/*
 * One numeric statistic keyed by PLAYER_STAT_TYPE, written and read through ISerializable under
 * the keys StatType and StatValue.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Runtime.Serialization;

[System.Serializable]
public class PlayerStat : ISerializable {
	public PLAYER_STAT_TYPE StatType;
	public ObscuredDouble StatValue;
		
	#region ISerializable implementation

	public PlayerStat(PLAYER_STAT_TYPE statType, double value) {
		StatType = statType;
		StatValue = value;
	}

	PlayerStat (SerializationInfo info, StreamingContext context)
	{
		// Reset the property value using the GetValue method.
		StatType = (PLAYER_STAT_TYPE)info.GetValue("StatType", typeof(PLAYER_STAT_TYPE));
		StatValue = (double)info.GetValue("StatValue", typeof(double));
	}

	public void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		info.AddValue("StatType", StatType);
		// The cast unwraps the ObscuredDouble, so a plain double is stored, and the reading
		// constructor casts it back.
		info.AddValue("StatValue", (double)StatValue);
	}
		
	#endregion
}
