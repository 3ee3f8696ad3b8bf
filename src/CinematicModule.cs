using UnityEngine;

/// <summary>
/// A close-up on a target, used for the second kill of a double kill: while it lasts, the camera
/// eases down towards the target, then the other modules take it back.
/// </summary>
public class CinematicModule : CameraModule
{
    private const float closeUpHeight = 4f;

    private Transform target;
    private Vector3 velocity;

    public bool isOnCinematic => target != null;

    public void BeginCinematic(Transform target)
    {
        this.target = target;
    }

    public void EndCinematicCamera()
    {
        target = null;
    }

    public override void Update()
    {
        if (target == null)
            return;

        var closeUp = target.position + Vector3.up * closeUpHeight;
        transform.position = Vector3.SmoothDamp(transform.position, closeUp, ref velocity, 0.3f);
    }
}
