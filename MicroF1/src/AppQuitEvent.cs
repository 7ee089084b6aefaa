/// <summary>
/// Analytics event: the app quit.
/// </summary>
public class AppQuitEvent
{
	public string CurrentApplicationState;
	public string TimeSinceSessionStart;
	public string SubID;
}
