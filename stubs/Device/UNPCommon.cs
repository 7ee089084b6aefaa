// Stands in for the studio's native device plugin (UNPCommon), answering as a plain device.
public static class UNPCommon
{
	/// <summary>
	/// No music app plays here.
	/// </summary>
	public static bool IsMusicPlaying()
	{
		return false;
	}

	/// <summary>
	/// A plain, unmodified device.
	/// </summary>
	public static bool IsHospitable()
	{
		return true;
	}

	public static bool SupportsCharity()
	{
		return false;
	}
}
