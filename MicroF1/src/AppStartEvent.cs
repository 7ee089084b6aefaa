/// <summary>
/// Analytics event: the app started, with its device and install facts.
/// </summary>
public class AppStartEvent
{
	public string OS;
	public string IsHospitable;
	public string SupportsCharity;
	public string UnityUser;
	public string SubID;
	public string Locale;
	public string TimeZone;
	public string EnterSH;
}
