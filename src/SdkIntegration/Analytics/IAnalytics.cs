/*
 * Analytics contract: set the user ID, user properties and the current screen, and log named
 * events with at most one parameter of string, double or int type.
 */
using System;
using UnityEngine;

namespace SdkIntegration.Analytics
{
    public interface IAnalytics
    {
        void SetUserId(string userId);
        void SetUserProperty(string name, string property);
        void SetCurrentScreen(string screenName, string screenClass);
        void LogEvent(string name);

        /// <summary>
        /// The three single-parameter overloads are marked Obsolete; only the name-only LogEvent is
        /// not.
        /// </summary>
        [Obsolete("Evite usar este metodo pois o firebase não agrupa mais do que 10 eventos")]
        void LogEvent(string name, string parameterName, string parameterValue);

        [Obsolete("Evite usar este metodo pois o firebase não agrupa mais do que 10 eventos")]
        void LogEvent(string name, string parameterName, double parameterValue);

        [Obsolete("Evite usar este metodo pois o firebase não agrupa mais do que 10 eventos")]
        void LogEvent(string name, string parameterName, int parameterValue);
    }
}
