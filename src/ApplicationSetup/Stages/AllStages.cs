using UnityEngine;

namespace ApplicationSetup.Stages
{
    /// <summary>
    /// Every chapter of story mode, in order (chapters[i].index == i).
    /// </summary>
    [CreateAssetMenu(menuName = "Stages/All Stages")]
    public class AllStages : ScriptableObject
    {
        public Chapter[] chapters = new Chapter[0];

        public Chapter this[int index] => chapters[index];

        public int Count => chapters.Length;
    }
}
