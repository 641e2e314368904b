// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms (ILocalUser, IUserProfile): the local
// player's platform account is a setting, $GAME_PLAYER_ACCOUNT. Unset (as on this machine by default), the local
// user is never authenticated; set, a sign-in finds that account. Every report fails (on a later frame).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool signedIn;
			public string id { get { return Account ?? "0"; } }
			public string userName { get { return ""; } }
			// Signed in until the account is gone from the setting.
			public bool authenticated { get { return signedIn && Account != null; } }
			// A sign-in is a round trip: it answers two frames later, after the scene's Start has run.
			public void Authenticate(Action<bool> callback) { Engine.Post(() => Engine.Post(() => { signedIn = Account != null; callback(signedIn); })); }
		}

		static string Account { get { return Environment.GetEnvironmentVariable("GAME_PLAYER_ACCOUNT"); } }

		// A new start of the program: nobody has signed in yet.
		internal static void SignOut() { ((LocalUser)user).signedIn = false; }

		static readonly ILocalUser user = new LocalUser();
		public static ILocalUser localUser { get { return user; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Engine.Post(() => callback(false)); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Engine.Post(() => callback(false)); }
	}
}
