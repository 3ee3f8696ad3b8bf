/// <summary>
/// Player Sates Machine Enum
/// </summary>
public enum PlayerState
{
    /// <summary>
    /// Idle is the default value; appending states keeps the existing numeric values stable.
    /// </summary>
    Idle,
    Walking,
    BeginMoveBox,
    MovingBox,
    Attacking,
    UsingRangedWeapon,
    Dead,
}
