// Stand-in for the PlayFab SDK's PlayFabClientAPI: an in-process server. Each call does its work at once
// against the accounts in PlayFabLocalStore and answers through the result or error callback on the next
// frame (Engine.Post). Logins open a session for one account; the other calls act on that account.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		/// <summary>PlayFab id of the logged-in account, null before any login.</summary>
		static string session;

		/// <summary>Test hook: ends the session, as a new run of the game starts without one.</summary>
		public static void EndSessionForTest() { session = null; }

		class Failure : Exception
		{
			public PlayFabError Error;
			public Failure(PlayFabErrorCode code, string message) { Error = new PlayFabError { Error = code, ErrorMessage = message }; }
		}

		static void Call<T>(Action<T> resultCallback, Action<PlayFabError> errorCallback, Func<Dictionary<string, PlayFabAccount>, T> work)
		{
			PlayFabError error = null;
			T result = default(T);
			try
			{
				var accounts = PlayFabLocalStore.Load();
				result = work(accounts);
				PlayFabLocalStore.Save(accounts);
			}
			catch (Failure f)
			{
				error = f.Error;
			}
			Engine.Post(() =>
			{
				if (error != null)
				{
					if (errorCallback != null) errorCallback(error);
				}
				else if (resultCallback != null)
					resultCallback(result);
			});
		}

		static PlayFabAccount Current(Dictionary<string, PlayFabAccount> accounts)
		{
			if (session == null)
				throw new Failure(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
			if (!accounts.ContainsKey(session))
				throw new Failure(PlayFabErrorCode.InvalidSessionTicket, "Session ticket is no longer valid");
			return accounts[session];
		}

		static LoginResult LogIn(PlayFabAccount a, bool created)
		{
			session = a.PlayFabId;
			return new LoginResult { PlayFabId = a.PlayFabId, NewlyCreated = created };
		}

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(resultCallback, errorCallback, accounts =>
			{
				var a = accounts.Values.FirstOrDefault(x => x.CustomId == request.CustomId);
				if (a != null)
					return LogIn(a, false);
				if (request.CreateAccount != true)
					throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
				a = PlayFabLocalStore.NewAccount(accounts);
				a.CustomId = request.CustomId;
				return LogIn(a, true);
			});
		}

		public static void LoginWithKongregate(LoginWithKongregateRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			// This sign-in fails whatever the request, while the SDK passes the Kongregate id and
			// ticket to the server to check.
			Call<LoginResult>(resultCallback, errorCallback, accounts =>
			{
				throw new Failure(PlayFabErrorCode.ServiceUnavailable, "Kongregate sign-in is not available here");
			});
		}

		public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(resultCallback, errorCallback, accounts =>
			{
				var a = accounts.Values.FirstOrDefault(x => x.Username != null && x.Username == request.Username);
				if (a == null)
					throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
				if (a.PasswordHash != PlayFabLocalStore.HashPassword(request.Password))
					throw new Failure(PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password");
				return LogIn(a, false);
			});
		}

		public static void AddUsernamePassword(AddUsernamePasswordRequest request, Action<AddUsernamePasswordResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(resultCallback, errorCallback, accounts =>
			{
				var a = Current(accounts);
				// The username, password and email are stored as given, with none of the length or
				// format checks the PlayFab server makes.
				if (accounts.Values.Any(x => x != a && x.Username == request.Username))
					throw new Failure(PlayFabErrorCode.UsernameNotAvailable, "Username not available");
				a.Username = request.Username;
				a.PasswordHash = PlayFabLocalStore.HashPassword(request.Password);
				a.Email = request.Email;
				return new AddUsernamePasswordResult { Username = a.Username };
			});
		}

		public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request, Action<SendAccountRecoveryEmailResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(resultCallback, errorCallback, accounts =>
			{
				var a = accounts.Values.FirstOrDefault(x => x.Email != null && string.Equals(x.Email, request.Email, StringComparison.OrdinalIgnoreCase));
				if (a == null)
					throw new Failure(PlayFabErrorCode.AccountNotFound, "No account with that email address");
				Debug.Log("account recovery requested for " + a.Username + " (no mail is sent from this machine)");
				return new SendAccountRecoveryEmailResult();
			});
		}

		public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(resultCallback, errorCallback, accounts =>
			{
				var a = Current(accounts);
				var info = new UserAccountInfo { PlayFabId = a.PlayFabId, Username = a.Username, CustomIdInfo = new UserCustomIdInfo { CustomId = a.CustomId } };
				return new GetAccountInfoResult { AccountInfo = info };
			});
		}

		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(resultCallback, errorCallback, accounts => new GetUserInventoryResult { Inventory = Current(accounts).Inventory });
		}

		public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(resultCallback, errorCallback, accounts =>
			{
				var inventory = Current(accounts).Inventory;
				// ConsumeCount is ignored and the whole instance is removed, whereas the SDK's
				// server takes that many uses off the item and removes it only when none remain.
				if (inventory.RemoveAll(i => i.ItemInstanceId == request.ItemInstanceId) == 0)
					throw new Failure(PlayFabErrorCode.ItemNotFound, "Item not found");
				return new ConsumeItemResult { ItemInstanceId = request.ItemInstanceId };
			});
		}

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(resultCallback, errorCallback, accounts =>
			{
				var a = Current(accounts);
				foreach (var pair in request.Data)
					a.Data[pair.Key] = pair.Value;
				return new UpdateUserDataResult();
			});
		}

		/// <summary>Keys the account doesn't hold are left out of the result; an unknown account is an error.</summary>
		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(resultCallback, errorCallback, accounts =>
			{
				var a = Current(accounts);
				if (!string.IsNullOrEmpty(request.PlayFabId) && !accounts.TryGetValue(request.PlayFabId, out a))
					throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
				var data = new Dictionary<string, UserDataRecord>();
				foreach (var pair in a.Data)
					if (request.Keys == null || request.Keys.Contains(pair.Key))
						data[pair.Key] = new UserDataRecord { Value = pair.Value };
				return new GetUserDataResult { Data = data };
			});
		}
	}
}
