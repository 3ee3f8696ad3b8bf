// Stands in for Firebase Authentication, a sign-in service: no server. Signing in with a credential makes a
// local FirebaseUser at once (the task is already completed) and raises StateChanged. The signed-in user
// and the handlers are dropped on FrameLoop.Resetting.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Auth
{
    public class Credential
    {
        internal readonly string provider;
        internal Credential(string provider) { this.provider = provider; }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken) => new Credential("facebook.com");
    }

    public class FirebaseUser { }

    public class FirebaseAuth
    {
        static FirebaseAuth instance;
        static FirebaseAuth() { FrameLoop.Resetting += () => instance = null; }

        public static FirebaseAuth DefaultInstance => instance ?? (instance = new FirebaseAuth());

        public FirebaseUser CurrentUser { get; private set; }
        public event EventHandler StateChanged;

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            Debug.Log("FirebaseAuth: signed in with " + credential.provider);
            CurrentUser = new FirebaseUser();
            StateChanged?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(CurrentUser);
        }
    }
}
