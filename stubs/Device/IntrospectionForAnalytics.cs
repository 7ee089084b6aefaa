// Stands in for the native device introspection plugin: locale, time zone, memory and storage from .NET.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class IntrospectionForAnalytics
{
	public static string CurrentLocaleName { get { return CultureInfo.CurrentCulture.DisplayName; } }
	public static string TimeZoneName { get { return TimeZoneInfo.Local.Id; } }
	public static bool IsSystemAudioMuted { get { return false; } }
	public static string AudioRoute { get { return "Speaker"; } }

	/// <summary>
	/// Memory available to the process less what it already uses.
	/// </summary>
	public static long KbFreeRAM { get { return (GC.GetGCMemoryInfo().TotalAvailableMemoryBytes - Environment.WorkingSet) / 1024; } }
	public static long MbFreeStore { get { return Store.AvailableFreeSpace >> 20; } }
	public static long MbTotalStore { get { return Store.TotalSize >> 20; } }

	/// <summary>
	/// The drive holding the persistent data path, or the root one.
	/// </summary>
	static DriveInfo Store
	{
		get { return new DriveInfo(Directory.Exists(Application.persistentDataPath) ? Application.persistentDataPath : "/"); }
	}
}
