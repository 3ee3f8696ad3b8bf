using UnityEngine;

namespace Services
{
    /// <summary>
    /// All possible reasons for quiting a scene
    /// </summary>
    public enum QuitReason
    {
        /// <summary>
        /// None is the default value, meaning no quit reason was recorded.
        /// </summary>
        None,
        /// <summary>
        /// Quit from pause menu
        /// </summary>
        Quit,
        /// <summary>
        /// When game ends and continue is pressed
        /// </summary>
        Continue
    }
}
