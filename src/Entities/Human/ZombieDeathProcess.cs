namespace Entities.Human
{
    /// <summary>
    /// DeathType covers every death the player can suffer, including running out of moves.
    /// </summary>
    public enum DeathType
    {
        Suffocated, Zombie, Shot, FallInHole, Knife, Gas, HitByHuman, OutOfMoves
    }

    /// <summary>
    /// Humans have a smaller set of deaths than the player.
    /// </summary>
    public enum HumanDeathType
    {
        Suffocated, Shot, Zombie, FallingHole
    }

    public enum TargetRelativeDirection
    {
        FrontToYou, BackToYou, Left, Right
    }
}

/// <summary>
/// Different Zombie types can die in different ways and 
/// each one will have different effects.
/// </summary>
public enum ZombieDeathType
{ ComboA, ComboB, Stab, Pistol, Gas }
