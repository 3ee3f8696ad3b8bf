using System;

/// <summary>
/// What the game reads and changes of the player's belongings; the permanent Inventory and the
/// in-stage GameplayInventory implement it.
/// </summary>
public interface IInventory
{
    int life { get; set; }
    int money { get; }
    int bullets { get; }
    bool gotPistol { get; }

    void SpendMoney(int amount);
    void AddBullet(int amount);
    void SpendBullet(int amount);
    void Save();

    IObservable<int> LifeAsObservable();
    IObservable<int> MoneyAsObservable();
}
