// Stands for UnityEngine.Camera and Screen. Here: every camera looks straight down (-Y) at the ground
// plane y = 0, screen up being +Z; the visible ground height is 2 * height * tan(fieldOfView / 2) spread
// over Screen.height pixels. Screen is 1080 x 1920 unless the host sets it.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera on an active object tagged "MainCamera", else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                var cameras = FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return cameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? cameras.FirstOrDefault();
            }
        }

        /// <summary>World height covered by the screen at <paramref name="depth"/> below the camera.</summary>
        float Span(float depth) => 2 * depth * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var c = transform.position;
            float span = Span(v.z);
            return new Vector3(c.x + (v.x - 0.5f) * span * aspect, c.y - v.z, c.z + (v.y - 0.5f) * span);
        }

        /// <summary>The world point at depth z below the camera under the pixel.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var c = transform.position;
            float depth = c.y - p.y, span = Span(depth);
            return span == 0 ? new Vector3(0.5f, 0.5f, depth) : new Vector3(0.5f + (p.x - c.x) / (span * aspect), 0.5f + (p.z - c.z) / span, depth);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        /// <summary>From the camera through the point of the ground plane under the pixel.</summary>
        public Ray ScreenPointToRay(Vector3 pixel)
        {
            var c = transform.position;
            var ground = ViewportToWorldPoint(new Vector3(pixel.x / Screen.width, pixel.y / Screen.height, c.y));
            return new Ray(c, ground - c);
        }
    }
}
