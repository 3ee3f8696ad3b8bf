/*
 * Zenject signal carrying the DeathType with which the player died.
 */
using Entities.Human;
using Zenject;

public class PlayerDieSignal : Signal<PlayerDieSignal, DeathType>
{
}
