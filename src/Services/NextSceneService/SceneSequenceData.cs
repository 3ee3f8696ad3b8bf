/*
 * Editor-created asset holding two ordered scene lists, one for history mode and one for hardcore
 * mode, that NextLevelService walks to find the next scene.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Services.NextSceneService
{
    [CreateAssetMenu(fileName = "SceneSequence", menuName = "Until Dead/Scene Sequence")]
    public class SceneSequenceData : ScriptableObject
    {
        [CustomContextMenu("Add Selected", "AddSelected_HistoryMode")]
        [ListDrawerSettings(NumberOfItemsPerPage = 8)]
        public List<SceneHolder> historyModeSequence;

        [CustomContextMenu("Add Selected", "AddSelected_Hardcore")]
        [ListDrawerSettings(NumberOfItemsPerPage = 8)]
        public List<SceneHolder> hardcoreModeSequence;
    }
}
