/// <summary>
/// Pairs the two enemies killed together in one double kill.
/// </summary>
public struct DoubleKillData
{
    public IEnemy firstEnemy;
    public IEnemy secondEnemy;

    public DoubleKillData(IEnemy firstEnemy, IEnemy secondEnemy)
    {
        this.firstEnemy = firstEnemy;
        this.secondEnemy = secondEnemy;
    }
}
