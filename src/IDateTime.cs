using System;

/// <summary>
/// A replaceable clock.
/// </summary>
public interface IDateTime
{
    DateTime Now { get; }
}
