// Stand-in for Unity's Application, Debug console, PlayerPrefs and JsonUtility: not Unity. The
// console prints and raises logMessageReceived; PlayerPrefs are kept in memory for the process.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer,
        LinuxPlayer
    }

    public enum LogType
    {
        Error,
        Warning,
        Log
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "";

        /// <summary>
        /// This is settable so a test can switch platforms; in Unity, Application.platform is
        /// read-only and reports the running player.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// This only sends OnApplicationQuit to live behaviours and then returns; Unity's Quit also
        /// ends the player.
        /// </summary>
        public static void Quit()
        {
            MonoBehaviour.SendToAll("OnApplicationQuit");
        }

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : $"{type}: {message}");
            // The stack trace passed is always empty, where Unity supplies one.
            logMessageReceived?.Invoke(message, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(string message) => Application.Log(message, LogType.Log);
        public static void LogWarning(string message) => Application.Log(message, LogType.Warning);
        public static void LogError(string message) => Application.Log(message, LogType.Error);
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var value) && value is int number ? number : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var value) && value is string text ? text : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
    }

    /// <summary>
    /// Public fields, enums as numbers, as Unity writes them.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);
    }
}
