/// <summary>
/// Analytics event: the player answered the review alert.
/// </summary>
public class App_AskedForReview
{
	public string ButtonPressed;
	public string TotalStarsEarned;
}
