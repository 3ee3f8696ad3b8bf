/*
 * Maps a scene build index to the next one in the history or hardcore sequence of
 * SceneSequenceData. It scans the list for the first entry with that index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Services.NextSceneService
{
    public class NextLevelService : INextLevelService
    {
        private readonly SceneSequenceData sequenceData;

        public NextLevelService(SceneSequenceData sequenceData)
        {
            this.sequenceData = sequenceData;
        }

        public int NextScene_HystoryMode(int currentScene)
        {
            return Internal_NextScene(currentScene, sequenceData.historyModeSequence);
        }

        public int NextScene_HarcoreMode(int currentScene)
        {
            return Internal_NextScene(currentScene, sequenceData.hardcoreModeSequence);
        }

        private static int Internal_NextScene(int currentScene, IList<SceneHolder> sequence)
        {
            for (int index = 0; index < sequence.Count; index++)
            {
                if (currentScene == sequence[index].buildIndex)
                {
                    // Past the last entry, the result is build index 2, the same value used below
                    // when the index is absent from the sequence.
                    if (index + 1 >= sequence.Count)
                        return 2;

                    return sequence[index + 1].buildIndex;
                }
            }

            Debug.LogErrorFormat("Não foi possivel achar proxima cena para build index\"{0}\", enviando para menu principal", currentScene);
            return 2;
        }
    }
}
