/*
 * Pairs a stat type with an obscured value and saves it through ISerializable. The value is stored
 * as a plain double and restored into the obscured field on load.
 */
using System;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable] 
public class Stat : ISerializable {
	public ObscuredDouble Value;
	public STAT_TYPE StatType;

	public Stat(double value, STAT_TYPE statType) {
		Value = value;
		StatType = statType;
	}

	/// <summary>
	/// Used by the formatter when reading; the keys match those in GetObjectData.
	/// </summary>
	private Stat(SerializationInfo info, StreamingContext context) {
		Value = (double)info.GetValue("Value", typeof(double));
		StatType = (STAT_TYPE)info.GetValue("StatType", typeof(STAT_TYPE));
	}

	public string StatIconName {
		get {
			return SBUtils.SpriteNameForStatType(StatType);
		}
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Value", (double)Value);
		info.AddValue("StatType", StatType);
	}
}
