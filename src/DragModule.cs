using System;
using UnityEngine;

/// <summary>
/// Lets the player drag the camera across the ground when the stage allows it. A drag starts
/// from a press off the player's tile and moves the camera with the finger, while the player is idle
/// (not while the press is pushing a box or aiming).
/// </summary>
public class DragModule : CameraModule
{
    private const float dragThresholdPixels = 20f;

    private Vector3? pressPosition;
    private Vector3 lastPosition;
    private bool isDragging;

    public event Action OnDragBegin;

    public override void Update()
    {
        if (!setup.playerCanMoveCamera || !player.enabled || player.state != PlayerState.Idle)
        {
            pressPosition = null;
            isDragging = false;
            return;
        }

        var mouse = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            var pressedTile = Tile.FromScreenPoint(mouse);
            pressPosition = pressedTile != null && pressedTile == player.GetTile() ? (Vector3?)null : mouse;
            lastPosition = mouse;
            isDragging = false;
        }
        else if (Input.GetMouseButton(0) && pressPosition.HasValue)
        {
            if (!isDragging && Vector3.Distance(mouse, pressPosition.Value) >= dragThresholdPixels)
            {
                isDragging = true;
                OnDragBegin?.Invoke();
            }

            if (isDragging)
                transform.position += GroundPoint(lastPosition) - GroundPoint(mouse);
            lastPosition = mouse;
        }
        else
        {
            pressPosition = null;
            isDragging = false;
        }
    }

    private Vector3 GroundPoint(Vector3 screenPosition)
    {
        var ray = camera.ScreenPointToRay(screenPosition);
        float distance = ray.direction.y != 0f ? -ray.origin.y / ray.direction.y : 0f;
        var point = ray.origin + ray.direction * distance;
        point.y = 0f;
        return point;
    }
}
