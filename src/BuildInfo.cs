using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The build's version and date, read from Resources/BuildInfo.
/// </summary>
public class BuildInfo : ScriptableObject
{
    public string bundleVersion;

    /// <summary>
    /// Kept as ISO text, since DateTime does not serialize.
    /// </summary>
    [SerializeField] private string m_buildDate;

    public DateTime buildDate => DateTime.Parse(m_buildDate, CultureInfo.InvariantCulture);
}
