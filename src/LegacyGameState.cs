/*
 * Serializable save state holding a version string and a list of player stats, restored through a
 * custom ISerializable constructor. GetPlayerStat returns the stat for a type and creates it if it
 * is absent, so callers never receive null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[System.Serializable]
public class LegacyGameState : ISerializable
{
	string _gameSaveVersion;
	public ObscuredString GameSaveVersion {
		get {
			// The version is filled in only while the game is playing and only when it is null or
			// empty; it is then taken from DataController's Version and kept.
			if (Application.isPlaying && string.IsNullOrEmpty (_gameSaveVersion)) {
				_gameSaveVersion = Singleton<DataController>.Instance.Version;
			}
			return _gameSaveVersion;
		}
		set {
			_gameSaveVersion = value;
		}
	}

	public ObscuredDouble DerpySlurps = 0;
	public List<PlayerStat> PlayerStats = new List<PlayerStat> ();

	public LegacyGameState ()
	{
	}

	public PlayerStat GetPlayerStat (PLAYER_STAT_TYPE statType)
	{
		// Find returns the first match, so when a type appears twice the earlier entry wins.
		PlayerStat ps = PlayerStats.Find (p => {
			return p.StatType == statType;
		});
		// When the type is missing, a stat with value 0 is appended and returned, so later calls
		// find this same entry.
		if (ps == null) {
			ps = new PlayerStat (statType, 0);
			PlayerStats.Add (ps);
		}
		return ps;
	}

	#region ISerializable implementation

	LegacyGameState (SerializationInfo info, StreamingContext context)
	{
		// Reset the property value using the GetValue method.
		GameSaveVersion = (string)info.GetValue ("GameSaveVersion", typeof(string));
		PlayerStats = (List<PlayerStat>)info.GetValue ("PlayerStats", typeof(List<PlayerStat>));
	}

	public void GetObjectData (SerializationInfo info, StreamingContext context)
	{
	}

	#endregion
}
