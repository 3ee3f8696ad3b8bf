using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// A glass floor: each arrival on it cracks it; the arrival that breaks it makes the player fall.
/// The cracks are part of the turn snapshot.
/// </summary>
public class BreakableTile : Tile, ITurnRewindable
{
    [SerializeField] private int stepsToBreak = 2;

    [Inject] private EntityMoveSignal entityMoveSignal;

    private readonly HashSet<IEntity> entitiesOnTile = new HashSet<IEntity>();
    private readonly Stack<int> savedCracks = new Stack<int>();
    private int cracks;

    public bool isFullyBreaked => cracks >= stepsToBreak;

    private void Start()
    {
        entityMoveSignal.AsObservable.Subscribe(OnEntityMoved).AddTo(this);
    }

    private void OnEntityMoved(IEntity entity)
    {
        if (FromWorldPosition(entity.transform.position) != this)
        {
            entitiesOnTile.Remove(entity);
            return;
        }

        if (!entitiesOnTile.Add(entity) || isFullyBreaked)
            return;

        cracks++;
        if (isFullyBreaked && entity is Player player)
            player.DieByFallOnHole();
    }

    public void SaveTurnData()
    {
        savedCracks.Push(cracks);
    }

    public void UndoLastTurn()
    {
        if (savedCracks.Count > 0)
            cracks = savedCracks.Peek();
        entitiesOnTile.Clear();
    }
}
