using System;
using System.Linq;
using UnityEngine;
using Zenject;

/// <summary>
/// The stage camera: builds its modules (follow, drag, cinematic) when it wakes, starts them once
/// and updates them every frame, in that order; while a cinematic lasts, it alone moves the camera.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour
{
    [Serializable]
    public class Setup
    {
        public bool followPlayer = true;
        public bool playerCanMoveCamera = true;
    }

    public Setup setup = new Setup();

    [SerializeField] private BoxCollider camLimiter;
    [SerializeField] private float cameraHeight = 10f;
    [SerializeField] private Vector3 panoramaPosition = new Vector3(0f, 20f, 0f);

    [Inject] private Player m_player;

    private CameraModule[] modules;

    /// <summary>
    /// The controller whose modules are being built; a module takes its controller from here.
    /// </summary>
    internal static CameraController building { get; private set; }

    public Player player => m_player;

    private void Awake()
    {
        building = this;
        modules = new CameraModule[]
        {
            new FollowModule(camLimiter, cameraHeight, panoramaPosition),
            new DragModule(),
            new CinematicModule(),
        };
        building = null;
    }

    private void Start()
    {
        foreach (var module in modules)
            module.Start();
    }

    private void Update()
    {
        bool cinematic = GetModule<CinematicModule>().isOnCinematic;
        foreach (var module in modules)
            if (!cinematic || module is CinematicModule)
                module.Update();
    }

    public T GetModule<T>() where T : CameraModule => modules.OfType<T>().FirstOrDefault();
}
