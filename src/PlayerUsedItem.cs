/// <summary>
/// Usable player items: Pistol, which is zero and the default, or Brick.
/// </summary>
public enum PlayerUsedItem
{
    Pistol,
    Brick
}
