using System;

namespace ApplicationSetup.Stages
{
    /// <summary>
    /// A story stage: its scene and its clue.
    /// </summary>
    [Serializable]
    public class Stage
    {
        public int buildIndex;
        public ClueFile clueFile;

        /// <summary>
        /// The saved score of this stage (its levelIndex is the build index), or an empty one.
        /// </summary>
        public StageScoreData GetScoreData(Inventory inventory)
        {
            foreach (var data in inventory.stageData)
            {
                if (data.levelIndex == buildIndex)
                    return data;
            }

            return StageScoreData.Empty(buildIndex);
        }

        public bool IsCompleted(Inventory inventory) => GetScoreData(inventory).finished;
    }
}
