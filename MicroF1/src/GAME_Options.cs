/// <summary>
/// Analytics event: the player's control and sound options.
/// </summary>
public class GAME_Options
{
	public string SubID;
	public string Hand;
	public string Tilt;
	public string Sound;
	public string SteeringMethod;
}
