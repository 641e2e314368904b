// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms (ILocalUser, IUserProfile): there is no
// social platform here, so the local user is never authenticated (unless a test sets AccountForTest) and every
// report fails (on a later frame).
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
			public string id { get { return AccountForTest ?? "0"; } }
			public string userName { get { return ""; } }
			public bool authenticated { get { return signedIn; } }
			// A sign-in is a round trip: it answers two frames later, after the scene's Start has run.
			public void Authenticate(Action<bool> callback) { Engine.Post(() => Engine.Post(() => { signedIn = AccountForTest != null; callback(signedIn); })); }
		}

		/// <summary>Test hook: the platform account a sign-in finds (null, as on this machine: none).
		/// Setting it signs the user out until the next Authenticate.</summary>
		public static string AccountForTest { get { return account; } set { account = value; ((LocalUser)user).signedIn = false; } }
		static string account;

		static readonly ILocalUser user = new LocalUser();
		public static ILocalUser localUser { get { return user; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Engine.Post(() => callback(false)); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Engine.Post(() => callback(false)); }
	}
}
