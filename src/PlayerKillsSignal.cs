/*
 * Zenject signal carrying the Entity that the player killed.
 */
using Entities;
using Zenject;

public class PlayerKillsSignal : Signal<PlayerKillsSignal, Entity> {}
