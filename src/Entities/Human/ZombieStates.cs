/*
 * Direction enums for enemy detection and attacks, plus a parameterless detection callback.
 */
namespace Entities.Human
{
    public enum EnemyDetectedDirection
    {
        Forward, Right, Left
    }

    public enum AttackDirection
    {
        Forward, Right, Backward, Left
    }

    public delegate void OnDetectPlayerDelegate();
}
