using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UniRx;
using Zenject;

/// <summary>
/// The turn loop of a stage: after the player's turn every enemy takes its turn, all at the same
/// time, then the player's turn begins again; saves and rewinds the turns of every rewindable.
/// </summary>
public class GameTurnManager
{
    private readonly Player player;

    [ShowInInspector] private List<IEnemy> enemies;

    [ShowInInspector]
    [ReadOnly]
    private List<IEnemy> processingTurnEnemies = new List<IEnemy>();

    private List<ITurnRewindable> turnRewindables;

    [Inject] private TurnChangedSignal turnChangedSignal;

    private IDisposable enemiesProcessTurnDisposable;

    public event Action<GameManager.Turn> OnTurnChanged;

    public GameTurnManager(Player player, ITurnRewindable[] rewindables, IEnemy[] enemies)
    {
        this.player = player;
        this.turnRewindables = rewindables.ToList();
        this.enemies = enemies.ToList();
    }

    public void Initialize()
    {
        player.OnEndTurn += ProcessEnemiesTurn;
    }

    void ProcessEnemiesTurn()
    {
        OnTurnChanged?.Invoke(GameManager.Turn.Enemies);
        turnChangedSignal.Fire(GameManager.Turn.Enemies);
        
        // Realiza cópia da lista para não correr o risco de alteração em runtime
        processingTurnEnemies = enemies.ToList();

        // Every enemy runs its turn at the same time. The OrderBy only makes non-Zombies subscribe
        // first. Each enemy leaves processingTurnEnemies when its turn ends, so that list holds
        // the enemies still acting.
        enemiesProcessTurnDisposable = enemies
            .OrderBy(enemy => enemy is Zombie)
            .Select(enemy => enemy.ProcessTurn().DoOnTerminate(() => processingTurnEnemies.Remove(enemy)))
            .WhenAll()
            .DoOnTerminate(() =>
            {
                player.BeginTurn();
                OnTurnChanged?.Invoke(GameManager.Turn.Player);
                turnChangedSignal.Fire(GameManager.Turn.Player);
            })
            .Subscribe();
    }

    public void UnRegisterEnemy(IEnemy enemy)
    {
        enemies.Remove(enemy);
        if (enemy is ITurnRewindable rewindable)
        {
            turnRewindables.Remove(rewindable);
        }
    }

    public void SaveTurn()
    {
        // Iterating backwards keeps the loop valid if a callback removes its own entry through
        // UnRegisterEnemy.
        for (int i = turnRewindables.Count - 1; i >= 0; i--)
        {
            turnRewindables[i].SaveTurnData();
        }
    }
    
    public void UndoLastTurn()
    {
        for (int i = turnRewindables.Count - 1; i >= 0; i--)
        {
            turnRewindables[i].UndoLastTurn();
        }
    }

    public bool SkipEnemiesTurn()
    {
        if (!CanSkipTurn())
            return false;

        if (enemiesProcessTurnDisposable != null)
        {
            enemiesProcessTurnDisposable.Dispose();
            // Importante para nao executar novamente o 'player.BeginTurn();' 
            enemiesProcessTurnDisposable = null;
        }

        bool allEnemiesSkipped = true;
        
        // Clone da lista para estar livre para fazer operações nela durante a iteração
        var processingEnemies = processingTurnEnemies.OrderByDescending(enemy => enemy is Entities.Human.Human_V2).ToArray();
        for (int i = 0; i < processingEnemies.Length; i++)
        {
            if (!processingEnemies[i].SkipTurnAnimation())
            {
                // Se um inimigo ainda nao tiver acabado a ação, nao pode retornar todos
                allEnemiesSkipped = false;
            }
        }
        
        return allEnemiesSkipped;
    }

    public bool CanSkipTurn()
    {
        // Skipping is refused while any living Human_V2 is registered.
        if(enemies.Any(e => e is Entities.Human.Human_V2 && !e.isDead)) {
            return false;
        }

        return true;
    }
}
