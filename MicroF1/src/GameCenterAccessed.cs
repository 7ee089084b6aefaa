/// <summary>
/// Analytics event: the player opened Game Center.
/// </summary>
public class GameCenterAccessed
{
	public string TotalStarsEarned;
}
