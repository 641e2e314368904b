// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): progression events are written to the log.
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

	public static class GameAnalytics
	{
		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
		{
			Debug.Log("GameAnalytics progression " + progressionStatus + ": " + progression01);
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
		{
			Debug.Log("GameAnalytics progression " + progressionStatus + ": " + progression01 + ":" + progression02);
		}
	}
}
