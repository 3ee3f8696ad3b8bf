// Stands in for Firebase Cloud Messaging: no push token is registered and nothing is sent; the flag is
// kept and the permission request completes at once.
using System.Threading.Tasks;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        public static bool TokenRegistrationOnInitEnabled { get; set; }
        public static Task RequestPermissionAsync() => Task.CompletedTask;
    }
}
