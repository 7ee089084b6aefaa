// Stands in for the Flurry Analytics plugin: a session and the events logged to it.
using System.Collections.Generic;
using UnityEngine;

public static class FlurryPlugin
{
	public static bool SessionStarted;
	/// <summary>
	/// Every event Flurry took, as (name, JSON), in order.
	/// </summary>
	public static List<KeyValuePair<string, string>> Events = new List<KeyValuePair<string, string>>();

	public static void InitialiseFlurry(string apiKey, string deviceId, int userAge, string userGender, bool reportCrashes)
	{
		SessionStarted = true;
	}

	/// <summary>
	/// As the SDK does, an event logged before the session starts is dropped.
	/// </summary>
	public static void LogFlurryEvent(string name, string json)
	{
		if (!SessionStarted)
		{
			return;
		}
		Events.Add(new KeyValuePair<string, string>(name, json));
		Debug.Log("Flurry: " + name + " " + json);
	}
}
