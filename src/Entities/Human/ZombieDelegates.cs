/*
 * Callback type for deaths, passed the DeathType of the death.
 */
using Entities.Human;

namespace Entities.Human
{
    public delegate void DeathDelegate(DeathType deathType);
}
