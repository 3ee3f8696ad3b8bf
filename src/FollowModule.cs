/*
 * Camera module that eases the camera toward a target point every frame with SmoothDamp. In Auto
 * mode the target follows the player: it centres on the walk path while the player walks, and
 * recentres once the player leaves a central viewport area. A drag switches to Manual, and two
 * ended player turns switch back to Auto. Panorama mode replaces the target with a fixed position,
 * and the camera's height sets currentPanoramaPercent.
 */
using System;
using Sirenix.OdinInspector;
using System.Linq;
using Extensions;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FollowModule : CameraModule {
    /// <summary>
    /// Viewport margins: the player is inside bounds only strictly between 0.3 and 0.7 horizontally
    /// and between 0.4 and 0.6 vertically.
    /// </summary>
    private readonly Vector2 cameraBounds = new Vector2(.3f, .4f);

    private BoxCollider camLimiter;
    public bool dontFollowPlayer;
    [ShowInInspector]
    private Vector3 lastNotFollowingPoint;
    [ShowInInspector]
    private Vector3 targetPointToMove;
    [ShowInInspector]
    private Vector3 panoramaPosition;

    /// <summary>
    /// While true, Auto mode leaves the target untouched until the player is within bounds or near
    /// a viewport edge.
    /// </summary>
    public bool dontClampUntilPlayerCentralizeSelf = true;
    private Vector3 clampSmoothDampVel;
    private readonly float cameraHeight;
    private bool internalIsPanoramaMode;

    private Vector3[] playerLastMovementPath;
    private int turnsWithoutPlayerMoveCamera;

    [ShowInInspector]
    public float currentPanoramaPercent { get; private set; }

    [ShowInInspector]
    public bool isOnPanoramaMode => currentPanoramaPercent > 0.01f;

    public FollowMode followMode { get; private set; }
    private IObservable<bool> panoramaStateChangeStream;
    
    public FollowModule(BoxCollider camLimiter, float cameraHeight, Vector3 panoramaPosition) {
        this.camLimiter = camLimiter;
        this.panoramaPosition = panoramaPosition;
        this.cameraHeight = cameraHeight;
        // Starting at 1 makes isOnPanoramaMode true until the first UpdateFollowTarget recomputes
        // it from the camera height.
        currentPanoramaPercent = 1f;
        camera.OnEnableAsObservable().Subscribe(_ => {
            targetPointToMove = transform.position;
        }).AddTo(camera);
    }

    public override void Start() {
        player.OnBeginMove += data => {
            playerLastMovementPath = data.fullMovementPath;
        };

        lastNotFollowingPoint = camera.transform.position;

        CentralizePlayer();
        
        var dragModule = GetModule<DragModule>();
        dragModule.OnDragBegin += delegate {
                                       turnsWithoutPlayerMoveCamera = 0;
                                       followMode = FollowMode.Manual;
                                   };
        
        player.OnEndTurn += () => {
                                turnsWithoutPlayerMoveCamera++;
                                // Two ended turns are needed after a drag, for example drag, then
                                // end turn (count 1), then end turn (count 2, back to Auto); a new
                                // drag resets the count.
                                if (turnsWithoutPlayerMoveCamera >= 2 && followMode == FollowMode.Manual) {
                                    followMode = FollowMode.Auto;
                                }
                            };
    }

    public override void Update() {
        if (followMode == FollowMode.Auto) {
            if (dontClampUntilPlayerCentralizeSelf) {
                if (IsPlayerInsideCameraBounds()) {
                    dontClampUntilPlayerCentralizeSelf = false;
                } else {
                    // Maps the flipped viewport point from 0..1 to -1..1 around the centre; for
                    // example, viewport x 0.02 flips to 0.98, and (0.98 - 0.5) * 2 = 0.96, which
                    // is above 0.9, so the player counts as near an edge.
                    var playerPointInBounds = (GetPlayerPointInBounds() - Vector2.one / 2f) * 2f;
                    var absPlayerPoint = playerPointInBounds.Abs();
                    if ((absPlayerPoint.x > 0.9f) || (absPlayerPoint.y > 0.9f)) {
                        dontClampUntilPlayerCentralizeSelf = false;
                    }
                }
            } else if(player.state == PlayerState.Walking)
                ProcessPlayerWalkFollowBehaviour();
            else if (!IsPlayerInsideCameraBounds())
                CentralizePlayer();
        } else {
            // Outside panorama, Manual keeps the target at the camera's own spot at normal height,
            // so the camera only eases vertically and into the limiter box.
            if (!isOnPanoramaMode && !internalIsPanoramaMode) {
                targetPointToMove = camera.transform.position.WithY(cameraHeight);
            }
        }

        UpdateFollowTarget();
    }

    private void ProcessPlayerWalkFollowBehaviour() {
        if (playerLastMovementPath == null || playerLastMovementPath.Length == 1) {
            return;
        }
        // Aims at the midpoint between the player's position and the path's end; for example, a
        // player at x 0 heading to x 4 centres on x 2.
        Vector3 centerAB = (player.position + playerLastMovementPath.Last()) / 2f;
        targetPointToMove = GetCameraPointToCentralize(centerAB);
        targetPointToMove.y = cameraHeight;
        DebugExtension.DebugWireSphere(targetPointToMove, Color.magenta, 1f);
        DebugExtension.DebugWireSphere(centerAB, Color.magenta, 1f);
    }

    public void CentralizePlayer() {
        targetPointToMove = ClampInsideCameraBounds(GetCameraPointToCentralize(player.position));
        targetPointToMove.y = cameraHeight;
    }

    public bool IsPlayerInsideCameraBounds() {
        Vector2 playerPointInBounds = camera.WorldToViewportPoint(player.transform.position);

        var cameraBoundsX = cameraBounds.x;
        var cameraBoundsY = cameraBounds.y;

        if (playerPointInBounds.x <= cameraBoundsX) {
            return false;
        }

        if (playerPointInBounds.x >= (1f - cameraBoundsX)) {
            return false;
        }

        if (playerPointInBounds.y <= cameraBoundsY) {
            return false;
        }

        if (playerPointInBounds.y >= (1f - cameraBoundsY)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// [0..1]
    /// </summary>
    private Vector2 GetPlayerPointInBounds() {
        // Flips both axes, so 0 marks the right or top edge; the flip keeps the distance from the
        // centre that Update measures.
        return Vector3.one - camera.WorldToViewportPoint(player.transform.position);
    }

    public Vector3 GetCameraPointToCentralize(Vector3 targetPointToCentralize) {
        // Finds the world point at screen centre at the target's distance from the camera, then
        // shifts the camera by the gap to it; y is zeroed so only x and z move.
        var viewportCenterWorldPoint = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f,
                                                                               Vector3.Distance(targetPointToCentralize,
                                                                                                camera.transform.position)));
        var cameraTarget = targetPointToCentralize - viewportCenterWorldPoint;
        cameraTarget.y = 0;

        var pointInNextFrame = camera.transform.position + cameraTarget;

        return pointInNextFrame;
    }

    public void UpdateFollowTarget() {
        Vector3 target = camera.transform.position;

        if (followMode == FollowMode.Auto) {
            if (!setup.followPlayer) {
                target = internalIsPanoramaMode ? panoramaPosition : lastNotFollowingPoint;
            }
            else if (dontFollowPlayer) {
                // The resting point is refreshed only outside panorama, so leaving panorama
                // returns the camera to where it was before.
                if (!isOnPanoramaMode) {
                    lastNotFollowingPoint = camera.transform.position;
                }

                target = internalIsPanoramaMode ? panoramaPosition : lastNotFollowingPoint;
            }
            else if (internalIsPanoramaMode) {
                target = panoramaPosition;
            } else if (isOnPanoramaMode) {
                target = targetPointToMove.WithY(cameraHeight);
            }
            else {
                target = ClampInsideCameraBounds(targetPointToMove.WithY(cameraHeight));
            }
        } else if (followMode == FollowMode.Manual) {
            if (internalIsPanoramaMode) {
                target = panoramaPosition;
            } else if (isOnPanoramaMode) {
                target = targetPointToMove.WithY(cameraHeight);
            }else {
                target = ClampInsideCameraBounds(targetPointToMove.WithY(cameraHeight));
            }
        }

        camera.transform.position = Vector3.SmoothDamp(camera.transform.position, target, ref clampSmoothDampVel, 0.5f);

        // Fraction of the way from normal height to panorama height; for example, heights 10 and
        // 30 with the camera at 15 give 0.25.
        currentPanoramaPercent =
                Mathf.Clamp01(Mathf.InverseLerp(cameraHeight, panoramaPosition.y, camera.transform.position.y));
    }

    public void ClampCamera() {
        camera.transform.position = ClampInsideCameraBounds(camera.transform.position);
    }

    public Vector3 ClampInsideCameraBounds(Vector3 curPos) {
        if (camLimiter == null) {
            return curPos;
        }
        var viewArea = (camLimiter.bounds.min, camLimiter.bounds.max);

        var camDistance = cameraHeight;

        // Size of view due cutted.
        var cameraSizeY = 2f * camDistance *
             Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // The visible height is 2 * h * tan(fov / 2); for example, height 10 and a 60 degree field
        // of view give about 11.55, which is multiplied by the aspect to get the width.
        var cameraSizeX = cameraSizeY * camera.aspect;
        var halfCameraSizeX = cameraSizeX / 2f;

        var min = viewArea.min;
        var max = viewArea.max;
        // x keeps half the view width from each side, while z keeps a full view height from the
        // minimum and none from the maximum; for example, a box x from 0 to 20 with width 8 allows
        // x from 4 to 16.
        return new Vector3(Mathf.Clamp(curPos.x, min.x + halfCameraSizeX, max.x - halfCameraSizeX),
                           curPos.y, Mathf.Clamp(curPos.z, min.z + cameraSizeY, max.z));
    }

    public void SetPanoramaMode(bool panoramaState) {
        internalIsPanoramaMode = panoramaState;
    }

    public enum FollowMode {
        Auto,
        Manual
    }

    public IObservable<bool> OnPanoramaStateChangeAsObservable() {
        // Created once and cached, so all callers share one stream; it emits the current
        // isOnPanoramaMode and then each change, checked every frame.
        return panoramaStateChangeStream ??
               (panoramaStateChangeStream = this.ObserveEveryValueChanged(a => a.isOnPanoramaMode));
    }
}
