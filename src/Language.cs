/*
 * Selectable languages; Empty is zero, so it is the default value.
 */
using UnityEngine;

public enum Language
{
    Empty,
    Portuguese,
    English
}
