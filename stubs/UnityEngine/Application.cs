// Stands in for the Unity engine: Application, Screen, SystemInfo, QualitySettings, PlayerPrefs and Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Application
    {
        static string s_PersistentDataPath;

        /// <summary>The writable folder (settable by the host or a test); created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity, whose path is read-only and set by the device, this one can be
                // set, and otherwise is a PersistentData folder beside the running program,
                // created on every read.
                string path = s_PersistentDataPath ?? Path.Combine(AppContext.BaseDirectory, "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
            set { s_PersistentDataPath = value; }
        }

        /// <summary>
        /// This can be set and reports iPhone by default, where Unity's is read-only and reports
        /// the device it runs on.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.IPhonePlayer;
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get; internal set; } = true;

        /// <summary>The link the app was last opened with, or "".</summary>
        public static string absoluteURL { get; internal set; } = string.Empty;

        /// <summary>Raised when the running app is opened with a link.</summary>
        public static event Action<string> deepLinkActivated;

        /// <summary>The device opens the app with the link (the host or a test), as Unity reports it.</summary>
        public static void
        OpenDeepLink(string url)
        {
            absoluteURL = url;
            deepLinkActivated?.Invoke(url);
        }

        public static void
        Quit()
        {
            // This only logs, where Unity closes the player.
            Debug.Log("Application.Quit");
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 2048;
        public static int height { get; set; } = 1536;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Every format counts as supported here, where Unity asks the device's graphics hardware.
        /// </summary>
        public static bool
        SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }

        public static bool
        SupportsTextureFormat(TextureFormat format)
        {
            return true;
        }
    }

    public static class QualitySettings
    {
        static int s_Level = 2;

        public static string[] names { get { return new[] { "Simple", "Good", "Beautiful" }; } }

        public static int
        GetQualityLevel()
        {
            return s_Level;
        }

        public static void
        SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            s_Level = Math.Clamp(index, 0, 2);
        }
    }

    /// <summary>Kept in PlayerPrefs.json in persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_Values;
        static string s_File;

        static Dictionary<string, JsonElement>
        Values()
        {
            string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (file != s_File)
            {
                s_File = file;
                s_Values = File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                    : new Dictionary<string, JsonElement>();
            }
            return s_Values;
        }

        static void
        Set(string key, object value)
        {
            Values()[key] = JsonSerializer.SerializeToElement(value);
            // Each change is written to the file at once, where Unity keeps changes in memory
            // until Save is called or the app quits.
            Save();
        }

        static JsonElement?
        Get(string key)
        {
            return Values().TryGetValue(key, out JsonElement e) ? e : (JsonElement?)null;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { JsonElement? e = Get(key); return e?.ValueKind == JsonValueKind.Number ? (int)e.Value.GetDouble() : defaultValue; }
        public static bool HasKey(string key) { return Values().ContainsKey(key); }

        internal static void
        Reload()
        {
            s_File = null;
        }

        public static void
        Save()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Values()));
        }
    }

    public static class Debug
    {
        public static void
        Log(object message, Object context = null)
        {
            Console.WriteLine(message);
        }

        public static void
        LogWarning(object message, Object context = null)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void
        LogError(object message, Object context = null)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void
        LogException(Exception exception, Object context = null)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }
}
