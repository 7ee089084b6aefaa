/// <summary>
/// Analytics event: a store transaction finished.
/// </summary>
public class App_Event
{
	public string EntersSH;
	public string IsCustomizable;
	public string Paused;
	public string SubID;
	public string Threshold;
	public string Duration;
	public string IsHospitable;
}
