/// <summary>
/// Analytics event: the share dialog was dismissed.
/// </summary>
public class ShareDialogDissmissed
{
	public string ShareID;
	public string TimeSinceSessionStart;
	public string TotalStarsEarned;
	public string TotalBonusStars;
	public string Team;
}
