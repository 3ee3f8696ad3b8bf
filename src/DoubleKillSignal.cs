/*
 * Zenject signal that carries one DoubleKillData payload to its subscribers.
 */
using Zenject;

public class DoubleKillSignal : Signal<DoubleKillSignal, DoubleKillData> {}
