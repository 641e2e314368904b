// Stand-in for Google Play Games' PlayGamesPlatform: there is no Google sign-in on this machine, so Activate only
// says so; UnityEngine.Social stays unauthenticated.
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Activate()
		{
			Debug.Log("Google Play Games: sign-in not available here");
			return new PlayGamesPlatform();
		}
	}
}
