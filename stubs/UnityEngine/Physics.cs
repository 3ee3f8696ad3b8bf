// Stands for UnityEngine.Physics. Here: (milestone 2).
namespace UnityEngine
{
    public static class Physics
    {
        internal static void Contacts() { }
    }
}
