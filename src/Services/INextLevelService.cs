/*
 * Maps a current scene index to the next one for each mode.
 */
using UnityEngine;

namespace Services
{
    public interface INextLevelService
    {
        int NextScene_HystoryMode(int currentScene);
        int NextScene_HarcoreMode(int currentScene);
    }
}
