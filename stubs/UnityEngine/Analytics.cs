// Stands in for UnityEngine.Analytics.Analytics: custom events are logged, nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	/// <summary>
	/// Only Ok here; Unity also returns failures like NotInitialized.
	/// </summary>
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName) { return CustomEvent(customEventName, null); }
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? "" : " {" + string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value)) + "}";
			Debug.Log("[Analytics] " + customEventName + data);
			return AnalyticsResult.Ok;
		}
	}
}
