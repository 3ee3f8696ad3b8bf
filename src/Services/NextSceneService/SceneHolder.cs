using System;
using UnityEngine;

namespace Services.NextSceneService
{
    /// <summary>
    /// Objeto que armazena informações necessárias para gerenciar a ordem
    /// de cenas, necessario pois os valores não podem ser facilmente recuperados
    /// </summary>
    [Serializable]
    public class SceneHolder : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Stored with the scene path because these values are not easily recovered at runtime.
        /// </summary>
        public string scenePath;
        public int buildIndex;

        bool isDirty;

        SceneHolder()
        {

        }

        void OnPropertyChanged_SceneAsset()
        {
            isDirty = true;
        }

        public void UpdateValues()
        {
        }

        /// <summary>
        /// Recomputes cached values only when flagged dirty, so serialization doesn't redo the work
        /// on every pass.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            if (!isDirty)
                return;

            isDirty = false;
            UpdateValues();
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
        }
    }
}
