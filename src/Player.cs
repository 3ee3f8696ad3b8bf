/*
 * Drives the player character in a turn-based tile game. Dragging from the player's own tile
 * builds a path of adjacent tiles and picks up to two targets on it; releasing saves the turn and
 * runs an observable chain that walks, attacks, interacts or pushes a box before calling EndTurn.
 * The input handlers, that chain, Die and OnRewindTurn share state, isMyTurn, waypointList, the
 * two targets and actionCancelation, and EndTurn, Die and OnRewindTurn each reset part of it.
 * Steps are UniRx observables joined with ContinueWith, so each starts when the previous
 * completes. Pistol and brick use a tap-to-target mode instead of a path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AudioSystem;
using AudioSystem.Ground;
using DG.Tweening;
using Entities;
using Entities.Human;
using Extensions;
using Firebase.Analytics;
using Interactables;
using Renbevan.LocalizationTool;
using SdkIntegration.Analytics;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Zenject;
using Menus;



/// <summary>
/// DisallowMultipleComponent keeps a single Player per GameObject; Awake reads the Animator and
/// CommandsFromAnimation with GetComponent on this same object, so both components have to be
/// attached beside it.
/// </summary>
[DisallowMultipleComponent]
public class Player : Entity, IEntity, IZombieEnemy
{
    /// <summary>
    /// Animator parameter names are hashed once into static ints so the many SetTrigger, SetBool,
    /// SetInteger and SetFloat calls below avoid hashing strings each time. The enums are cast to
    /// int and written into animator integers, so the order of their members is what the animator
    /// controller sees; reordering one changes the animation it selects.
    /// </summary>
    public static class Keys
    {
        public static readonly int onWalk           = Animator.StringToHash("on_walk");
        public static readonly int isWalking        = Animator.StringToHash("is_walking");
        public static readonly int walkType         = Animator.StringToHash("walk_type");
        public static readonly int isMovingBox      = Animator.StringToHash("box_is_moving");
        public static readonly int boxMoveDirection = Animator.StringToHash("box_move_dir");

        public static readonly int alternativeIdleType = Animator.StringToHash("idle_alternative_type");
        public static readonly int alternativeIdle     = Animator.StringToHash("idle_on_alternative");

        /// <summary>
        /// attack_type normally takes an AttackType cast to int, but AttackHumanStab writes 2 and
        /// AttackHumanFromBehind writes 4 as literal numbers, so the controller's transitions are
        /// keyed on those raw values too. attack_index carries the sub-choice: a RangedAttackType,
        /// a ComboDirection or a random simple-stab index.
        /// </summary>
        public static readonly int attackType  = Animator.StringToHash("attack_type");
        public static readonly int attackIndex = Animator.StringToHash("attack_index");
        public static readonly int onAttack    = Animator.StringToHash("on_attack");

        /// <summary>
        /// Once a ranged item is readied, attack_continue is triggered when the shot or throw
        /// happens and attack_cancel when the tap hits no valid target.
        /// </summary>
        public static readonly int onConfirmAttack = Animator.StringToHash("attack_continue");
        public static readonly int onCancelAttack  = Animator.StringToHash("attack_cancel");

        public static readonly int stunnedZombieDirection = Animator.StringToHash("stunned_zombie_direction");
        public static readonly int enemyType              = Animator.StringToHash("enemy_type");

        /// <summary>
        /// The DieBy methods call Die, which sets on_die and is_dead, and then write die_type: 0
        /// for a zombie, 1 for gas, shot or human hit, 2 for suffocation, 3 for falling in a hole
        /// and 4 for running out of moves.
        /// </summary>
        public static readonly int onDie  = Animator.StringToHash("on_die");
        public static readonly int isDead = Animator.StringToHash("is_dead");
        public static readonly int dieType = Animator.StringToHash("dieType");

        public static readonly int onInteract      = Animator.StringToHash("on_interact");
        public static readonly int interactionType = Animator.StringToHash("interaction_type");

        /// <summary>
        /// PlayRandomIdleAnim draws Random.Range(0, 3), whose integer upper bound is exclusive, so
        /// it only reaches LookLeft, LookRight and Smoke; NoBullets is played through
        /// RunIdleAnimation when the pistol is used with no ammo.
        /// </summary>
        public enum SpecialIdleType
        {
            LookLeft,
            LookRight,
            Smoke,
            NoBullets
        }

        public enum InteractionType
        {
            Lever,
            SearchItem,
            MoveBox,
            Pc
        }

        /// <summary>
        /// Written into attack_index together with attack_type Ranged when the pistol or the brick
        /// is readied.
        /// </summary>
        public enum RangedAttackType
        {
            Pistol,
            Brick,
            Bottle
        }

        /// <summary>
        /// AttackZombieComboStab picks one of the directions the zombie can fall toward and passes
        /// the same int both to the zombie and to attack_index, so the kill animation and the
        /// zombie's fall agree.
        /// </summary>
        public enum ComboDirection
        {
            Forward,
            Backwards
        }

        public enum AttackType
        {
            Ranged,
            Combo,
            Simple,
            StunnedZombie,
        }
    }

    /// <summary>
    /// ChangeHandObject maps each member to one serialized GameObject below; Start equips Knife,
    /// and the ranged items switch to Pistol or Stone and back to Knife when their action
    /// completes.
    /// </summary>
    public enum HandObjectType
    {
        Bandage,
        Bottle,
        Flask,
        Knife,
        Pistol,
        SmokePipe,
        Stone,
    }

    #region FIELDS

    /// <summary>
    /// Shared Odin foldout label that groups all audio fields in the inspector; hidden from editor
    /// completion.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)] private const string KEY_EDITOR_AUDIO_GROUP = "Audio";

    [Title("Misc")]
    [SerializeField] int secondTargetMaxDistance = 2;
    /// <summary>
    /// Speed for box pushing: the box tween is speed-based, so it moves this many units per second,
    /// and MoveBoxToPositionCore steps the player by walkSpeed times Time.deltaTime each frame,
    /// keeping both in step. Path walking is left to JohnMovementBehaviour.
    /// </summary>
    [SerializeField] float walkSpeed             = 3f;

    [FoldoutGroup("Hand Object")]
    [SerializeField] GameObject smokingPipe;
    [FoldoutGroup("Hand Object")]
    [SerializeField] GameObject stone;
    [FoldoutGroup("Hand Object")]
    [SerializeField] GameObject bottle;
    [FoldoutGroup("Hand Object")]
    [SerializeField] GameObject flask;
    [FoldoutGroup("Hand Object")]
    [SerializeField] GameObject knife;
    [FoldoutGroup("Hand Object")]
    [SerializeField] GameObject pistol;
    [FoldoutGroup("Hand Object")]
    [SerializeField] GameObject pistolSplash;
    [FoldoutGroup("Hand Object")]
    [SerializeField] GameObject bandage;

    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioSource audioSource;

    [Title("Walk")]
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioSource walkAudioSource;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] ScriptableAudioGroup defaultWalkSound;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] ScriptableAudioGroup grassWalkSound;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] ScriptableAudioGroup metalWalkSound;
    /// <summary>
    /// CheckGroundSound refreshes m_walkClipOverride before each step; while it is null the default
    /// walk group is used.
    /// </summary>
    private AudioGroup walkClip => m_walkClipOverride ?? defaultWalkSound;

    [Title("Pistol")]
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioGroup equipPistolClip;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioGroup firePistolClip;

    [Title("Death Sound")]
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioSource deathAudioSource;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioClip dieByZombieClip;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioClip dieBySuffocatedClip;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioGroup dieByShotClip;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioClip dieByFallInHoleClip;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioClip dieByGasClip;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioClip dieByHumanHit;
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioClip dieByOutOfTurnsClip;

    [SerializeField]
    BodyParts m_bodyParts;
    public BodyParts bodyParts => m_bodyParts;

    /// <summary>
    /// OnBeginTurn is raised by BeginTurn and OnEndTurn by EndTurn; ProcessTurn waits on OnEndTurn
    /// to learn that the player's turn is over.
    /// </summary>
    public event Action OnBeginTurn;
    public event Action OnEndTurn;
    /// <summary>
    /// Raised by MovePathObservable with the whole path, only for paths of two or more points;
    /// shorter paths complete without walking.
    /// </summary>
    public event Action<PlayerMovementPreviewData> OnBeginMove;
    /// <summary>
    /// Raised for each waypoint change JohnMovementBehaviour reports during a walk and for each
    /// tile reached while pushing a box.
    /// </summary>
    [Obsolete]
    public event Action OnChangeTile;
    public event Action OnEndMove;
    /// <summary>
    /// Raised with Pistol or Brick after the shot or throw resolves, just before EndTurn.
    /// </summary>
    public event Action<PlayerUsedItem> OnItemUsed;
    /// <summary>
    /// Raised by Die after state is already Dead and before playerDieSignal fires, so listeners see
    /// isDead as true.
    /// </summary>
    public event Action<DeathType> OnDie;

    [Title("Brick")]
    [FoldoutGroup(KEY_EDITOR_AUDIO_GROUP)]
    [SerializeField] AudioGroup equipBrickClip;
    
    /// <summary>
    /// Layer mask for every screen-to-tile raycast: drawing the path, ending a box drag and picking
    /// a ranged target.
    /// </summary>
    [SerializeField] LayerMask         waypointMask;
    [HideIf("hideWaypoint", true)]
    public ReactiveCollection<Tile> waypointList = new ReactiveCollection<Tile>();

    [EditorBrowsable(EditorBrowsableState.Never)][SerializeField]
    bool hideWaypoint;

    /// <summary>
    /// Tile highlighted under the idle player; MovePathObservable hides and clears it when a walk
    /// starts, and UpdateUnderTile sets it again.
    /// </summary>
    Tile   underTile;
    /// <summary>
    /// Tiles seen by any Human_V2, recomputed and deduplicated at each InputBegan; path and
    /// box-push tiles in this set are painted with the Eye animation.
    /// </summary>
    Tile[] enemyVisibleTiles = new Tile[0];

    /// <summary>
    /// Accumulates Time.deltaTime every frame; a step sound plays once it reaches 0.3 s while
    /// walking, and then it resets to 0.
    /// </summary>
    float walkingSoundWaitTimer;

    /// <summary>
    /// Time.time of the last no-ammo feedback; UsePistol repeats it only when more than 5 s have
    /// passed. Starting at 0, the first feedback needs Time.time above 5; after feedback at 12 the
    /// next can come after 17.
    /// </summary>
    float lastOutOfBulletAnimTime;

    /// <summary>
    /// The active hand object; null until Start equips the knife.
    /// </summary>
    GameObject currentHandObject;

    CommandsFromAnimation commandsFromAnimation;

    /// <summary>
    /// Subscription of the running turn action, a walk or a box push. Die and OnRewindTurn dispose
    /// it, and InputEnd disposes it before starting a new walk, which cancels any pending
    /// ContinueWith steps.
    /// </summary>
    IDisposable actionCancelation;

    [ShowInInspector]
    [Sirenix.OdinInspector.ReadOnly]
    IInteractable firstInteractable;
    [ShowInInspector]
    [Sirenix.OdinInspector.ReadOnly]
    IInteractable secondInteractable;

    #endregion

    #region REFERENCES

    /// <summary>
    /// Ground-specific walk group chosen by CheckGroundSound; null makes walkClip fall back to
    /// defaultWalkSound.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)] AudioGroup m_walkClipOverride;

    /// <summary>
    /// Injected by Zenject; the inventory supplies the life and bullet counts and spends bullets.
    /// </summary>
    [ShowInInspector]
    [DisableInEditorMode]
    [Inject]
    IInventory inventory;
    [Inject] AudioManager audioSystem;
    /// <summary>
    /// Optional bindings may stay null; without a CameraController, Start never fetches
    /// cinematicModule.
    /// </summary>
    [InjectOptional] CameraController cameraController;
    [InjectOptional] IGameManager gameManager;
    /// <summary>
    /// Signals fired from here: a kill per zombie killed, the death with its type, a double kill
    /// when both targets are enemies, each tile reached while pushing a box, and the end of the
    /// player's turn.
    /// </summary>
    [Inject] PlayerKillsSignal playerKillsSignal;
    [Inject] PlayerDieSignal playerDieSignal;
    [Inject] DoubleKillSignal doubleKillSignal;
    [Inject] EntityMoveSignal entityMoveSignal;
    [Inject] PlayerEndTurnSignal playerEndTurnSignal;
    /// <summary>
    /// Used by Die for death events; item and double-action events go straight to
    /// FirebaseAnalytics.
    /// </summary>
    [Inject] IAnalytics analytics;

    /// <summary>
    /// Main camera cached in Awake and used for every screen-point raycast.
    /// </summary>
    Camera           cam;
    CinematicModule  cinematicModule;
    public Animator anim { get; private set; }
    [ShowInInspector]
    public PlayerState state { get; private set; }

    /// <summary>
    /// AttackHumanFromBehind waits on this stream for an exit from an animator state tagged
    /// "attack". It is rebuilt in OnRewindTurn right after the animator state is restored.
    /// </summary>
    IObservable<ObservableStateMachineTrigger.OnStateInfo> animExitObservable;

    #region GAME DATA

    [ShowInInspector]
    [Sirenix.OdinInspector.ReadOnly]
    public int brickCount { get; set; }
    [ShowInInspector]
    [Sirenix.OdinInspector.ReadOnly]
    public int keyCount   { get; set; }

    #endregion

    #endregion

    #region SIGNALS

    #endregion

    [ShowInInspector]
    [Sirenix.OdinInspector.ReadOnly]
    public bool isCreatingWalkPath { get; private set; }
   
    public bool isDead
    {
        get => state == PlayerState.Dead;
    }
    
    /// <summary>
    /// Starts true so the player may act first. EndTurn and the start of a ranged item clear it;
    /// BeginTurn, OnRewindTurn and a cancelled ranged item set it back.
    /// </summary>
    private bool m_isMyTurn = true;

    [ShowInInspector]
    public bool isMyTurn
    {
        get
        {
            return m_isMyTurn;
        }
        private set
        {
            m_isMyTurn = value;
        }
    }

    #region MONOBEHAVIOUR

    #region  AWAKE -> START -> UPDATE

    /// <summary>
    /// Runs before Start, so the camera, animator and animation-command component are ready for
    /// everything Start wires up.
    /// </summary>
    void Awake()
    {
        cam = Camera.main;
        anim = GetComponent<Animator>();
        commandsFromAnimation = GetComponent<CommandsFromAnimation>();
    }

    protected override void Start()
    {
        // Entity's own Start runs first.
        base.Start();
        if (cameraController != null)
        {
            // Only fetched when a CameraController was injected; AttackDoubleKillSecondEnemy
            // drives this module for its cinematic.
            cinematicModule = cameraController.GetModule<CinematicModule>();
        }
        // The movement type keeps its signal in a static field, so the player hands over its
        // injected EntityMoveSignal here.
        JohnMovementBehaviour.entityMoveSignal = entityMoveSignal;

        // Collects the exit events of every ObservableStateMachineTrigger on the animator into one
        // stream.
        animExitObservable = Observable.Merge(anim.GetBehaviours<ObservableStateMachineTrigger>().Select(s => s.OnStateExitAsObservable()));

        // Polls the step sound every frame for as long as this component lives.
        Observable.EveryUpdate().Subscribe(_ => WalkSound()).AddTo(this);

        // The knife is the default hand object.
        ChangeHandObject(HandObjectType.Knife);

        // Highlights the starting tile.
        UpdateUnderTile();

        // Idle fidget loop. Buffer closes a batch of state changes once Throttle sees 10 s with no
        // change; if the batch ends in Idle, an idle animation plays at once and then every 10 s
        // until the next change. Example: a walk ends in Idle at t = 0 and nothing changes, so
        // idles play at 10, 20 and 30 s.
        var stateChanged = this.ObserveEveryValueChanged(p => p.state);
        stateChanged.Buffer(stateChanged.Throttle(TimeSpan.FromSeconds(10)))
                    .Where(states => states.Last() == PlayerState.Idle)
                    .Subscribe(_ =>
                               {
                                   // ObserveEveryValueChanged emits its current value on
                                   // subscribe; Skip(1) drops it so only a real state change stops
                                   // the interval.
                                   Observable.Interval(TimeSpan.FromSeconds(10))
                                             .TakeUntil(stateChanged.Skip(1))
                                             .Subscribe(__ => PlayRandomIdleAnim())
                                             .AddTo(this);
                                   PlayRandomIdleAnim();
                               }).AddTo(this);
    }

    /// <summary>
    /// Input is read only while Idle, while the stage is not complete, and while it is the player's
    /// turn or the game manager allows skipping the enemies' turn. A touch takes priority over the
    /// mouse, and only the first touch is read.
    /// </summary>
    void Update()
    {
        if (state != PlayerState.Idle ||
            gameManager.isStageCompleted ||
            (!isMyTurn && !gameManager.CanSkipTurn())) return;

        if (Input.touchCount > 0)
        {
            var touch = Input.GetTouch(0);
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    InputBegan(touch.position);
                    break;
                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    InputUpdate(touch.position);
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    InputEnd();
                    break;
            }
        }
        else
        {
            // On the press frame both InputBegan and InputUpdate run, since GetMouseButton is also
            // true then, so a press on the player's own tile starts the path at once.
            if (Input.GetMouseButtonDown(0)) InputBegan(Input.mousePosition);
            if (Input.GetMouseButton(0)) InputUpdate(Input.mousePosition);
            if (Input.GetMouseButtonUp(0)) InputEnd();
        }
    }

    #endregion
    
    #region ANIMATION METHODS

    void PlayRandomIdleAnim()
    {
        anim.SetTrigger(Keys.alternativeIdle);
        anim.SetInteger(Keys.alternativeIdleType, UnityEngine.Random.Range(0, 3));
    }

    #endregion
    
    #region MISCELLANEOUS

    /// <summary>
    /// On the same tile it only resets that tile's animation; on a new tile it hides the old one
    /// and shows the new one. GetTile may return null, and each branch checks for it.
    /// </summary>
    void UpdateUnderTile()
    {
        Tile tileUnderPlayer = GetTile();
        if (underTile == tileUnderPlayer)
        {
            if (underTile != null)
                underTile.SetAnimation(Tile.Animation.Default);
        }
        else
        {
            if (underTile != null)
                underTile.Hide();
            underTile = tileUnderPlayer;
            if (underTile != null)
                underTile.ShowWithAnimation(Tile.Animation.Default);
        }
    }

    /// <summary>
    /// An unmapped value logs an error and keeps the current object. Re-equipping the object
    /// already shown deactivates and reactivates it, leaving it visible.
    /// </summary>
    void ChangeHandObject(HandObjectType handObject)
    {
        GameObject newHandObject;

        switch (handObject)
        {
            case HandObjectType.SmokePipe:
                newHandObject = smokingPipe;
                break;
            case HandObjectType.Stone:
                newHandObject = stone;
                break;
            case HandObjectType.Pistol:
                newHandObject = pistol;
                break;
            case HandObjectType.Bandage:
                newHandObject = bandage;
                break;
            case HandObjectType.Bottle:
                newHandObject = bottle;
                break;
            case HandObjectType.Flask:
                newHandObject = flask;
                break;
            case HandObjectType.Knife:
                newHandObject = knife;
                break;
            default:
                Debug.LogError(new ArgumentOutOfRangeException("handObject"));
                return;
        }

        if (currentHandObject)
            currentHandObject.SetActive(false);
        currentHandObject = newHandObject;
        newHandObject.SetActive(true);
    }

    /// <summary>
    /// The order matters: state becomes Dead before the running action is disposed and before OnDie
    /// and playerDieSignal fire, so a box-push coroutine, Update and listeners all see isDead.
    /// </summary>
    void Die(DeathType deathType)
    {
        AudioClip clip;

        switch (deathType)
        {
            case DeathType.Suffocated:
                clip = dieBySuffocatedClip;
                break;
            case DeathType.Shot:
                clip = dieByShotClip;
                break;
            case DeathType.FallInHole:
                clip = dieByFallInHoleClip;
                break;
            case DeathType.Gas:
                clip = dieByGasClip;
                break;
            case DeathType.HitByHuman:
                clip = dieByHumanHit;
                break;
            case DeathType.OutOfMoves:
                clip = dieByOutOfTurnsClip;
                break;
            case DeathType.Zombie:
                clip = dieByZombieClip;
                break;
            default:
                // Death types without a case get a null clip.
                clip = null;
                break;
        }

        
        // Rewinding to 0 makes the clip start from its beginning even if a rewind left the source
        // paused mid-clip.
        deathAudioSource.time = 0f;
        deathAudioSource.clip = clip;
        deathAudioSource.Play();
        
        state = PlayerState.Dead;
     

        // Disposing the action drops the pending steps of a walk, attack or push chain.
        if (actionCancelation != null) actionCancelation.Dispose();
        firstInteractable = secondInteractable = null;

        anim.SetBool(Keys.isDead,     true);
        anim.SetTrigger(Keys.onDie);
        // Root motion is turned on so the death animation can move the body; box pushing turns it
        // off.
        anim.applyRootMotion = true;

        // Halts a walk that is in progress.
        JohnMovementBehaviour.Stop();

        // Three events per death: the scene name, the death type and a plain death event.
        analytics.LogEvent("gameplay", "player_death", SceneManager.GetActiveScene().name);
        analytics.LogEvent("gameplay", "player_death_type", deathType.ToString());
        analytics.LogEvent("player_death");

        // Life is not changed here; an extra event marks deaths that happen with no lives left.
        if (inventory.life <= 0)
        {
            analytics.LogEvent("no_lifes", "scene_name", SceneManager.GetActiveScene().name);
        }

		if (OnDie != null)
			OnDie(deathType);
        playerDieSignal.Fire(deathType);
    }
	
	
	public void DieByGas()
    {
		Die(DeathType.Gas);
        // die_type is written after Die has set the on_die trigger; see Keys for the meaning of
        // each value.
        anim.SetInteger(Keys.dieType, 1);
    }

    public void DieByHumanSuffocated()
    {
        Die(DeathType.Suffocated);
        anim.SetInteger(Keys.dieType, 2);
    }

    public void DieByZombie(Zombie zombie)
    {
        Die(DeathType.Zombie);
        anim.SetInteger(Keys.dieType, 0);
        // Also turns toward the zombie with a 0.3 s tween so the death plays facing it.
        LookAtAnimated(zombie.transform.position);
    }

    public void DieByFallOnHole()
    {
        Die(DeathType.FallInHole);
        anim.SetInteger(Keys.dieType, 3);
    }

    public void DieByShot()
    {
        Die(DeathType.Shot);
        anim.SetInteger(Keys.dieType, 1);
    }

    public void DieByHumanHit()
    {
        Die(DeathType.HitByHuman);
        anim.SetInteger(Keys.dieType, 1);
    }
    
    public void DieByOutOfMoves()
    {
        Die(DeathType.OutOfMoves);
        anim.SetInteger(Keys.dieType, 4);
    }

    #endregion

    #endregion

    #region REWIND TURN BEHAVIOUR

    /// <summary>
    /// Restores the snapshot written by OnStoreTurnData; the key strings must match in both
    /// methods, since unboxing a missing entry throws. Afterward all transient state is reset: the
    /// action is disposed, the player is Idle with the turn, path and targets are cleared, movement
    /// is stopped, the tile under the player is refreshed and any death sound is paused.
    /// </summary>
    protected override void OnRewindTurn(Hashtable hashtable)
    {
        keyCount            = (int)hashtable["keyCount"];
        brickCount          = (int)hashtable["brickCount"];
        transform.position  = (Vector3)hashtable["transform.position"];
        transform.eulerAngles = (Vector3)hashtable["transform.eulerAngles"];

        SaveTurnUtility.RestoreAnimationState(hashtable, anim);
        // RestoreAnimationState has just reset the animator, so the exit stream is rebuilt from
        // its current behaviours.
        animExitObservable = Observable.Merge(anim.GetBehaviours<ObservableStateMachineTrigger>().Select(s => s.OnStateExitAsObservable()));

        if (actionCancelation != null) actionCancelation.Dispose();

        isMyTurn    = true;
        state       = PlayerState.Idle;
        ClearWaypoints();
        firstInteractable = secondInteractable = null;

        JohnMovementBehaviour.Stop();
        UpdateUnderTile();
        deathAudioSource.Pause();
    }

    /// <summary>
    /// ints and Vector3 structs are boxed as copies, so later moves do not alter the stored values.
    /// Keep the keys in step with OnRewindTurn.
    /// </summary>
    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        hashtable["keyCount"]           = keyCount;
        hashtable["brickCount"]         = brickCount;
        hashtable["transform.position"]   = transform.position;
        hashtable["transform.eulerAngles"] = transform.eulerAngles;

        SaveTurnUtility.SaveAnimationData(hashtable, anim);
    }

    #endregion

    #region BEHAVIOUR

    /// <summary>
    /// A press on a tile next to the player that holds a BoxDraggable starts a push at once; any
    /// press also refreshes enemyVisibleTiles for the path InputUpdate will draw.
    /// </summary>
    void InputBegan(Vector2 screenPos)
    {
        enemyVisibleTiles = FindObjectsOfType<Human_V2>()
            .SelectMany(h => h.GetVisibleTiles())
            .Distinct()
            .ToArray();

        Tile hittedTile;
        BoxDraggable hittedBox;
        // The conditions run left to right, so HasNeighbor and TryGetObject run only when the
        // press hit a tile.
        if((hittedTile = Tile.FromScreenPoint(screenPos)) != null && hittedTile.HasNeighbor(GetTile()) && hittedTile.TryGetObject(out hittedBox))
        {

            // Outside the player's turn the game manager is asked to skip the enemies' turn; if it
            // refuses, the press is ignored.
            if (!isMyTurn)
            {
                if (!gameManager.SkipEnemiesTurn())
                {
                    return;
                }
            }

            // The turn is saved before the box moves, so a rewind restores the position before the
            // push.
            gameManager.SaveTurn();
            LookAtAnimated(hittedBox.transform.position);
            // MoveBoxObservable emits true when the box moved and false when the drag was
            // abandoned; a push interrupted by death still emits, so the turn ends only for true
            // and a living player.
            actionCancelation = MoveBoxObservable(hittedBox).Subscribe(playerMovedBox =>
                                                                {
                                                                    if(!isDead && playerMovedBox)
                                                                        EndTurn();
                                                                })
                                                            .AddTo(this);
        }
    }

    /// <summary>
    /// Extends or trims the path while the pointer is held: a raycast on waypointMask finds the
    /// tile, and the checks below decide whether it is appended, the last tile is removed, or
    /// nothing happens.
    /// </summary>
    void InputUpdate(Vector2 screenPos)
    {
        Ray ray = cam.ScreenPointToRay(screenPos);
        RaycastHit hit;

        if(!Physics.Raycast(ray, out hit, float.PositiveInfinity, waypointMask))
        {
            return;
        }

        Tile hitTile;
        if((hitTile = hit.collider.GetComponent<Tile>()) == null)
        {
            return;
        }

        // The path can only start on the player's own tile: its first tile must lie within 0.5
        // units of the player's position.
        if(waypointList.Count == 0)
        {
            if(Vector3.Distance(hitTile.position, transform.position) < 0.5f)
            {
                AddWaypoint(hitTile);
            }
            return;
        }

        Tile lastWaypoint = waypointList[waypointList.Count - 1];

        // Moving back onto the second-to-last tile undoes the last step: for [A, B, C], returning
        // to B removes C.
        if (waypointList.Count > 1 && waypointList[waypointList.Count - 2] == hitTile)
        {
            RemoveWaypoint(lastWaypoint);
            return;
        }

        // An enemy on the tile takes precedence over any other interactable there.
        IInteractable hitInteractable = hitTile.GetObject<IEnemy>() ?? hitTile.GetInteractable();
        
        // Rejects tiles already in the path, tiles not adjacent to the last one, and steps blocked
        // by a wall.
        if (waypointList.Contains(hitTile) ||
           !lastWaypoint.HasNeighbor(hitTile) ||
            Entity.HasWall(lastWaypoint.position, hitTile.position))
        {
            return;
        }

        // Once two targets are chosen the path cannot grow.
        if (firstInteractable != null && secondInteractable != null)
        {
            return;
        }

        // A tile whose interactable was already used and cannot be stood on blocks the path.
        if (hitInteractable != null && hitInteractable.alreadyInteracted && !hitInteractable.canJoinTile)
        {
            return;
        }


        // With no target or an enemy target, CanAddWaypoint decides. A non-enemy target the player
        // can stand on is dropped with its icon hidden, so the path walks over it; a non-enemy
        // target that cannot be joined ends the path at its tile.
        if (firstInteractable == null || firstInteractable is IEnemy)
        {
            if (CanAddWaypoint(hitTile))
                AddWaypoint(hitTile);
        }
        else if (firstInteractable != null && firstInteractable.canJoinTile && CanAddWaypoint(hitTile) )
        {
            firstInteractable.ShowInteractIcon(false);
            firstInteractable = null;
            AddWaypoint(hitTile);
        }
    }

    /// <summary>
    /// Runs on release. A path holding only the player's own tile, or nothing, counts as a tap and
    /// is discarded.
    /// </summary>
    void InputEnd()
    {
        if (waypointList.Count <= 1)
        {
            ClearWaypoints();
            return;
        }

        if (!isMyTurn)
        {
            if (!gameManager.SkipEnemiesTurn())
            {
                ClearWaypoints();
                return;
            }
        }

        // A dead player starts nothing, but the path is still cleared below.
        if(!isDead)
        {
            // Saving before any action lets a rewind return to the state at the start of this
            // move.
            gameManager.SaveTurn();

            // A path of exactly two tiles whose target is a box means a push instead of a walk.
            // The targets are cleared when the push ends, and the turn ends only if the box moved.
            var box = firstInteractable as BoxDraggable;
            if(waypointList.Count == 2 && box != null)
            {
                LookAtAnimated(box.position);
                actionCancelation = MoveBoxObservable(box).Subscribe(sucess =>
                                                           {
                                                               firstInteractable = secondInteractable = null;
                                                               if(sucess)
                                                               {
                                                                   EndTurn();
                                                               }
                                                           })
                                                          .AddTo(this);
            }
            else
            {
                if(actionCancelation != null)
                    actionCancelation.Dispose();
                actionCancelation = RunWaypointActionsObservable().Subscribe(_ =>
                                                                   {
                                                                       EndTurn();
                                                                   })
                                                                  .AddTo(this);
            }
        }
        // Subscribing above runs the action's setup at once, which copies the waypoint positions
        // into arrays, so clearing the list here does not shorten the walk already started. The
        // targets are left set for the pending steps until EndTurn clears them.
        ClearWaypoints();
    }

    /// <summary>
    /// Appends the tile and paints it Combo when the first target is an enemy, Selected otherwise.
    /// An unused interactable on it becomes the first target, or the second when a first exists, it
    /// is a different object and it qualifies for a double action; its icon is shown. Path tiles
    /// seen by a human are then repainted Eye, overriding those colours.
    /// </summary>
    void AddWaypoint(Tile tile)
    {
        isCreatingWalkPath = true;

        waypointList.Add(tile);
        if (firstInteractable is IEnemy)
        {
            tile.SetAnimation(Tile.Animation.Combo);
        }
        else
        {
            tile.SetAnimation(Tile.Animation.Selected);
        }
        tile.Show();

        IInteractable interactable;
        if(tile.TryGetInteractable(out interactable) && !interactable.alreadyInteracted)
        {
            if(firstInteractable == null)
            {
                firstInteractable = interactable;
                interactable.ShowInteractIcon(true);
            }
            else if(secondInteractable == null && !ReferenceEquals(interactable, firstInteractable))
            {
                if (IsValidForDoubleAction(interactable))
                {
                    secondInteractable = interactable;
                    interactable.ShowInteractIcon(true);
                }
            }
        }
        waypointList.Where(w => enemyVisibleTiles.Contains(w))
                    .ForEach(w => w.SetAnimation(Tile.Animation.Eye));
    }

    /// <summary>
    /// Fully broken tiles are refused. While an enemy is the first target and no second is set, the
    /// path is limited by secondTargetMaxDistance, and a tile holding an interactable is accepted
    /// only if it can be stood on or could become the second target. Every other tile is accepted.
    /// </summary>
    bool CanAddWaypoint(Tile tile)
    {
        var breakableTile = tile as BreakableTile;
        if (breakableTile != null && breakableTile.isFullyBreaked)
            return false;

        IEnemy enemy;
        if((enemy = firstInteractable as IEnemy) != null  && secondInteractable == null)
        {
            // Example: path [P, T, E] with E at index 2; Skip(2) leaves one tile, so with a limit
            // of 2 the tile after E is allowed.
            int enemyWaypointIndex     = waypointList.FindIndex(t => ReferenceEquals(t.GetObject<IEnemy>(), enemy));
            int secondTargetDistance   = waypointList.Skip(enemyWaypointIndex).Count();
            bool canPerformDoubleAction = true;
            IInteractable interactable;
            if (tile.TryGetInteractable(out interactable))
            {
                canPerformDoubleAction = interactable.canJoinTile || IsValidForDoubleAction(interactable);
            }

            return secondTargetDistance <= secondTargetMaxDistance && canPerformDoubleAction;
        }

        return true;
    }

    /// <summary>
    /// The kinds of object that may be the second target of a double action.
    /// </summary>
    bool IsValidForDoubleAction(IInteractable interactable)
    {
        return interactable is IEnemy ||
               interactable is Brick ||
               interactable is Collectable ||
               interactable is KeyCollectable;
    }

    /// <summary>
    /// The removed tile's interactable leaves whichever target slot held it and its icon is hidden.
    /// If both slots end up empty, an unused interactable on the new last tile becomes the first
    /// target again. InputUpdate calls this only when the path holds at least two tiles, so Last()
    /// has a tile to return.
    /// </summary>
    void RemoveWaypoint(Tile tile)
    {
        IInteractable interactable;
        if(tile.TryGetInteractable(out interactable))
        {
            if (ReferenceEquals(interactable, firstInteractable))
                firstInteractable = null;
            if (ReferenceEquals(interactable, secondInteractable))
                secondInteractable = null;
            interactable.ShowInteractIcon(false);
        }
        tile.Hide();
        waypointList.Remove(tile);

        if (firstInteractable == null && secondInteractable == null &&
            waypointList.Last().TryGetInteractable(out interactable) && !interactable.alreadyInteracted)
        {
            firstInteractable = interactable;
            interactable.ShowInteractIcon(true);
        }
    }

    /// <summary>
    /// Tiles hide on timers 0.03 s apart in path order, so five tiles vanish at 0, 0.03, 0.06, 0.09
    /// and 0.12 s. Each iteration copies its tile into a local so each timer hides its own tile.
    /// </summary>
    void ClearWaypoints()
    {
        isCreatingWalkPath = false;
        for (int i = 0; i < waypointList.Count; i++)
        {
            var tile = waypointList[i];
            Observable.Timer(TimeSpan.FromSeconds(i*0.03f))
                      .Subscribe(_ => tile.Hide())
                      .AddTo(this);
        }
        // When a walk has cleared underTile, the current tile is looked up instead before
        // resetting its animation.
        var tileUnderPlayer = underTile ?? GetTile();
        if (tileUnderPlayer != null)
        {
            tileUnderPlayer.UseDefaultAnimation();
        }
        waypointList.Clear();
    }

    /// <summary>
    /// Subscribing calls BeginTurn; the result emits one Unit and completes at the next OnEndTurn.
    /// </summary>
    public IObservable<Unit> ProcessTurn()
    {
        return Observable.Create<Unit>(observer =>
        {
            BeginTurn();
            return OnEndTurnAsObservable().Take(1).Subscribe(observer);
        });
    }

    /// <summary>
    /// Built lazily: each subscription hides the target icons, reads the path and targets at that
    /// moment and picks one of three plans: a double action when both targets are set, a walk to
    /// one target, or a plain walk along the whole path.
    /// </summary>
    IObservable<Unit> RunWaypointActionsObservable()
    {
        return Observable.Create<Unit>(observer =>
                                       {
                                           if(firstInteractable != null)
                                           {
                                               firstInteractable.ShowInteractIcon(false);
                                           }
                                           if (secondInteractable != null)
                                           {
                                               secondInteractable.ShowInteractIcon(false);
                                           }

                                           // Worked example: path [P, T, E, U, C] with enemy E at
                                           // index 2 and collectable C. firstPath is the positions
                                           // before E, [P, T]; restOfWaypoints skips
                                           // firstPath.Length - 1 = 1 tile, giving [T, E, U, C],
                                           // which starts where the player stands to attack.
                                           if (firstInteractable != null && secondInteractable != null)
                                           {
                                               var firstEnemy = (IEnemy)firstInteractable;
                                               var firstPath = waypointList.TakeWhile(tile => !ReferenceEquals(tile.GetObject<IEnemy>(), firstEnemy))
                                                                           .Select(tile => tile.position)
                                                                           .ToArray();
                                               var restOfWaypoints = waypointList.Skip(firstPath.Length - 1).ToArray();

                                               // For a Human_V2 first enemy one more start tile is
                                               // skipped, so the second walk starts on E itself;
                                               // for a zombie it starts from T.
                                               int ignoredStartTiles = 0;
                                               if (firstEnemy is Human_V2) ignoredStartTiles++;

                                               int tilesCount = restOfWaypoints.Length - ignoredStartTiles;

                                               // When the second target cannot be stood on, the
                                               // last tile is dropped: for a zombie with C
                                               // unjoinable, tilesCount 4 - 1 = 3 gives secondPath
                                               // [T, E, U], stopping next to C.
                                               if (!secondInteractable.canJoinTile)
                                                   tilesCount--;

                                               var secondPath = restOfWaypoints.Skip(ignoredStartTiles)
                                                                               .Take(tilesCount)
                                                                               .Select(tile => tile.position)
                                                                               .ToArray();

                                               // Returned so disposing actionCancelation tears down
                                               // the whole chain.
                                               var compositeDisposable = new CompositeDisposable();
                                               
                                               // Walk, attack the first enemy, walk on, then attack
                                               // or collect the second target; each step starts
                                               // when the previous one completes.
                                               MovePathObservable(firstPath)
                                                   .ContinueWith(_      => AttackDoubleKillFirstEnemy(firstEnemy))
                                                   .ContinueWith(_ => MovePathObservable(secondPath))
                                                   .ContinueWith(_ =>
                                                   {
                                                       // A second enemy fires the double-kill signal and
                                                       // gets the slow-motion attack; any other second
                                                       // target only runs its interaction.
                                                       var secondEnemy = secondInteractable as IEnemy;
                                                       if (secondEnemy != null)
                                                       {
                                                           doubleKillSignal.Fire(new DoubleKillData(firstEnemy, secondEnemy));
                                                           FirebaseAnalytics.LogEvent("double_action", "enemy_to_enemy", $"{firstEnemy.GetType().Name}, {secondEnemy.GetType().Name}");
                                                           return AttackDoubleKillSecondEnemy(secondEnemy);
                                                       }
                                                       else
                                                       {
                                                           FirebaseAnalytics.LogEvent("double_action", "enemy_to_collectable", $"{firstEnemy.GetType().Name}, {secondInteractable.GetType().Name}");
                                                           return secondInteractable.InteractObservable();
                                                       }
                                                   })
                                                   .Subscribe(observer)
                                                   .AddTo(compositeDisposable);

                                               return compositeDisposable;
                                           }
                                           
                                           if (firstInteractable != null)
                                           {
                                               // An enemy target not yet attacked: the player walks
                                               // to the tile before it and attacks, with a stab on
                                               // stunned enemies. Any other target is walked to and
                                               // interacted with below.
                                               if(firstInteractable is IEnemy && !firstInteractable.alreadyInteracted)
                                               {
                                                   // The walk stops on the tile before the enemy: [P,
                                                   // T, E] gives [P, T]. An enemy next to the player
                                                   // gives [P], a one-point path that completes at
                                                   // once, so the attack starts immediately.
                                                   var enemy = (IEnemy)firstInteractable;
                                                   int enemyWaypointIndex = waypointList.FindIndex(t => ReferenceEquals(t.GetObject<IEnemy>(), enemy));
                                                   var pathToEnemy = waypointList.Take(enemyWaypointIndex).Select(t => t.position).ToArray();
                                                   return MovePathObservable(pathToEnemy)
                                                       .ContinueWith(_ =>
                                                                     {
                                                                         // Stunned enemies are stabbed; a standing zombie
                                                                         // gets a random stab or combo, and a standing human
                                                                         // is taken from behind.
                                                                         if(enemy is Zombie)
                                                                         {
                                                                             var zombie = (Zombie)enemy;
                                                                             return zombie.isStunned
                                                                                        ? AttackZombieStab(zombie)
                                                                                        : AttackZombieRandomAnimation(zombie);
                                                                         }
                                                                         if(enemy is Human_V2)
                                                                         {
                                                                             var human = (Human_V2)enemy;
                                                                             return human.isStunned
                                                                                        ? AttackHumanStab(human)
                                                                                        : AttackHumanFromBehind(human);
                                                                         }
                                                                         throw new Exception($"Não há uma acao definita para atacar \"{enemy.GetType().Name}\"");
                                                                     })
                                                       .Subscribe(observer);
                                               }
                                               // A target the player can stand on is walked onto;
                                               // otherwise the walk stops on the tile before it.
                                               // Its interaction then runs unless it was already
                                               // used.
                                               var joinTile = firstInteractable.canJoinTile;
                                               var path = waypointList.Take(joinTile ? waypointList.Count : waypointList.Count - 1)
                                                                       .Select(tile => tile.position)
                                                                       .ToArray();
                                               IObservable<Unit> result = MovePathObservable(path);
                                               if (!firstInteractable.alreadyInteracted)
                                               {
                                                   result = result.ContinueWith(delegate
                                                                                {
                                                                                    return firstInteractable.InteractObservable();
                                                                                });
                                               }
                                               return result.Subscribe(observer);
                                           }

                                           // Without a target the whole path is walked.
                                           var waypointPath = waypointList.Select(tile => tile.position).ToArray();
                                           return MovePathObservable(waypointPath).Subscribe(observer);
                                       });
    }
    
    /// <summary>
    /// The tile under the player is refreshed only when no path is being drawn, so a path in
    /// progress is not repainted.
    /// </summary>
    public void BeginTurn()
    {
        isMyTurn = true;
        if(waypointList.Count == 0)
        {
            UpdateUnderTile();
        }
        if (OnBeginTurn != null) OnBeginTurn();
    }

    /// <summary>
    /// Listeners of playerEndTurnSignal and OnEndTurn still see both targets set, since they are
    /// cleared and their icons hidden only afterwards.
    /// </summary>
    public void EndTurn()
    {
        isMyTurn = false;
        state = PlayerState.Idle;
        // The tile under the player is refreshed only when the game manager reports that the turn
        // can be skipped.
        if (gameManager.CanSkipTurn())
        {
            UpdateUnderTile();
        }
        playerEndTurnSignal.Fire();
        if (OnEndTurn != null) OnEndTurn();
        if(firstInteractable != null)
        {
            firstInteractable.ShowInteractIcon(false);
            firstInteractable = null;
        }
        if (secondInteractable != null)
        {
            secondInteractable.ShowInteractIcon(false);
            secondInteractable = null;
        }
    }

    #endregion

    #region OBSERVABLES

    /// <summary>
    /// The timer keeps growing while not walking, so the first frame of a walk already passes the
    /// 0.3 s check and sounds a step.
    /// </summary>
    void WalkSound()
    {
        walkingSoundWaitTimer += Time.deltaTime;
        if(state != PlayerState.Walking ||
            walkingSoundWaitTimer < 0.3f ||
            isDead) return;

        // The ground is probed before each step so the sound changes as the player crosses
        // surfaces.
        CheckGroundSound();
        walkClip.audioSource = walkAudioSource;
        walkClip.Play();
        walkingSoundWaitTimer = 0f;
    }

    /// <summary>
    /// The probe is a ray cast straight down from one unit above the player's position, against the
    /// groundSound layer only.
    /// </summary>
    void CheckGroundSound()
    {
        RaycastHit hit;
        AudioGroup audioGroup = null;
        // Ground colliders are expected on the ground sound layer. If the ray misses or the hit
        // has no GroundSound, the override becomes null and the default walk sound is used.
        if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, float.MaxValue, 1 << Layers.groundSound))
        {
            var groundSound = hit.collider.GetComponent<GroundSound>();
            if(groundSound != null)
            {
                // Default and Concrete share the default group; an unlisted sound type throws.
                switch (groundSound.soundType)
                {
                    case GroundSoundType.Default:
                    case GroundSoundType.Concrete:
                        audioGroup = defaultWalkSound;
                        break;
                    case GroundSoundType.Grass:
                        audioGroup = grassWalkSound;
                        break;
                    case GroundSoundType.Metal:
                        audioGroup = metalWalkSound;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        m_walkClipOverride = audioGroup;
    }

    #endregion

    /// <summary>
    /// Paths of fewer than two points emit one Unit and complete without changing state. Otherwise
    /// the player becomes Walking, the under-tile highlight is dropped, OnBeginMove is raised and
    /// the points go to JohnMovementBehaviour.path; the result sets Idle, emits and completes when
    /// that behaviour reports the path done.
    /// </summary>
    public IObservable<Unit> MovePathObservable(Vector3[] path)
    {
        return Observable.Create<Unit>(observer =>
                                       {
                                           if(path.Length <= 1)
                                               return Observable.ReturnUnit().Subscribe(observer);
                                           state = PlayerState.Walking;
                                           if(underTile != null)
                                           {
                                               underTile.Hide();
                                               underTile = null;
                                           }
                                           if (OnBeginMove != null) OnBeginMove(new PlayerMovementPreviewData(path));

                                           JohnMovementBehaviour.path = path;

                                           anim.SetTrigger(Keys.onWalk);
                                           anim.SetBool(Keys.isWalking, true);
                                           // walk_type is the point count minus 2: a two-point
                                           // path gives 0, a four-point path gives 2.
                                           anim.SetInteger(Keys.walkType, path.Length - 2);

                                           var compositeDisposable = new CompositeDisposable();

                                           JohnMovementBehaviour.OnWaypointChangedAsObservable()
                                                                .Subscribe(_ =>
                                                                           {
                                                                               if(OnChangeTile != null) OnChangeTile();
                                                                           })
                                                                .AddTo(compositeDisposable);

                                           // Only the first completion counts. Disposing the
                                           // returned composite only drops these two
                                           // subscriptions; Die and OnRewindTurn call
                                           // JohnMovementBehaviour.Stop to halt the walk.
                                           JohnMovementBehaviour.OnPathCompletedAsObservable().Take(1)
                                                                .Subscribe(_ =>
                                                                           {
                                                                               state = PlayerState.Idle;
                                                                               observer.OnNext(Unit.Default);
                                                                               observer.OnCompleted();
                                                                           })
                                                                .AddTo(compositeDisposable);

                                           return compositeDisposable;
                                       });
    }

    /// <summary>
    /// A two-point path from the current position, so walk_type is 0.
    /// </summary>
    public IObservable<Unit> MoveLinearObservable(Vector3 target)
    {
        return MovePathObservable(new[] { transform.position, target });
    }

    /// <summary>
    /// Fire-and-forget walk, released when this component is destroyed.
    /// </summary>
    public void MoveLinear(Vector3 target)
    {
        MoveLinearObservable(target).Subscribe().AddTo(this);
    }
    
    /// <summary>
    /// Snaps the rotation to GetEuler's result for the target.
    /// </summary>
    public void LookAt(Vector3 target)
    {
        transform.eulerAngles = GetEuler(transform.position, target);
    }

    /// <summary>
    /// Starts a DOTween rotation over duration seconds, 0.3 by default, and returns without
    /// waiting.
    /// </summary>
    public void LookAtAnimated(Vector3 target, float duration = 0.3f)
    {
        var euler = GetEuler(transform.position, target);
        transform.DORotate(euler, duration);
    }

    /// <summary>
    /// Same rotation, but it completes after a timer of the same length, so callers can chain on
    /// the turn.
    /// </summary>
    public IObservable<Unit> LookAtAnimatedObservable(Vector3 target, float duration = 0.3f)
    {
        return Observable.Create<Unit>(observer =>
        {
            var euler = GetEuler(transform.position, target);
            transform.DORotate(euler, duration);

            return Observable.Timer(TimeSpan.FromSeconds(duration))
                               .Select(_ => Unit.Default)
                               .Subscribe(observer);
        });
    }

    /// <summary>
    /// The zombie is killed and the kill signal fired as soon as this is subscribed; the animation
    /// then runs for a fixed 2 s. A stunned zombie is stabbed with a direction relative to the
    /// player; otherwise Random.Range(0, 2) picks one of two stabs and the zombie type goes to the
    /// animator. With joinTile the player then walks onto the zombie's tile.
    /// </summary>
    IObservable<Unit> AttackZombieStab(Zombie zombie, bool joinTile = true)
    {
        return Observable.Create<Unit>(observer =>
        {
            LookAtAnimated(zombie.transform.position);
            zombie.DieByStab();
            playerKillsSignal.Fire(zombie);
            state = PlayerState.Attacking;
            IObservable<Unit> attackObservable;

            // isStunned is read after DieByStab, so it reflects the zombie's state after that
            // call.
            if (zombie.isStunned)
            {
                var direction = GetTargetRelativeDirection(zombie.transform);
                anim.SetInteger(Keys.stunnedZombieDirection, (int)direction);
                attackObservable = FireAttackAnimWithTimer(Keys.AttackType.StunnedZombie, 2f);
            }
            else
            {
                int index       = UnityEngine.Random.Range(0, 2);
                int rawZombieType = (int)zombie.zombieType;
                anim.SetInteger(Keys.attackIndex, index);
                anim.SetInteger(Keys.enemyType,   rawZombieType);
                attackObservable = FireAttackAnimWithTimer(Keys.AttackType.Simple, 2f);

            }
            // The first kill of a double action passes false because the second walk covers that
            // move.
            if (joinTile)
                attackObservable = attackObservable.ContinueWith(_ => MoveLinearObservable(zombie.GetTile().position));
            return attackObservable.Subscribe(observer);
        });
    }

    IObservable<Unit> AttackZombieRandomAnimation(Zombie zombie)
    {
        // Random.value above 0.5 picks the combo about half the time.
        bool doComboStab = UnityEngine.Random.value > 0.5f;
        if (doComboStab)
        {
            return AttackZombieComboStab(zombie);
        }
        else
        {
            return AttackZombieStab(zombie);
        }
    }

    /// <summary>
    /// Fires the attack trigger with the given type and completes after a fixed timer, not when the
    /// animation ends.
    /// </summary>
    IObservable<Unit> FireAttackAnimWithTimer(Keys.AttackType attackType, float timer = 2f)
    {
        return Observable.Create<Unit>(observer =>
                                       {
                                           anim.SetTrigger(Keys.onAttack);
                                           anim.SetInteger(Keys.attackType, (int)attackType);
                                           return Observable.Timer(TimeSpan.FromSeconds(timer)).AsUnitObservable().Subscribe(observer);
                                       });
    }

    /// <summary>
    /// Picks a fall direction among those the zombie can fall toward, kills it with that combo and
    /// runs the combo animation for 3 s. At least one direction must be open: with none,
    /// Random.Range(0, 0) returns 0 and indexing the empty list throws.
    /// </summary>
    IObservable<Unit> AttackZombieComboStab(Zombie zombie)
    {
        return Observable.Create<Unit>(observer =>
        {
            LookAtAnimated(zombie.transform.position);
            List<Keys.ComboDirection> availableDirections = new List<Keys.ComboDirection>();
            if (zombie.CanFallToDirection(Direction.Forward))
            {
                availableDirections.Add(Keys.ComboDirection.Forward);
            }
            if (zombie.CanFallToDirection(Direction.Backward))
            {
                availableDirections.Add(Keys.ComboDirection.Backwards);
            }
            int index = UnityEngine.Random.Range(0, availableDirections.Count);
            int comboDirection = (int) availableDirections[index];
            zombie.DieWithCombo(gameObject, comboDirection);
            playerKillsSignal.Fire(zombie);
            // RunAttackAnim also sets state to Attacking.
            return RunAttackAnim((int)Keys.AttackType.Combo, comboDirection, 3f).Subscribe(observer);
        });
    }

    /// <summary>
    /// Turns toward the human in 0.1 s, kills it by suffocation and completes when the animator
    /// leaves a state tagged "attack", so its length follows the clip. The player does not move
    /// onto the human's tile.
    /// </summary>
    IObservable<Unit> AttackHumanFromBehind(Human_V2 human)
    {
        return Observable.Create<Unit>(observer =>
                                       {
                                           state = PlayerState.Attacking;
                                           LookAtAnimated(human.position, 0.1f);
                                           human.DieBySuffocated();
                                           anim.SetTrigger(Keys.onAttack);
                                           anim.SetInteger(Keys.attackType, 4);
                                           anim.SetInteger(Keys.stunnedZombieDirection, 0);

                                           return animExitObservable.First(animState => animState.StateInfo.IsTag("attack"))
                                                                    .AsSingleUnitObservable()
                                                                    .Subscribe(observer);
                                       });
    }

    /// <summary>
    /// Kills the human by knife, waits a fixed 2 s, then walks onto its tile and completes once.
    /// </summary>
    IObservable<Unit> AttackHumanStab(Human_V2 human)
    {
        return Observable.Create<Unit>(observer =>
                                       {
                                           state = PlayerState.Attacking; 
                                           LookAtAnimated(human.position);
                                           human.DieByKnife();
                                           anim.SetTrigger(Keys.onAttack);
                                           anim.SetInteger(Keys.attackType, 2);

                                           return Observable.Timer(TimeSpan.FromSeconds(2.0f))
                                                            .ContinueWith(_ => MoveLinearObservable(human.GetTile().position))
                                                            .AsSingleUnitObservable()
                                                            .Subscribe(observer);
                                       });
    }

    /// <summary>
    /// A zombie is stabbed without joining its tile; any other enemy is treated as a Human_V2,
    /// stabbed when stunned and taken from behind otherwise.
    /// </summary>
    IObservable<Unit> AttackDoubleKillFirstEnemy(IEnemy enemy)
    {
        return Observable.Create<Unit>(observer =>
                                       {
                                           if (enemy is Zombie)
                                           {
                                               return AttackZombieStab((Zombie)enemy, false).Subscribe(observer);
                                           }
                                           var human = (Human_V2)enemy;
                                           if (human.isStunned)
                                           {
                                               return AttackHumanStab(human).Subscribe(observer);
                                           }
                                           return AttackHumanFromBehind(human).Subscribe(observer);
                                       });
    }

    IObservable<Unit> AttackDoubleKillSecondEnemy(IEnemy enemy)
    {
        return Observable.Create<Unit>(observer =>
                                       {
                                           // Animation events named "timescale" carry a scale
                                           // parsed with the invariant culture, so "0.5" reads the
                                           // same under any locale; each sets Time.timeScale and
                                           // the pitch of audioSource, giving the slow motion of
                                           // the second kill.
                                           IDisposable slowmotionDisposable = commandsFromAnimation
                                               .OnCommandReceivedAsObservable("timescale")
                                               .Select(args => float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture))
                                               .Do(scale => audioSource.pitch = scale)
                                               .Subscribe(scale => Time.timeScale = scale);

                                           // The cinematic camera follows the enemy passed in,
                                           // while the attack below is chosen from
                                           // secondInteractable.
                                           cinematicModule.BeginCinematic(enemy.transform);

                                           IObservable<Unit> attackObservable;
                                           if(secondInteractable is Zombie)
                                           {
                                               var zombie = (Zombie)secondInteractable;
                                               attackObservable = zombie.isStunned ? AttackZombieStab(zombie) : AttackZombieComboStab(zombie);
                                           }
                                           else
                                           {
                                               var human = (Human_V2)secondInteractable;
                                               attackObservable = human.isStunned ? AttackHumanStab(human) : AttackHumanFromBehind(human);
                                           }
                                           // When the attack emits, the cinematic ends, the
                                           // command subscription is dropped, and time scale and
                                           // pitch go back to 1.
                                           return attackObservable.Do(_ =>
                                                                      {
                                                                          cinematicModule.EndCinematicCamera();
                                                                          slowmotionDisposable.Dispose();
                                                                          Time.timeScale = 1f;
                                                                          audioSource.pitch = 1f;
                                                                      })
                                                                  .Subscribe(observer);
                                       });
    }

    /// <summary>
    /// Sets the attack trigger, type and index, marks the player Attacking and completes after
    /// duration seconds.
    /// </summary>
    [Obsolete]
    IObservable<Unit> RunAttackAnim(int attackType, int attackIndex, float duration = 3.0f)
    {
        return Observable.Create<Unit>(observer =>
        {
            anim.SetTrigger(Keys.onAttack);
            anim.SetInteger(Keys.attackType, attackType);
            anim.SetInteger(Keys.attackIndex, attackIndex);
            state = PlayerState.Attacking;
            return Observable.Timer(TimeSpan.FromSeconds(duration))
                             .AsUnitObservable()
                             .Subscribe(observer);
        });
    }

    /// <summary>
    /// With no bullets it shows the no-ammo idle and a localized notice, at most once per 5 s, and
    /// does nothing else. Otherwise it takes the turn away, readies the pistol and waits for a
    /// target tap. A tap on no living enemy cancels and gives the turn back; a valid tap turns
    /// toward the enemy, and when that rotation ends a bullet is spent, the enemy is shot and the
    /// turn ends. The knife comes back either way.
    /// </summary>
    public void UsePistol()
    {
        if(inventory.bullets <= 0)
        {
            if(Time.time - 5f > lastOutOfBulletAnimTime)
            {
                RunIdleAnimation(Keys.SpecialIdleType.NoBullets);
                lastOutOfBulletAnimTime = Time.time;

                FirebaseAnalytics.LogEvent("use_item", "pistol", "no_ammo");

                var message = LocalizationService.GetString("Generic/no ammo");
                SimpleNotificationMenu.Show(message);
            }
            return;
        }

        isMyTurn = false;
        audioSource.PlayOneShot(equipPistolClip);
        anim.SetTrigger(Keys.onAttack);
        anim.SetInteger(Keys.attackType,  (int)Keys.AttackType.Ranged);
        anim.SetInteger(Keys.attackIndex, (int)Keys.RangedAttackType.Pistol);
        // Any state but Idle makes Update ignore input, so no path can be drawn while aiming.
        state = PlayerState.UsingRangedWeapon;
        ChangeHandObject(HandObjectType.Pistol);
        PrepareForRangedAttack()
            .ContinueWith(tile =>
            {
                IEnemy enemy;
                // Cancels on a null tile, on a tile with no enemy, or on an enemy that died after
                // targeting began.
                if (tile == null || !tile.TryGetObject(out enemy) || enemy.isDead)
                {
                    anim.SetTrigger(Keys.onCancelAttack);
                    state = PlayerState.Idle;
                    isMyTurn = true;
                    FirebaseAnalytics.LogEvent("use_item", "pistol", "cancel");
                    return Observable.ReturnUnit();
                }
                return LookAtAnimatedObservable(enemy.position)
                    .Do(_ =>
                    {	
                        // Runs when the turn toward the enemy has finished.
                        inventory.SpendBullet(1);
                        audioSource.PlayOneShot(firePistolClip);
                        enemy.GetShot();
						
                        anim.SetTrigger(Keys.onConfirmAttack);
                        
                        state = PlayerState.Idle;
                        pistolSplash.SetActive(true);
                        Observable.TimerFrame(15).Subscribe(__ => pistolSplash.SetActive(false));
                        if (OnItemUsed != null)
                            OnItemUsed(PlayerUsedItem.Pistol);
                        EndTurn();
                        FirebaseAnalytics.LogEvent("use_item", "pistol", enemy.GetType().Name);
                    });
            })
            .Subscribe(_ => 
            {
                ChangeHandObject(HandObjectType.Knife);
            });
    }

    /// <summary>
    /// Same flow as UsePistol with the brick: the enemy is stunned instead of shot and brickCount
    /// drops by one. This method does not check brickCount itself. The throw and impact sounds are
    /// scheduled 0.6 s and 0.8 s after the rotation ends.
    /// </summary>
    public void UseBrick()
    {
        isMyTurn = false;
        equipBrickClip.Play();
        anim.SetTrigger(Keys.onAttack);
        anim.SetInteger(Keys.attackType,  (int)Keys.AttackType.Ranged);
        anim.SetInteger(Keys.attackIndex, (int)Keys.RangedAttackType.Brick);
        state = PlayerState.UsingRangedWeapon;
        ChangeHandObject(HandObjectType.Stone);
        PrepareForRangedAttack()
            .ContinueWith(tile =>
            {
                IEnemy enemy;
                if (tile == null || !tile.TryGetObject(out enemy))
                {
                    anim.SetTrigger(Keys.onCancelAttack);
                    state = PlayerState.Idle;
                    isMyTurn = true;
                    FirebaseAnalytics.LogEvent("use_item", "brick", "cancel");
                    return Observable.ReturnUnit();
                }
                return LookAtAnimatedObservable(tile.transform.position)
                    .Do(_ =>
                    {
                        Observable.Timer(TimeSpan.FromSeconds(0.6f))
                            .Subscribe(__ => audioSystem.PlayGroup("atirar objeto"));

                        Observable.Timer(TimeSpan.FromSeconds(0.8f))
                            .Subscribe(__ => audioSystem.PlayGroup("impacto tijolo"));
						
                        brickCount--;
                        anim.SetTrigger(Keys.onConfirmAttack);
                        enemy.Stun();

                        state = PlayerState.Idle;

                        if (OnItemUsed != null)
                            OnItemUsed(PlayerUsedItem.Brick);
                        EndTurn();
                        FirebaseAnalytics.LogEvent("use_item", "brick", enemy.GetType().Name);
                    });
                 })
            .Subscribe(_ => 
			{
                ChangeHandObject(HandObjectType.Knife);
            })
            .AddTo(this);
    }

    /// <summary>
    /// Valid tiles are every Tile in the scene holding a living enemy with no wall between the
    /// player's head and the enemy's head. The player turns toward the nearest one and all are
    /// highlighted with Target. The first release anywhere ends targeting: highlights hide, and the
    /// tapped tile is emitted if it is valid, otherwise null, which both ranged items treat as a
    /// cancel.
    /// </summary>
    IObservable<Tile> PrepareForRangedAttack()
    {
        return Observable.Create<Tile>(observer =>
                                       {
                                           IEnemy enemy;
                                           var validTiles = FindObjectsOfType<Tile>()
                                               .Where(tile =>
                                                      tile.TryGetObject(out enemy) &&
                                                      !enemy.isDead &&
                                                      !Entity.HasWall(bodyParts.head.position, enemy.bodyParts.head.position))
                                               .ToArray();
                                           
                                           if (validTiles.Length > 0)
                                           {
                                               // Nearest by straight-line distance from the
                                               // player's position.
                                               var bestTile = validTiles.OrderBy(tile => Vector3.Distance(transform.position, tile.position)).First();
                                               LookAtAnimated(bestTile.position);
                                           }
                                           validTiles.ForEach(tile => tile.ShowWithAnimation(Tile.Animation.Target));
                                           return OnClickOnTileAsObservable()
                                                  .First()
                                                  .DoOnCompleted(() =>
                                                                 {
                                                                     validTiles.ForEach(tile => tile.Hide());
                                                                 })
                                                  .Select(tile => validTiles.Contains(tile) ? tile : null)
                                                  .Subscribe(observer);
                                       });
    }
    
    /// <summary>
    /// Box push. Forward tiles run from the box tile away from the player and backward tiles from
    /// the player's tile the other way, all marked with arrows. Each frame the tile under the
    /// pointer selects a span of one of them. On release the last pointed tile decides: outside
    /// both it emits false and resets; inside, player and box move and it emits true. Root motion
    /// is off during the push and restored on completion or cancel.
    /// </summary>
    public IObservable<bool> MoveBoxObservable(BoxDraggable box)
    {
        return Observable.Create<bool>(observer =>
                                     {

                Tile tileUnderBox = box.GetTile();
                Tile tileUnderPlayer = GetTile();

                // Example: player tile at (0,0,0) and box tile at (1,0,0) give (1,0,0); forward
                // tiles run toward +x from the box, backward tiles toward -x from the player.
                Vector3 directionToBox = (tileUnderBox.position - tileUnderPlayer.position).normalized;

                var forwardAvailableTiles = tileUnderBox.GetSequencialValidTiles(directionToBox);
                var backwardAvailableTiles = tileUnderPlayer.GetSequencialValidTiles(-directionToBox);

                var allAvailableTiles = forwardAvailableTiles.Concat(backwardAvailableTiles).ToArray();
                
                foreach (var tile in forwardAvailableTiles)
                {
                    // Arrow directions use the raw offset between the two transforms, not the
                    // normalized tile direction.
                    tile.SetDirection(box.transform.position - transform.position);
                }
                foreach (var tile in backwardAvailableTiles)
                {
                    tile.SetDirection(-(box.transform.position - transform.position));
                }

                foreach (var tile in allAvailableTiles)
                {
                    tile.ShowWithAnimation(Tile.Animation.Arrow);
                }

                state = PlayerState.BeginMoveBox;
                anim.SetBool(Keys.isMovingBox, true);
                anim.SetTrigger(Keys.onInteract);
                anim.SetInteger(Keys.interactionType, (int)Keys.InteractionType.MoveBox);
                anim.applyRootMotion = false;

                // Returns the prefix of whichever array holds the target, up to and including it:
                // backward [b1, b2, b3] with b2 gives [b1, b2]. A tile in neither gives an empty
                // array.
                Func<Tile, Tile[]> GetTilesUntilThisOne = targetTile =>
                {
                    if (backwardAvailableTiles.Contains(targetTile))
                    {
                        int index = Array.FindIndex(backwardAvailableTiles, t => t == targetTile);
                        return backwardAvailableTiles.Take(index + 1).ToArray();
                    }
                    if (forwardAvailableTiles.Contains(targetTile))
                    {
                        int index = Array.FindIndex(forwardAvailableTiles, t => t == targetTile);
                        return forwardAvailableTiles.Take(index + 1).ToArray();
                    }
                    return new Tile[0];
                };
                // Tiles currently painted as the chosen span; they go back to arrows each time the
                // pointer reaches another tile.
                Tile[] markedTiles = new Tile[0];
                // Starts one frame late so the press that began the push is not read as its end.
                // Each frame reads the tile under the pointer, and DistinctUntilChanged passes
                // only changes, so repainting happens when the pointer crosses into another tile.
                return Observable.EveryUpdate()
                               .DelayFrameSubscription(1)
                               .TakeUntil(Observable.EveryUpdate()
                                                    .Where(_ =>
                                                           {
                                                               if(Input.GetMouseButtonUp(0) ||
                                                                  (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended))
                                                               {
                                                                   // A release ends the drag once a span is marked.
                                                                   if (markedTiles.Length > 0)
                                                                       return true;
                                                                   var inputPos = Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
                                                                   Ray ray = cam.ScreenPointToRay(inputPos);
                                                                   RaycastHit hit;
                                                                   if(Physics.Raycast(ray, out hit, float.PositiveInfinity, waypointMask))
                                                                   {
                                                                       Tile tile = hit.collider.GetComponent<Tile>();
                                                                       // With nothing marked, a release on the box tile or
                                                                       // on an arrow tile keeps the drag waiting, so a tap
                                                                       // on the box leaves the arrows up for a later drag;
                                                                       // a release elsewhere, or on no tile, ends it.
                                                                       return tile != tileUnderBox && !allAvailableTiles.Contains(tile);
                                                                   }
                                                                   return true;
                                                               }
                                                               return false;
                                                           }))
                               .Select(_ => Tile.FromScreenPoint(Input.touchCount == 0 ? (Vector2)Input.mousePosition : Input.GetTouch(0).position))
                               .DistinctUntilChanged()
                               .Do(tile =>
                                   {
                                       markedTiles.ForEach(t => t.SetAnimation(Tile.Animation.Arrow));
                                       markedTiles = GetTilesUntilThisOne(tile);
                                       // Backward spans paint Eye on every tile a human sees;
                                       // forward spans keep their last tile, where the box ends,
                                       // as Selected.
                                       if (backwardAvailableTiles.Contains(tile))
                                       {
                                           int index = Array.FindIndex(backwardAvailableTiles, t => t == tile);
                                           backwardAvailableTiles.Take(index + 1)
                                                                 .ForEach(t => t.SetAnimation(enemyVisibleTiles.Contains(t) ? Tile.Animation.Eye : Tile.Animation.Selected));
                                       }
                                       else if (forwardAvailableTiles.Contains(tile))
                                       {
                                           int index = Array.FindIndex(forwardAvailableTiles, t => t == tile);
                                           var waypointsUntilThisPoint = forwardAvailableTiles.Take(index + 1).ToArray();
                                           for (int i = 0; i < waypointsUntilThisPoint.Length; i++)
                                           {
                                               var waypoint = waypointsUntilThisPoint[i];
                                               waypoint.SetAnimation((i != waypointsUntilThisPoint.Length - 1 && enemyVisibleTiles.Contains(waypoint)) ? Tile.Animation.Eye : Tile.Animation.Selected);
                                           }
                                       }
                                   })
                               .ContinueWith(tile =>
                                       {

                                           // The last tile passed on before the drag ended
                                           // decides; null or a tile outside both arrays abandons
                                           // the push and emits false.
                                           if (tile == null || !allAvailableTiles.Contains(tile))
                                           {
                                               return Observable.Return(false).Do(_ =>
                                                                                  {
                                                                                      anim.SetFloat(Keys.boxMoveDirection, 0f);
                                                                                      anim.SetBool(Keys.isMovingBox, false);
                                                                                      box.ShowInteractIcon(false);
                                                                                      allAvailableTiles.ForEach(t => t.Hide());
                                                                                      state = PlayerState.Idle;
                                                                                  });
                                           }

                                           return Observable.Create<bool>(secondObserver =>
                                                                          {
                                                                              Vector3 boxEndPoint = tile.transform.position;
                                                                              // Forward: the box ends on the chosen tile and the
                                                                              // player one step behind it, toward the player.
                                                                              // Backward: both shift one step toward the box, so
                                                                              // the player ends on the chosen tile and the box one
                                                                              // step after him.
                                                                              Vector3 playerEndPoint = tile.transform.position - directionToBox;
                                                                              // Keeps the box at its own height, not the tile's.
                                                                              boxEndPoint.y = box.transform.position.y;

                                                                              // Example with the player on x 0 and the box on x 1,
                                                                              // direction +x: choosing forward tile x 3 puts the
                                                                              // box on 3 and the player on 2; choosing backward
                                                                              // tile x -2 puts the box on -1 and the player on -2.
                                                                              if(backwardAvailableTiles.Contains(tile))
                                                                              {
                                                                                  boxEndPoint += directionToBox;
                                                                                  playerEndPoint += directionToBox;
                                                                              }

                                                                              // box_move_dir is 1 for a forward tile and -1 for a
                                                                              // backward one.
                                                                              anim.SetFloat(Keys.boxMoveDirection, forwardAvailableTiles.Contains(tile) ? 1 : -1);
                                                                              anim.SetBool(Keys.isMovingBox, true);
                                                                              box.ShowInteractIcon(false);
                                                                              allAvailableTiles.ForEach(t => t.Hide());

                                                                              // The starting tile's highlight is hidden.
                                                                              tileUnderPlayer.Hide();
                                                                              var disposable = MoveBoxToPositionAsObservable(box, playerEndPoint, boxEndPoint)
                                                                                  .Select(unit => true)
                                                                                  .Subscribe(secondObserver);
                                                                              // Disposing restores root motion, hides the arrows
                                                                              // and stops the move coroutine.
                                                                              return Disposable.Create(() =>
                                                                              {
                                                                                    anim.applyRootMotion = true;
                                                                                    allAvailableTiles.ForEach(t => t.Hide());
                                                                                    disposable.Dispose();
                                                                              });
                                                                          });

                                       })
                .Subscribe(observer);
                                     }).DoOnCancel(() => anim.applyRootMotion = true).DoOnCompleted(() => anim.applyRootMotion = true);
    }

    /// <summary>
    /// Runs the push as a coroutine; FromCoroutine supplies a cancellation token that is signalled
    /// when the subscription is disposed.
    /// </summary>
    public IObservable<Unit> MoveBoxToPositionAsObservable(BoxDraggable box, Vector3 playerEndPoint, Vector3 boxEndPoint)
    {
        return Observable.FromCoroutine<Unit>((observer, token) => MoveBoxToPositionCore(box, playerEndPoint, boxEndPoint, observer, token));
    }

    /// <summary>
    /// The box and the player move side by side: the box glides linearly at walkSpeed units per
    /// second and calls EndDrag when its tween completes or is killed, while the player steps tile
    /// by tile toward playerEndPoint. Death or cancellation kills the tween, resets the animator
    /// and still emits and completes.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    IEnumerator MoveBoxToPositionCore(BoxDraggable box, Vector3 playerEndPoint, Vector3 boxEndPoint, IObserver<Unit> observer, CancellationToken cancellationToken)
    {
        state = PlayerState.MovingBox;
        box.EmitInteractionEvent();
        box.BeginDrag();
        var boxTween = box.transform
                          .DOMove(boxEndPoint, walkSpeed)
                          .SetEase(Ease.Linear)
                          .SetSpeedBased()
                          .OnKill(box.EndDrag)
                          .OnComplete(box.EndDrag);

        // Skip(1) drops the tile the player stands on; the rest are the positions to walk through.
        var path = Tile.GetTilesBetweenPoints(position, playerEndPoint).Skip(1).Select(t => t.position).ToArray();
        int waypointIndex = 0;
        while(waypointIndex < path.Length)
        {
            if(isDead || cancellationToken.IsCancellationRequested)
            {
                boxTween.Kill();
                anim.SetFloat(Keys.boxMoveDirection, 0f);
                anim.SetBool(Keys.isMovingBox, false);
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
                yield break;
            }
            Vector3 pos = path[waypointIndex];

            // MoveTowards returns the target exactly once it is within one frame's step, so the
            // distance check below reaches zero. With walkSpeed 3 at 60 fps the player moves 0.05
            // units a frame, crossing a 1-unit step in 20 frames.
            transform.position = Vector3.MoveTowards(transform.position, pos, walkSpeed * Time.deltaTime);

            float distanceLeft = Vector3.Distance(transform.position, pos);

            if(Mathf.Approximately(distanceLeft, 0f))
            {
                waypointIndex++;

                // Each tile reached is announced through entityMoveSignal and OnChangeTile.
                entityMoveSignal.Fire(this);
                if(OnChangeTile != null)
                {
                    OnChangeTile();
                }
            }
            yield return null;
        }

        // Normal end: the animator is reset, the player is Idle with root motion back on, the new
        // tile is highlighted, and then one Unit is emitted before completion.
        anim.SetFloat(Keys.boxMoveDirection, 0f);
        anim.SetBool(Keys.isMovingBox, false);
        state = PlayerState.Idle;
        anim.applyRootMotion = true;
        UpdateUnderTile();
        observer.OnNext(Unit.Default);
        observer.OnCompleted();
    }

    /// <summary>
    /// Plays a chosen alternative idle rather than a random one.
    /// </summary>
    void RunIdleAnimation(Keys.SpecialIdleType idleType)
    {
        anim.SetTrigger(Keys.alternativeIdle);
        anim.SetInteger(Keys.alternativeIdleType, (int)idleType);
    }

    /// <summary>
    /// Emits the tile under the pointer, or null when the ray hits none, on each release of the
    /// mouse or first touch while no UI element is selected. It starts one frame late so the tap
    /// that opened targeting is not counted.
    /// </summary>
    IObservable<Tile> OnClickOnTileAsObservable()
    {
        return this.UpdateAsObservable()
                   .DelayFrameSubscription(1)
                   .Where(_ => EventSystem.current.currentSelectedGameObject == null &&
                               (Input.GetMouseButtonUp(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)))
                   .Select(_ => Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition)
                   .Select(inputPos =>
                           {
                               Ray ray = cam.ScreenPointToRay(inputPos);
                               RaycastHit hit;
                               if(Physics.Raycast(ray, out hit, float.PositiveInfinity, waypointMask))
                               {
                                   return hit.collider.GetComponent<Tile>();
                               }
                               return null;
                           });
    }

    /// <summary>
    /// Mouse only: waits for a press, then the next release, emits the tile under the cursor at
    /// that moment or null, and completes.
    /// </summary>
    IObservable<Tile> OnFullClickTileAsObservable()
    {
        return this.LateUpdateAsObservable()
                   .DelayFrameSubscription(1)
                   .First(_ => Input.GetMouseButtonDown(0))
                   .ContinueWith(__ => this.UpdateAsObservable().First(_ => Input.GetMouseButtonUp(0)))
                   .Select(_ =>
                           {
                               var inputPos = Input.mousePosition;
                               Ray ray = cam.ScreenPointToRay(inputPos);
                               RaycastHit hit;
                               if(Physics.Raycast(ray, out hit, float.PositiveInfinity, waypointMask))
                               {
                                   return hit.collider.GetComponent<Tile>();
                               }
                               return null;
                           });
    }

    #region  OBSERVABLE EVENT ACCESS

    /// <summary>
    /// Each wrapper attaches a handler on subscribe and detaches it on dispose; parameterless
    /// events emit Unit.
    /// </summary>
    public IObservable<Unit> OnBeginTurnAsObservable()
    {
        return Observable.FromEvent(e => OnBeginTurn += e, e => OnBeginTurn -= e);
    }

    public IObservable<Unit> OnEndTurnAsObservable()
    {
        return Observable.FromEvent(e => OnEndTurn += e, e => OnEndTurn -= e);
    }

    public IObservable<PlayerMovementPreviewData> OnBeginMoveAsObservable()
    {
        return Observable.FromEvent<PlayerMovementPreviewData>(e => OnBeginMove += e, e => OnBeginMove -= e);
    }

	
	 public IObservable<DeathType> OnDieAsObservable()
    {
        return Observable.FromEvent<DeathType>(e => OnDie += e, e => OnDie -= e);
    }

    public IObservable<PlayerUsedItem> OnItemUsedAsObservable()
    {
        return Observable.FromEvent<PlayerUsedItem>(e => OnItemUsed += e, e => OnItemUsed -= e);
    }

    public IObservable<Unit> OnChangeTileAsObservable()
    {
        return Observable.FromEvent(e => OnChangeTile += e, e => OnChangeTile -= e);
    }
    public IObservable<Unit> OnEndMoveAsObservable()
    {
        return Observable.FromEvent(e => OnEndMove += e, e => OnEndMove -= e);
    }

    #endregion

    #region Entity explicit interface implementation
    /// <summary>
    /// The explicit IEntity.transform returns the component's own transform.
    /// </summary>
    Transform IEntity.transform
    {
        get { return base.transform; }
    }
    #endregion
}
