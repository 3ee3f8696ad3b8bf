/*
 * Supplies the game's Inventory, either from a static cache or by deserialising the JSON saved in
 * PlayerPrefs under the key "inventory". The getter is marked obsolete as an error, so any call to
 * it fails to compile.
 */
using System;
using UnityEngine;
using Sirenix.Utilities;

namespace SdkIntegration
{
    public static class Dependency
    {
        private static Inventory inventory;

        [Obsolete("", true)]
        public static Inventory GetInventory()
        {
            if (inventory != null)
                return inventory;

            // When no saved entry exists, a new auto-saving inventory is returned on every call;
            // only a loaded inventory is stored in the static field.
            if (!PlayerPrefs.HasKey("inventory"))
            {
                return new Inventory("inventory", true);
            }


            var inventoryAsString = PlayerPrefs.GetString("inventory");
            var loadedInventory = JsonUtility.FromJson<Inventory>(inventoryAsString);
            // autoSave is forced on after deserialising, whatever the JSON held.
            loadedInventory.autoSave = true;
            inventory = loadedInventory;
            return loadedInventory;
        }

        private static Inventory CreateTestInventory()
        {
            // Builds an inventory with both tutorials flagged done, the pistol owned, autosave
            // off, and bullets, money and life each set to 9999.
            return new Inventory("bla", true)
            {
                tutorialMenuNavigation = true,
                tutorialGameMechanics = true,
                gotPistol = true,
                autoSave = false,
                bullets = 9999,
                money = 9999,
                life = 9999,
            };
        }
    }
}
