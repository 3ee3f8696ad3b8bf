using System;
using UniRx;
using Zenject;

/// <summary>
/// A brick lying on a tile; walking onto it picks it up, giving the player one to throw.
/// </summary>
public class Brick : Pickup
{
    [Inject] private Player player;

    protected override IObservable<Unit> PickUp()
    {
        player.brickCount++;
        return Observable.ReturnUnit();
    }
}
