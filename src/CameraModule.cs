using UnityEngine;

/// <summary>
/// A part of the camera's behaviour, driven by its CameraController; everything it reaches is
/// there already while the module is being built.
/// </summary>
public abstract class CameraModule
{
    private readonly CameraController controller;

    protected CameraModule()
    {
        controller = CameraController.building;
    }

    protected Camera camera => controller.GetComponent<Camera>();
    protected Transform transform => controller.transform;
    protected Player player => controller.player;
    protected CameraController.Setup setup => controller.setup;

    public T GetModule<T>() where T : CameraModule => controller.GetModule<T>();

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
    }
}
