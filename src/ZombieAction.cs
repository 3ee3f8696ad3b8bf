/*
 * Describes one scripted zombie step: sleep, move a number of tiles, or turn. In the inspector,
 * Odin's ShowIf shows only the field that matches actionType. AngleToDir and AngleToEuler reduce
 * angleToTurn to one of three rotations, and the static factories build actions, mostly wrapped in
 * single-element arrays.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class ZombieAction
{
    public enum ActionType
    {
        Sleep,
        Move,
        Turn,
    }

    public enum RotateDirection
    {
        Right,
        Left,
        _180
    }

    public ActionType actionType;

    [Header("Move"), ShowIf("actionType", ActionType.Move)]
    public int tilesToMove;
    [Header("Turn"), ShowIf("actionType", ActionType.Turn)]
    public float angleToTurn;
    [Header("Sleep"), ShowIf("actionType", ActionType.Sleep)]
    public float sleepSeconds;

    public RotateDirection AngleToDir()
    {
        // Any magnitude above 90 counts as a half turn. For example, -135 gives _180, 45 gives
        // Right, exactly 90 and -90 give Right and Left, and 0 falls through to Left.
        if (Mathf.Abs(angleToTurn) > 90)
            return RotateDirection._180;

        if (angleToTurn > 0)
            return RotateDirection.Right;

        return RotateDirection.Left;
    }

    public Vector3 AngleToEuler()
    {
        switch (AngleToDir())
        {
            case RotateDirection.Right:
                return new Vector3(0, 90, 0);
            case RotateDirection.Left:
                return new Vector3(0, -90, 0);
            case RotateDirection._180:
                return new Vector3(0, 180, 0);
        }

        // Only enum values outside the three handled cases reach this throw, and AngleToDir never
        // returns such a value.
        throw new ArgumentOutOfRangeException();
    }

    public static ZombieAction[] Walk(int tiles = 1)
    {
        return new[]
        {
            new ZombieAction
            {
                tilesToMove = tiles,
                actionType = ActionType.Move,
            },
        };
    }

    public static ZombieAction[] Rotate(RotateDirection direction)
    {
        // Turns a direction into a signed angle, so Left produces a Turn with angleToTurn -90,
        // which AngleToDir maps back to Left.
        var angle = direction switch
        {
            RotateDirection.Right => 90,
            RotateDirection.Left => -90,
            RotateDirection._180 => 180,
            _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null),
        };

        return Rotate(angle);
    }

    public static ZombieAction[] Rotate(int angle)
    {
        return new[]
        {
            new ZombieAction
            {
                actionType = ActionType.Turn,
                angleToTurn = angle
            },
        };
    }

    /// <summary>
    /// Unlike Walk and Rotate, this returns a bare action rather than an array.
    /// </summary>
    public static ZombieAction Sleep(float sleepSeconds)
    {
        return new ZombieAction
        {
            actionType = ActionType.Sleep,
            sleepSeconds = sleepSeconds,
        };
    }
}
