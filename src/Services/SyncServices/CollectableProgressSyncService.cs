/*
 * Keeps the CollectableProgress key list in step between legacy PlayerPrefs, a local text file and
 * the cloud save. Initialize loads from the first of these sources that has data, in that order.
 * When none has data and the cloud is not ready, it defers the cloud load to the cloud's
 * initialisation event. The PlayerPrefs load and a non-empty cloud load write back through Save,
 * which stores the list in both the cloud and the file. Save also runs on each progress report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SdkIntegration.CloudSave;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Zenject;

namespace Services.SyncServices
{
    public class CollectableProgressSyncService : IInitializable, ISyncService
    {
        private readonly ICloudSave cloudSave;
        private readonly CollectableProgress collectableProgress;

        public CollectableProgressSyncService(ICloudSave cloudSave, CollectableProgress collectableProgress)
        {
            this.cloudSave = cloudSave;
            this.collectableProgress = collectableProgress;
        }

        public const string SAVE_SLOT = "collectableProgress";
        /// <summary>
        /// Keys are joined by '|' in this file, so a key must not contain '|' to survive a reload.
        /// </summary>
        public static readonly string LOCAL_SAVE_PATH = Path.Combine(Application.persistentDataPath, SAVE_SLOT) + ".txt";

        public bool hasInitialized { get; private set; }

        public void Initialize()
        {
            if (LoadFromPlayerPrefs())
            {
                hasInitialized = true;
            }
            else if (LoadFromLocal())
            {
                hasInitialized = true;
            }
            else if (cloudSave.IsInitialised())
            {
                // Reached only when there is no PlayerPrefs key and no local file.
                LoadFromServer();
                hasInitialized = true;
            }
            else
            {
                // O CloudSave não esta pronto para ser utilizado, necessario aguardar inicialização e iniciar o item
                cloudSave.KeyValueStoreDidInitialiseEvent
                         += (sucess) =>
                            {
                                if(sucess)
                                    LoadFromServer();
                                else
                                    Debug.LogError("Erro ao inicializar cloud save");

                                hasInitialized = true;
                            };
            }

            MigrateLegacyKeys();

            collectableProgress.OnProgressReported += _ => Save();
        }

        public bool LoadFromPlayerPrefs()
        {
            if (!PlayerPrefs.HasKey(SAVE_SLOT))
                return false;

            var rawValue = PlayerPrefs.GetString(SAVE_SLOT);

            // Contem dados de progresso da versao antiga, carregar como nova versão e redeclarar save
            collectableProgress.keyList = rawValue.Split('|').ToList();

            //Deleta chave alterada
            PlayerPrefs.DeleteKey(SAVE_SLOT);
            Debug.Log("CollectableSyncService: Loaded from PlayerPrefs");

            // Saving right after the delete moves the data to the file and the cloud, so the next
            // start takes the local-file branch.
            Save();
            return true;
        }


        /// <summary>
        /// Save stored locally
        /// </summary>
        /// <returns></returns>
        public bool LoadFromLocal()
        {
            if (File.Exists(LOCAL_SAVE_PATH))
            {
                var rawValue = File.ReadAllText(LOCAL_SAVE_PATH);
                collectableProgress.keyList = rawValue.Split('|').ToList();

                Debug.Log("CollectableSyncService: Loaded from Local");

                return true;
            }

            return false;
        }
        
        public void LoadFromServer()
        {
            IList listReturned;

            try
            {
                listReturned = cloudSave.GetList(SAVE_SLOT);
            }
            catch (InvalidCastException)
            {
                var rawValue = cloudSave.GetString(SAVE_SLOT);
                
                //Com base no save antigo, carrega a lista de progresso em cloud
                listReturned = JsonUtility.FromJson<CollectableProgress>(rawValue).keyList;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                // Any other failure is logged, and the empty list then fails the check below, so
                // the current progress is left untouched.
                listReturned = new List<string>();
            }

            // A null or empty cloud list never overwrites what was already loaded.
            if(listReturned != null && listReturned.Count > 0)
            {
                collectableProgress.keyList = listReturned.Cast<string>().ToList();
                Debug.Log("CollectableSyncService: Loaded from server");
                Save();
            }
        }

        /// <summary>
        /// The clue keys of the oldest saves join the progress read at start, and it is saved.
        /// </summary>
        private void MigrateLegacyKeys()
        {
            if (!CollectableMigration.RequireMigration())
                return;

            CollectableMigration.Migrate(collectableProgress);
            Save();
        }

        public void Save()
        {
            // Both stores get the full list on every save.
            cloudSave.SetList(SAVE_SLOT, collectableProgress.keyList);

            //Save partially local
            string rawValue = string.Join("|", collectableProgress.keyList.ToArray());
            File.WriteAllText(LOCAL_SAVE_PATH, rawValue);
        }

    }
}
