/*
 * Implements IAnalytics by passing each call unchanged to the matching static Firebase Analytics
 * method. The three single-parameter LogEvent overloads differ only in the type of the parameter
 * value (string, double or int), and each picks the Firebase overload for that type. The class
 * holds no state, so every instance behaves the same.
 */
using Firebase.Analytics;

namespace SdkIntegration.Analytics
{
    public sealed class FirebaseAnalyticsFacade : IAnalytics
    {
        public void SetUserId(string userId)
        {
            FirebaseAnalytics.SetUserId(userId);
        }

        public void SetUserProperty(string name, string property)
        {
            FirebaseAnalytics.SetUserProperty(name, property);
        }

        public void SetCurrentScreen(string screenName, string screenClass)
        {
            FirebaseAnalytics.SetCurrentScreen(screenName, screenClass);
        }

        public void LogEvent(string name)
        {
            FirebaseAnalytics.LogEvent(name);
        }

        public void LogEvent(string name, string parameterName, string parameterValue)
        {
            FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
        }

        public void LogEvent(string name, string parameterName, double parameterValue)
        {
            FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
        }

        public void LogEvent(string name, string parameterName, int parameterValue)
        {
            FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
        }
    }
}
