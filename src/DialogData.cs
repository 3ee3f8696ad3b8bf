using System;
using Renbevan.LocalizationTool;
using UnityEngine;

/// <summary>
/// The lines of a dialog, in order.
/// </summary>
[CreateAssetMenu(menuName = "Dialog/Dialog Data")]
public class DialogData : ScriptableObject
{
    [Serializable]
    public class Line
    {
        public string speaker;
        public LocalizedString text;
        public Sprite portrait;
    }

    public Line[] lines = new Line[0];
}
