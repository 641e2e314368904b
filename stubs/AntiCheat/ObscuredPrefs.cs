// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredPrefs: strings stored through PlayerPrefs under the same
// key, the value encrypted (ObscuredString's encrypted form).
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, ((ObscuredString)value).GetEncrypted());
		}

		public static string GetString(string key, string defaultValue)
		{
			if (!PlayerPrefs.HasKey(key))
				return defaultValue;
			ObscuredString s = string.Empty;
			s.SetEncrypted(PlayerPrefs.GetString(key));
			return s;
		}

		public static bool HasKey(string key)
		{
			return PlayerPrefs.HasKey(key);
		}

		public static void Save()
		{
			PlayerPrefs.Save();
		}
	}
}
