/// <summary>
/// A direction relative to where an entity faces.
/// </summary>
public enum Direction
{
    Forward,
    Backward,
    Left,
    Right
}
