/*
 * Links a Facebook login to Firebase authentication and tracks the signed-in Firebase user. The
 * constructor initializes the Facebook SDK, subscribes to Firebase auth state changes and reads
 * the current user. DoLoginAsObservable requests Facebook read permissions. AuthCallback then
 * trades the Facebook access token for a Firebase credential and reports the result to the
 * observer as true or false, showing an ErrorMenu on errors. Both the auth handler and the sign-in
 * continuation write firebaseUser, and IsLogged reads it.
 */
using System;
using UnityEngine;
using Facebook.Unity;
using Firebase.Auth;
using UniRx;
using Menus;

public class FacebookLogin
{
    public FirebaseUser firebaseUser;
    public FirebaseAuth auth;
    private readonly Inventory inventory;
    private readonly FacebookLoginChangedSignal facebookLoginChangedSignal;

    public FacebookLogin(Inventory inventory, FacebookLoginChangedSignal facebookLoginChangedSignal)
    {
        this.inventory = inventory;
        this.facebookLoginChangedSignal = facebookLoginChangedSignal;
        // initialize FB SDK
        FB.Init();
        
        auth = FirebaseAuth.DefaultInstance;
        auth.StateChanged += Auth_StateChanged;
        firebaseUser = auth.CurrentUser;
    }

    private void Auth_StateChanged(object sender, EventArgs e)
    {
        // A PlayerPrefs flag records that the bonus was granted, so the 500 money reward is given
        // only on the first state change that has a user, not on every sign-in.
        if (auth.CurrentUser != null && PlayerPrefs.GetInt("FIRST_LOGIN", 0) == 0)
        {
            PlayerPrefs.SetInt("FIRST_LOGIN", 1);
            inventory.money += 500;
        }
        firebaseUser = auth.CurrentUser;
    }

    private void AuthCallback(IResult result, IObserver<bool> observer)
    {
        if (string.IsNullOrEmpty(result.Error))
        {
            if (FB.IsLoggedIn)
            {
                var aToken = AccessToken.CurrentAccessToken;

                Credential credential = FacebookAuthProvider.GetCredential(aToken.TokenString);
                // Every branch of this continuation ends the observer, either directly or through
                // the ErrorMenu observable mapped to false.
                FirebaseAuth.DefaultInstance.SignInWithCredentialAsync(credential).ContinueWith(task => {
                    if (task.IsFaulted)
                        ErrorMenu.ShowAsObservable(task.Exception.Message).Select(_ => false).Subscribe(observer);
                    else if (task.IsCanceled)
                        ErrorMenu.ShowAsObservable("Login with facebook has cancelled").Select(_ => false).Subscribe(observer);
                    else if (task.IsCompleted)
                    {
                        // Sign-in success stores the user before firing the signal, so IsLogged
                        // reports true to listeners of facebookLoginChangedSignal.
                        firebaseUser = task.Result;
                        LoginSucess();
                        observer.OnNext(true);
                        observer.OnCompleted();
                    }
                });
            }
            else
            {
                // A Facebook result with no error but no Facebook session is reported as false
                // rather than as an error.
                observer.OnNext(false);
                observer.OnCompleted();
            }
        }
        else
        {
            ErrorMenu.ShowAsObservable(result.Error).Select(_ => false).Subscribe(observer);
        }
    }

    void LoginSucess()
    {
        facebookLoginChangedSignal.Fire(IsLogged());
    }

    public IObservable<bool> DoLoginAsObservable()
    {
        return Observable.Create<bool>(observer =>
        {
            // An existing Firebase user cuts the login short: a localized message is shown and the
            // stream yields false.
            if (IsLogged())
            {
                var message = Renbevan.LocalizationTool.LocalizationService.GetString("Facebook Connect/already connected");
                ErrorMenu.ShowAsObservable(message).Select(_ => false).Subscribe(observer);
            }
            else
            {
                var permission = new[] { "public_profile", "email" };
                FB.LogInWithReadPermissions(permission, result => {
                    AuthCallback(result, observer);
                });
            }
            // Returning Disposable.Empty means unsubscribing does not cancel a login that is
            // already in progress.
            return Disposable.Empty;
        });
    }

    public void DoLogin() { }

    public bool IsLogged() {
        // The cast to object compares the reference directly and bypasses any overloaded equality
        // operator.
        return (object)firebaseUser != null;
    }
}
