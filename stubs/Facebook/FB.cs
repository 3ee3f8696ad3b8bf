// Stands in for the Facebook SDK, a sign-in service: no network, no dialog. LogInWithReadPermissions logs in
// at once and answers a result with a new access token, unless a stand-in-only switch says otherwise:
// FB.LoginError (answer that error) or FB.LoginCancelled (answer no error but stay logged out, as when the
// dialog is declined). App links answer with no link; Canvas.Pay, a payment, answers unpaid (an error).
// Login state and switches are cleared on FrameLoop.Resetting.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IResult { string Error { get; } }
    public interface ILoginResult : IResult { }
    public interface IAppLinkResult : IResult { }
    public interface IPayResult : IResult { }

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    class Result : ILoginResult, IAppLinkResult, IPayResult
    {
        public string Error { get; }
        public Result(string error) { Error = error; }
        public override string ToString() => Error == null ? "success" : "error: " + Error;
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        internal AccessToken(string tokenString) { TokenString = tokenString; }
    }

    public static class Constants
    {
        public static bool IsMobile => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
    }

    public static class FB
    {
        /// <summary>Stand-in only: when set, a login answers this error.</summary>
        public static string LoginError;
        /// <summary>Stand-in only: when true, a login answers no error and stays logged out.</summary>
        public static bool LoginCancelled;

        static FB()
        {
            FrameLoop.Resetting += () => { LoginError = null; LoginCancelled = false; IsLoggedIn = false; AccessToken.CurrentAccessToken = null; };
        }

        public static bool IsLoggedIn { get; private set; }

        public static void Init() => Debug.Log("FB: initialized");

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            IsLoggedIn = LoginError == null && !LoginCancelled;
            AccessToken.CurrentAccessToken = IsLoggedIn ? new AccessToken(Guid.NewGuid().ToString("N")) : null;
            Debug.Log("FB: login with " + string.Join(",", permissions) + (IsLoggedIn ? "" : " not done"));
            callback?.Invoke(new Result(LoginError));
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback) => callback?.Invoke(new Result(null));

        public static class Mobile
        {
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback) => callback?.Invoke(new Result(null));
        }

        public static class Canvas
        {
            public static void Pay(string product, int quantity, string action, FacebookDelegate<IPayResult> callback) =>
                callback?.Invoke(new Result("payment not available"));
        }
    }
}
