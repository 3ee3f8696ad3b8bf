using Zenject;

/// <summary>
/// Carries the GameManager.Turn that is now active.
/// </summary>
public class TurnChangedSignal : Signal<TurnChangedSignal, GameManager.Turn>
{
}
