using UnityEngine;

/// <summary>
/// Logging and checks on Unity's Debug.
/// </summary>
public static class DebugUtils
{
	public static void Assert(bool condition, string message)
	{
		if (!condition)
		{
			Debug.LogError("Assert failed: " + message);
		}
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}

	/// <summary>
	/// Logged in debug builds only.
	/// </summary>
	public static void LogDebug(object message)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log(message);
		}
	}
}
