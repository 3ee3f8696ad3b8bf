using System;

/// <summary>
/// What the player, menus and ads ask of the manager of the current stage (story, hardcore or
/// tutorial).
/// </summary>
public interface IGameManager
{
    bool isStageCompleted { get; }
    event Action OnStageCompleted;

    void SaveTurn();
    void UndoLastTurn();
    bool SkipEnemiesTurn();
    bool CanSkipTurn();

    void StageCompleted();
    void Restart();
    void QuitToMainMenu();
    void ContinueToMainMenu();
}
