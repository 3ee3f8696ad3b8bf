using UnityEngine;

/// <summary>
/// An ambient crow; its presence lets the environment sounds play its calls.
/// </summary>
public class Raven : MonoBehaviour
{
}
