/*
 * Parameterless Zenject signal marking the end of the player's turn.
 */
using Zenject;

public class PlayerEndTurnSignal : Signal<PlayerEndTurnSignal> {}
