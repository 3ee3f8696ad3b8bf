/*
 * Unity layer indices as constants; a layer mask needs a shift, so 1 << Layers.tile gives 512.
 */
using UnityEngine;

public static class Layers
{
    public const int groundSound = 15;
    public const int cameraWall = 13;
    public const int wall = 12;
    public const int tile = 9;
    public const int zombie = 11;
    public const int player = 8;
    public const int human = 14;
    public const int interactable = 10;
}
