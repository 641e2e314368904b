// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms (ILocalUser, IUserProfile): there is no
// social platform here, so the local user is never authenticated and every report fails (on a later frame).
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
			public string id { get { return "0"; } }
			public string userName { get { return ""; } }
			public bool authenticated { get { return false; } }
			public void Authenticate(Action<bool> callback) { Engine.Post(() => callback(false)); }
		}

		static readonly ILocalUser user = new LocalUser();
		public static ILocalUser localUser { get { return user; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Engine.Post(() => callback(false)); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Engine.Post(() => callback(false)); }
	}
}
