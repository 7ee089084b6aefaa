using UnityEngine;

/// <summary>
/// The player's stored values and settings, kept in PlayerPrefs. Defaults are a new player's.
/// </summary>
public static class UserProfile
{
	public static string GetString(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	/// <summary>
	/// True while the player's own music plays, so the game's music stays quiet.
	/// </summary>
	public static bool MuteMusicOverride
	{
		get { return GetBool("MuteMusicOverride", false); }
		set { SetBool("MuteMusicOverride", value); }
	}

	public static bool IsLeftHanded
	{
		get { return GetBool("IsLeftHanded", false); }
		set { SetBool("IsLeftHanded", value); }
	}

	public static bool IsGyroOn
	{
		get { return GetBool("IsGyroOn", false); }
		set { SetBool("IsGyroOn", value); }
	}

	public static bool IsSoundOn
	{
		get { return GetBool("IsSoundOn", true); }
		set { SetBool("IsSoundOn", value); }
	}

	public static bool DirectControls
	{
		get { return GetBool("DirectControls", false); }
		set { SetBool("DirectControls", value); }
	}

	static bool GetBool(string key, bool defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}
}
