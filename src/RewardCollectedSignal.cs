/*
 * Parameterless Zenject signal raised for a collected reward.
 */
using Zenject;

public class RewardCollectedSignal : Signal<RewardCollectedSignal> {}
