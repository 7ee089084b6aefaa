/*
 * Forwards analytics events to Flurry. Awake starts the plugin with the serialized API key and the
 * device's unique identifier, then registers a logger with AnalyticsManager, and OnDestroy removes
 * that logger again.
 */
using UnityEngine;

public class FlurryLogger : MonoBehaviour
{
	private class EventLogger : AnalyticsManager.IEventLogger
	{
		public void LogEvent(string eventTypeName, string eventJson)
		{
			FlurryPlugin.LogFlurryEvent(eventTypeName, eventJson);
		}
	}
	
	[SerializeField] private string m_apiKey;
	
	private EventLogger m_logger = new EventLogger();

	// Use this for initialization
	private void Awake()
	{
		FlurryPlugin.InitialiseFlurry(m_apiKey, SystemInfo.deviceUniqueIdentifier, 0, null, true);
		AnalyticsManager.EventLoggers.Add(m_logger);
	}

	private void OnDestroy()
	{
		AnalyticsManager.EventLoggers.Remove(m_logger);
	}
}
