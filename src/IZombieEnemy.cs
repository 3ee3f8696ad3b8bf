/// <summary>
/// Enemies that can be killed by zombies
/// </summary>
public interface IZombieEnemy : IEntity
{
    /// <summary>
    /// The zombie is passed in so the victim can react to the one that killed it.
    /// </summary>
    void DieByZombie(Zombie zombie);
}
