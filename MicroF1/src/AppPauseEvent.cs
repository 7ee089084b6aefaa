/// <summary>
/// Analytics event: the app paused or resumed.
/// </summary>
public class AppPauseEvent
{
	public string Paused;
	public string CurrentApplicationState;
	public string TimeSinceSessionStart;
	public string TimeSinceLastPauseEvent;
	public string SubID;
}
