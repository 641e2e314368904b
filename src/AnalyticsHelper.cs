/*
 * Sends custom analytics events, first converting anti-cheat obscured values in the parameters to
 * plain int, float, double or string so the dictionary can be serialized. Unity exceptions are
 * logged as warnings rather than thrown.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using CodeStage.AntiCheat.ObscuredTypes;

public class AnalyticsHelper : MonoBehaviour {

	public static void LogEvent(string eventName){
		try {
			// Passing null sends the event with no parameters.
			LogEvent(eventName, null);
		} catch (UnityException gEx) {
			Debug.LogWarning("Analytics exception for event " + eventName + ": " + gEx.Message);
		}
	}

	public static void LogEvent(string eventName, Dictionary<string,object> parameters){
		try {
			if (parameters == null)
				Analytics.CustomEvent(eventName);
			else {

				// can't serialize (create a dictionary to json) if the values are of type ObscuredInt, ObscuredFloat, etc, so we must convert them to basic types
				List<string> keys = parameters.Keys.ToList();
				// Keys are copied to a list first because the loop writes converted values back
				// into the same dictionary, which would break enumeration over the live key
				// collection. The caller's dictionary is changed in place.
				foreach(string key in keys){
					var theObject = parameters[key];

					// Each check compares against the original value's exact type, so at most one
					// conversion applies and any other type is sent unchanged.
					if (theObject.GetType() ==
						typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt))
						parameters[key] = (int) (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt) theObject;

					if (theObject.GetType() ==
						typeof(ObscuredFloat))
						parameters[key] = (float) (ObscuredFloat) theObject;

					if (theObject.GetType() ==
						typeof(ObscuredDouble))
						parameters[key] = (double) (ObscuredDouble) theObject;

					if (theObject.GetType() ==
						typeof(ObscuredString))
						parameters[key] = (string) (ObscuredString) theObject;
				}
				Analytics.CustomEvent(eventName, parameters);
			}


		} catch (UnityException gEx) {
			Debug.LogWarning("Analytics exception for event " + eventName + ": " + gEx.Message);
		}
	}
	
}
