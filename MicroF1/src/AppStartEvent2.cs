/// <summary>
/// Analytics event: time from the first session to this one.
/// </summary>
public class AppStartEvent2
{
	public string SinceFirstSession;
	public string SubID;
}
