// Part of the in-process PlayFab stand-in: the accounts (sign-in ids, username, password hash, email, user data,
// inventory), kept in one JSON file beside the prefs (Application.persistentDataPath), so they last from one
// run to the next. GrantItem puts an item into an account's inventory (for tests; nothing in the game calls it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
	public class PlayFabAccount
	{
		public string PlayFabId;
		public string CustomId;
		public string Username;
		public string PasswordHash;
		public string Email;
		public Dictionary<string, string> Data = new Dictionary<string, string>();
		public List<ItemInstance> Inventory = new List<ItemInstance>();
	}

	public static class PlayFabLocalStore
	{
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playfab-accounts.json"); } }

		/// <summary>All accounts by PlayFab id.</summary>
		public static Dictionary<string, PlayFabAccount> Load()
		{
			if (!File.Exists(FilePath))
				return new Dictionary<string, PlayFabAccount>();
			return JsonConvert.DeserializeObject<Dictionary<string, PlayFabAccount>>(File.ReadAllText(FilePath));
		}

		public static void Save(Dictionary<string, PlayFabAccount> accounts)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(accounts, Formatting.Indented));
		}

		public static PlayFabAccount NewAccount(Dictionary<string, PlayFabAccount> accounts)
		{
			var a = new PlayFabAccount { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
			accounts[a.PlayFabId] = a;
			return a;
		}

		public static string HashPassword(string password)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty)));
		}

		/// <summary>Adds an item with the given catalog id to the account's inventory; returns its instance id.</summary>
		public static string GrantItem(string playFabId, string itemId)
		{
			var accounts = Load();
			var item = new ItemInstance { ItemId = itemId, ItemInstanceId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
			accounts[playFabId].Inventory.Add(item);
			Save(accounts);
			return item.ItemInstanceId;
		}
	}
}
