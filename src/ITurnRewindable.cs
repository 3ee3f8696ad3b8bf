/// <summary>
/// Implementers save state each turn so that a single rewind can restore it.
/// </summary>
public interface ITurnRewindable
{
    /// <summary>
    /// Reverts from last save state.
    /// </summary>
    void UndoLastTurn();
    
    /// <summary>
    /// Saves essential state data.
    /// </summary>
    void SaveTurnData();
}
