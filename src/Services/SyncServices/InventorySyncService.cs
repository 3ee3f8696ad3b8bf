/*
 * Keeps the Inventory in step between legacy PlayerPrefs JSON, a local JSON file and a cloud save
 * string. Initialize loads from the first source that has data, and defers the cloud load to the
 * cloud's initialisation event when the cloud is not ready. It then hooks Inventory.OnSave, so
 * each inventory save writes the JSON to both the cloud and the file. Dispose removes that hook.
 */
using System;
using System.IO;
using SdkIntegration.CloudSave;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Zenject;

namespace Services.SyncServices
{
    /// <summary>
    /// Service to manage Inventory syncronization, first checking in local files and after in play games remote save
    /// </summary>
    public class InventorySyncService : ISyncService, IInitializable, IDisposable
    {
        public bool hasInitialized { get; private set; }

        private readonly Inventory inventory;
        private readonly ICloudSave cloudSave;

        public const string K_INVENTORY = "inventory";
        /// <summary>
        /// The same JSON goes to this file and to the cloud key, so either one can restore the
        /// other.
        /// </summary>
        public readonly string INVENTORY_LOCAL_SAVE_PATH = Path.Combine(Application.persistentDataPath, K_INVENTORY) + ".json";

        public InventorySyncService(Inventory inventory, ICloudSave cloudSave)
        {
            this.inventory = inventory;
            this.cloudSave = cloudSave;
        }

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
                LoadFromRemote();
                hasInitialized = true;
            }
            else
            {
                // O CloudSave não esta pronto para ser utilizado, necessario aguardar inicialização e iniciar o item
                cloudSave.KeyValueStoreDidInitialiseEvent
                         += (success) =>
                            {
                                if(success)
                                    LoadFromRemote();
                                else
                                    Debug.LogError("Erro ao inicializar CloudSave");

                                hasInitialized = true;
                            };
            }

            inventory.OnSave += Inventory_OnSave;
        }

        public void Dispose()
        {
            inventory.OnSave -= Inventory_OnSave;
        }

        public bool LoadFromPlayerPrefs()
        {
            if (!PlayerPrefs.HasKey(K_INVENTORY))
                return false;

            var rawValue = PlayerPrefs.GetString(K_INVENTORY);
            // A key holding an empty string is left in place and reported as not loaded, so
            // Initialize falls through to the file.
            if (!string.IsNullOrEmpty(rawValue))
            {
                // FromJsonOverwrite fills the existing Inventory object, so fields missing from
                // the JSON keep their current values.
                JsonUtility.FromJsonOverwrite(rawValue, inventory);

                //Deleta chave antiga
                PlayerPrefs.DeleteKey(K_INVENTORY);
                Debug.Log("InventorySyncService: Inventory loaded from PlayerPrefs");

                // Writes the migrated data to the file and the cloud right after the key is
                // deleted, so the next start reads the local file.
                Inventory_OnSave();
                return true;
            }

            return false;
        }

        public bool LoadFromLocal()
        {
            if (!File.Exists(INVENTORY_LOCAL_SAVE_PATH))
                return false;


            var rawValue = File.ReadAllText(INVENTORY_LOCAL_SAVE_PATH);
            // The file load does not write back, so the cloud keeps whatever it held until the
            // next inventory save.
            JsonUtility.FromJsonOverwrite(rawValue, inventory);

            Debug.Log("InventorySyncService: Inventory loaded from local files");
            return true;
        }

        public void LoadFromRemote()
        {
            string data = cloudSave.GetString(K_INVENTORY);

            // An empty cloud value leaves the inventory as it was and skips the save.
            if (!string.IsNullOrEmpty(data))
            {
                JsonUtility.FromJsonOverwrite(data, inventory);

                Debug.Log("InventorySyncService: Inventory loaded from local remote files");
                Inventory_OnSave();
            }
        }

        /// <summary>
        /// Called by Inventory.OnSave and by the loaders; it serialises the whole inventory each
        /// time.
        /// </summary>
        public void Inventory_OnSave()
        {
            string json = JsonUtility.ToJson(inventory);

            cloudSave.SetString(K_INVENTORY, json);
            File.WriteAllText(INVENTORY_LOCAL_SAVE_PATH, json);
            Debug.Log("Inventory Saved");
        }
    }
}
