// Stands in for Firebase Analytics: nothing is sent anywhere; each call is written to the log through
// UnityEngine.Debug.Log.
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) => Log("event " + name);
        public static void LogEvent(string name, string parameterName, string parameterValue) => Log($"event {name} {parameterName}={parameterValue}");
        public static void LogEvent(string name, string parameterName, double parameterValue) => Log($"event {name} {parameterName}={parameterValue}");
        public static void LogEvent(string name, string parameterName, int parameterValue) => Log($"event {name} {parameterName}={parameterValue}");
        /// <summary>
        /// Passing null gives the log line "user id " here, while Firebase Analytics clears the
        /// user id on null.
        /// </summary>
        public static void SetUserId(string userId) => Log("user id " + userId);
        public static void SetUserProperty(string name, string property) => Log($"user property {name}={property}");
        public static void SetCurrentScreen(string screenName, string screenClass) => Log($"screen {screenName} ({screenClass})");

        static void Log(string text) => Debug.Log("FirebaseAnalytics: " + text);
    }
}
