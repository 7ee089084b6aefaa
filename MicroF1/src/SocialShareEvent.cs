/// <summary>
/// Analytics event: a share finished.
/// </summary>
public class SocialShareEvent
{
	public string Method;
	public string Result;
	public string ShareID;
	public string TimeSinceSessionStart;
	public string TotalBonusStars;
}
