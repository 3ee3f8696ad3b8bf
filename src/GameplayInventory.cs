using System;

/// <summary>
/// The inventory seen during a stage: the permanent inventory plus what was picked up in this
/// stage. Lives and coins are the permanent ones; bullets picked up here are spent first.
/// </summary>
public class GameplayInventory : IInventory, IDisposable
{
    private readonly Inventory permanent;
    private readonly TemporaryInventory temporary;

    public GameplayInventory(Inventory permanent, TemporaryInventory temporary)
    {
        this.permanent = permanent;
        this.temporary = temporary;
    }

    public int life
    {
        get => permanent.life;
        set => permanent.life = value;
    }

    public int money => permanent.money;

    public int bullets => permanent.bullets + temporary.bullets;

    public bool gotPistol => permanent.gotPistol || temporary.gotPistol;

    public void SpendMoney(int amount) => permanent.SpendMoney(amount);

    public void AddBullet(int amount) => permanent.AddBullet(amount);

    public void SpendBullet(int amount)
    {
        int fromStage = Math.Min(amount, temporary.bullets);
        temporary.bullets -= fromStage;
        if (amount > fromStage)
            permanent.SpendBullet(amount - fromStage);
    }

    public void Save() => permanent.Save();

    public IObservable<int> LifeAsObservable() => permanent.LifeAsObservable();

    public IObservable<int> MoneyAsObservable() => permanent.MoneyAsObservable();

    /// <summary>
    /// What was picked up and not merged is lost with the stage; the permanent inventory is saved.
    /// </summary>
    public void Dispose() => permanent.Save();
}
