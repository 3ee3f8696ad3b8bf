using System;
using HardcoreMode;

namespace ApplicationSetup.Stages
{
    /// <summary>
    /// A hardcore stage: its scene and its challenge.
    /// </summary>
    [Serializable]
    public class HardcoreStage
    {
        public int buildIndex;
        public HardcoreChallengeData challengeData;

        /// <summary>
        /// The saved best score of this stage, or null when it was never completed.
        /// </summary>
        public HardcoreScoreData? GetScoreData(Inventory inventory)
        {
            foreach (var data in inventory.hardcoreStageData)
            {
                if (data.levelBuildIndex == buildIndex)
                    return data;
            }

            return null;
        }

        public bool IsCompleted(Inventory inventory) => GetScoreData(inventory) != null;
    }
}
