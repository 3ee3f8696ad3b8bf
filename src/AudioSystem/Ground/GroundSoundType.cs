/*
 * Ground surface kinds for sounds; Default is zero, the enum default.
 */
using UnityEngine;

namespace AudioSystem.Ground
{
    public enum GroundSoundType
    {
        Default,
        Grass,
        Metal,
        Concrete
    }
}
