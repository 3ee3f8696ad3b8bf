// Stands for small editor assets the scripts import: the DebugExtension drawing helper (draws nothing
// here, as there is no screen), LINQ to GameObject (Unity.Linq) and Modern UI Pack, of which the
// scripts use nothing but the namespace.
using UnityEngine;

public static class DebugExtension
{
    public static void DebugPoint(Vector3 position, float scale = 1, float duration = 0, bool depthTest = true) { }
    public static void DebugWireSphere(Vector3 position, Color color, float radius = 1, float duration = 0, bool depthTest = true) { }
    public static void DrawArrow(Vector3 position, Vector3 direction) { }
}

namespace Unity.Linq
{
    /// <summary>Only gives the namespace a type.</summary>
    internal static class Namespace { }
}

namespace Michsky.UI.ModernUIPack
{
    /// <summary>Only gives the namespace a type.</summary>
    internal static class Namespace { }
}
