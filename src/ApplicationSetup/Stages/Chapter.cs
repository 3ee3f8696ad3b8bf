using System.Linq;
using AudioSystemV2;
using Renbevan.LocalizationTool;
using UnityEngine;

namespace ApplicationSetup.Stages
{
    /// <summary>
    /// A chapter: its story stages, the hardcore stages opened by finding all its clues, its music
    /// and, for a paid chapter, its price in coins.
    /// </summary>
    [CreateAssetMenu(menuName = "Stages/Chapter")]
    public class Chapter : ScriptableObject
    {
        public int index;
        [SerializeField] private LocalizedString m_title;
        [SerializeField] private LocalizedString m_indexName;
        public Sprite thumbnailImage;
        public ScriptableAudioV2 music;
        [Tooltip("Coins to unlock; 0 is free")]
        public int price;

        public Stage[] stages = new Stage[0];
        public HardcoreStage[] hardcoreStages = new HardcoreStage[0];

        public string title => m_title.ToString();

        public string indexName => m_indexName.ToString();

        public bool HasPlayerPurchaced(Inventory inventory)
        {
            return price <= 0 || inventory.purchacedChapter.Contains(index);
        }

        /// <summary>
        /// The first chapter is always open; any other opens once every stage of the previous one
        /// is completed.
        /// </summary>
        public bool HasPlayerUnlocked(AllStages allStages, Inventory inventory)
        {
            return index == 0 || allStages[index - 1].stages.All(stage => stage.IsCompleted(inventory));
        }
    }
}
