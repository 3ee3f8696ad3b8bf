using System;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// The stage's exit: when the player ends a turn standing on its tile, it reports it and the
/// stage is completed.
/// </summary>
public class EndStageTrigger : MonoBehaviour
{
    [Inject] private Player player;
    [Inject] private IGameManager gameManager;
    [Inject] private PlayerEndTurnSignal playerEndTurnSignal;
    [Inject] private PlayerStopsAtEndTriggerSignal playerStopsAtEndTriggerSignal;

    private readonly Subject<Unit> playerExit = new Subject<Unit>();

    public bool hasPlayerInside => !player.isDead && player.GetTile() != null && player.GetTile() == Tile.FromWorldPosition(transform.position);

    private void Start()
    {
        playerEndTurnSignal.AsObservable
            .Where(_ => hasPlayerInside && !gameManager.isStageCompleted)
            .Subscribe(_ =>
            {
                playerStopsAtEndTriggerSignal.Fire();
                playerExit.OnNext(Unit.Default);
                gameManager.StageCompleted();
            })
            .AddTo(this);
    }

    /// <summary>
    /// Emits each time the player leaves the stage through this exit.
    /// </summary>
    public IObservable<Unit> OnPlayerExitAsObservable() => playerExit;
}
