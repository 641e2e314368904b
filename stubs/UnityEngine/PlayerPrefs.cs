// Stands in for UnityEngine.PlayerPrefs: keys kept as JSON in PlayerPrefs.json in
// Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (KeyValuePair<string, JToken> kv in JObject.Parse(File.ReadAllText(FilePath)))
						prefs[kv.Key] = kv.Value.Type == JTokenType.Integer ? (object)(int)kv.Value
							: kv.Value.Type == JTokenType.Float ? (object)(float)kv.Value : (string)kv.Value;
				return prefs;
			}
		}
		internal static void Unload() { prefs = null; }

		public static void SetString(string key, string value) { Prefs[key] = value; Save(); }
		public static int GetInt(string key, int defaultValue = 0) { return Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		public static void Save()
		{
			if (prefs != null) File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs, new JsonSerializerSettings { FloatFormatHandling = FloatFormatHandling.DefaultValue }));
		}
	}
}
