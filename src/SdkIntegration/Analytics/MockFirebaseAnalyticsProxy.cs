/*
 * Implements IAnalytics by writing each call to the Unity console, shaped like the call itself,
 * instead of sending it anywhere.
 */
using UnityEngine;

namespace SdkIntegration.Analytics
{
    public sealed class MockFirebaseAnalyticsProxy : IAnalytics
    {
        public void SetUserId(string userId)
        {
            internal_log("SetUserId({0})", userId);
        }

        public void SetUserProperty(string name, string property)
        {
            internal_log("SetUserProperty({0}, {1})", name, property);
        }

        public void SetCurrentScreen(string screenName, string screenClass)
        {
            internal_log("SetCurrentScreen({0}, {1})", screenName, screenClass);
        }

        public void LogEvent(string name)
        {
            internal_log("LogEvent({0})", name);
        }

        public void LogEvent(string name, string parameterName, string parameterValue)
        {
            internal_log("LogEvent({0}, {1}, {2})", name, parameterName, parameterValue);
        }

        public void LogEvent(string name, string parameterName, double parameterValue)
        {
            internal_log("LogEvent({0}, {1}, {2})", name, parameterName, parameterValue);
        }

        public void LogEvent(string name, string parameterName, int parameterValue)
        {
            internal_log("LogEvent({0}, {1}, {2})", name, parameterName, parameterValue);
        }

        /// <summary>
        /// Formats the call through string.Format and prefixes it with a rich-text color tag, which
        /// the Unity console shows in red. For example, LogEvent("level", "score", 5) prints
        /// LogEvent(level, score, 5) after the prefix.
        /// </summary>
        private static void internal_log(string format, params object[] args)
        {
            // Each caller passes exactly as many arguments as its format has placeholders; with
            // fewer arguments, string.Format would throw FormatException.
            var message = string.Format(format, args);
            Debug.Log("<color=red>MockFirebaseAnalyticsProxy: </color>" + message);
        }
    }
}
