/*
 * Sets the camera's field of view from the screen's aspect ratio. It builds an AnimationCurve
 * keyed by the configured ratios and their field-of-view values, then reads that curve at the
 * current ratio. It runs on Start, from an inspector button, and in the editor on validation when
 * auto update is on. In the editor the size comes from the main Game view, read by reflection.
 */
using System;
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class ScreenRatioToCameraFov : MonoBehaviour
{
    [FormerlySerializedAs("autoUpdate")]
    [SerializeField]
    bool autoUpdateInEditMode;

    public RatioToFovSetup[] ratioToFovSetups;

    void Start()
    {
        EvaluateCurrent();
    }

    void OnValidate()
    {
        if (enabled && autoUpdateInEditMode)
            EvaluateCurrent();
    }

    void Reset()
    {
        ratioToFovSetups = new[]
        {
            new RatioToFovSetup("default", 16f, 9f),
            new RatioToFovSetup("iPad", 4f, 3f),
        };
    }

    [Button]
    public void EvaluateCurrent()
    {
        var size = GetMainGameViewSize();

        var height = size.y;
        var width = size.x;

        // Evaluate receives the width first, so its ratio is width over height: 1920×1080 gives
        // 1.78, matching a setup of 16 by 9.
        var fovValue = Evaluate(width, height);
        GetComponent<Camera>().fieldOfView = fovValue;
    }

    public float Evaluate(float height, float width)
    {
        if (ratioToFovSetups == null || ratioToFovSetups.Length == 0)
        {
            // With no setups the camera's current value is returned, leaving the field of view
            // unchanged.
            return GetComponent<Camera>().fieldOfView;
        }

        var ratio = height / width;

        var curve = new AnimationCurve();

        foreach (var r in ratioToFovSetups)
        {
            // A key at an already used ratio is not added, so only the first setup with that ratio
            // counts.
            curve.AddKey(r.ratio, r.fov);
        }

        var fov = curve.Evaluate(ratio);
        return fov;
    }

    static Vector2 GetMainGameViewSize()
    {
        if (!Application.isEditor) return new Vector2(Screen.width, Screen.height);

        var T = Type.GetType("UnityEditor.GameView,UnityEditor");
        var GetSizeOfMainGameView = T.GetMethod("GetSizeOfMainGameView", BindingFlags.NonPublic | BindingFlags.Static);
        var Res = GetSizeOfMainGameView.Invoke(null, null);
        return (Vector2)Res;
    }

    [Serializable]
    public class RatioToFovSetup
    {
        public string name;

        public RatioToFovSetup(string name, float height, float width) : this(height, width)
        {
            this.name = name;
        }

        public float height = 18;
        public float width = 9;
        /// <summary>
        /// Neither constructor sets this field, so both setups created by Reset start at 20.
        /// </summary>
        public float fov = 20;

        public RatioToFovSetup(float height, float width)
        {
            this.width = width;
            this.height = height;
        }

        public float ratio => height / width;
    }
}
