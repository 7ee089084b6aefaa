using UnityEngine;

public static class SetUserAudioOptions
{
	/// <summary>
	/// Applies the stored sound setting: full volume when sound is on, silence when off.
	/// </summary>
	public static void Set()
	{
		AudioListener.volume = UserProfile.IsSoundOn ? 1.0f : 0.0f;
	}
}
