/*
 * String keys for named sounds; they are compared as written, so spaces and wording must match
 * exactly.
 */
using UnityEngine;

namespace AudioSystem
{
    public static class AudioSystemKeys
    {
        public const string disableControlPanel = "desligar painel industria";
        public const string moveBox = "move box";
        public const string openDoor = "open door";
        public const string levelStart = "level start";
    }
}
