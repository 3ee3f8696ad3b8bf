/// <summary>
/// What the player got in this stage; merged into the permanent inventory when the stage is
/// completed.
/// </summary>
public class TemporaryInventory
{
    public bool gotPistol { get; set; }
    public int bullets { get; set; }
    public bool clueFound { get; set; }

    /// <summary>
    /// Moves the pistol and the bullets into the permanent inventory; the clue goes into the
    /// stage's score instead.
    /// </summary>
    public void Merge(Inventory permanent)
    {
        if (gotPistol)
            permanent.gotPistol = true;
        permanent.AddBullet(bullets);
        gotPistol = false;
        bullets = 0;
    }
}
