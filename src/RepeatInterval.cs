/*
 * Repeat periods from NONE up to YEAR; NONE is zero and the default.
 */
using UnityEngine;

public enum RepeatInterval
{
    NONE,
    MINUTE,
    HOUR,
    DAY,
    WEEK,
    MONTH,
    YEAR
}
