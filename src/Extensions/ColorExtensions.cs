/*
 * Returns a copy of a Color with one channel replaced. Because Color is a struct passed by value,
 * the caller's original color stays unchanged.
 */
using UnityEngine;

namespace Extensions
{
    public static class ColorExtensions
    {
        public static Color WithAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        public static Color WithRed(this Color color, float red)
        {
            color.r = red;
            return color;
        }

        public static Color WithGreen(this Color color, float green)
        {
            color.g = green;
            return color;
        }

        public static Color WithBlue(this Color color, float blue)
        {
            color.b = blue;
            return color;
        }
    }
}
