/*
 * Three zombie variants, A to C; A is zero, the enum default.
 */
namespace Entities.Human.Zombie
{
    public enum ZombieType { A, B, C }
}
