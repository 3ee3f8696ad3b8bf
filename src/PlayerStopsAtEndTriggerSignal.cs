/*
 * Parameterless Zenject signal for the player stopping at the end trigger.
 */
using Zenject;

public class PlayerStopsAtEndTriggerSignal : Signal<PlayerStopsAtEndTriggerSignal> {}
