using Zenject;

/// <summary>
/// Fires when a stage is completed. It has no payload.
/// </summary>
public class StageCompletedSignal : Signal<StageCompletedSignal> {}
