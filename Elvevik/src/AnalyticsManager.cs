using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// Hands every analytics event, as its type name and the JSON of its public fields, to each
/// registered logger.
/// </summary>
public static class AnalyticsManager
{
	public interface IEventLogger
	{
		void LogEvent(string eventTypeName, string eventJson);
	}

	public static List<IEventLogger> EventLoggers = new List<IEventLogger>();

	static readonly JsonSerializerOptions sm_jsonOptions = new JsonSerializerOptions { IncludeFields = true };

	public static void LogEvent(object analyticsEvent)
	{
		// A null event (e.g. a share without event data) has no type to report, so it is dropped.
		if (analyticsEvent == null)
		{
			return;
		}
		string json = JsonSerializer.Serialize(analyticsEvent, analyticsEvent.GetType(), sm_jsonOptions);
		foreach (IEventLogger logger in EventLoggers)
		{
			logger.LogEvent(analyticsEvent.GetType().Name, json);
		}
	}
}
