/*
 * Zenject signal carrying the PlayerUsedItem value for an item the player used.
 */
using Zenject;

public class PlayerItemUsedSignal : Signal<PlayerItemUsedSignal, PlayerUsedItem> {}
