// Stand-in for Unity's runtime services: Time, Debug, Application, SystemInfo, PlayerPrefs, Input and AudioListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>A release build on a device: false, so the scripts' debug-only logging stays off.</summary>
        public static bool isDebugBuild { get; }

        public static void Log(object message) { Host.Print(message); }
        public static void LogWarning(object message) { Host.Print("Warning: " + message); }
        public static void LogError(object message) { Host.Print("Error: " + message); }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        static string s_persistentDataPath = Path.Combine(Path.GetTempPath(), "MicroF1-persistent");

        /// <summary>The game's data folder, set by the host.</summary>
        public static string dataPath { get; set; }

        /// <summary>Where saved data lives, set by the host; PlayerPrefs reads its file from here.</summary>
        public static string persistentDataPath
        {
            get { return s_persistentDataPath; }
            set { s_persistentDataPath = value; PlayerPrefs.s_values = null; }
        }

        /// <summary>
        /// Always true in this stub, unlike Unity, which gives false when the application was
        /// altered after it was built.
        /// </summary>
        public static bool genuine { get { return true; } }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Only prints the address, unlike Unity, which opens it in the platform's browser.
        /// </summary>
        public static void OpenURL(string url) { Host.Print("OpenURL: " + url); }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + Environment.MachineName; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    /// <summary>Values kept in PlayerPrefs.json under persistentDataPath, written at every change.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> s_values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string value;
            // A value stored by SetString that is not a number makes int.Parse throw here, where
            // Unity returns the default.
            return Values.TryGetValue(key, out value) ? int.Parse(value) : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value.ToString()); }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value) { Set(key, value); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Every change writes the file at once, unlike Unity, which writes to disk on Save or
            // when the application quits.
            Save();
        }
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        /// <summary>True during the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }
}
