using Renbevan.LocalizationTool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Menus.MainMenu
{
    /// <summary>
    /// The news of this build's version; its badge counts one until the menu has been opened in
    /// this version.
    /// </summary>
    public class WhatIsNewMenu : SimpleMenu<WhatIsNewMenu>
    {
        const string SEEN_VERSION_KEY = "whatIsNew.seenVersion";

        [SerializeField] private TextMeshProUGUI newsText;
        [SerializeField] private Button closeButton;

        private static string buildVersion => Resources.Load<BuildInfo>("BuildInfo").bundleVersion;

        public static int NotificationCounter()
        {
            return PlayerPrefs.GetString(SEEN_VERSION_KEY, "") == buildVersion ? 0 : 1;
        }

        private void Start()
        {
            newsText.text = LocalizationService.GetString("What Is New/body");
            closeButton.onClick.AddListener(Close);
            PlayerPrefs.SetString(SEEN_VERSION_KEY, buildVersion);
        }
    }
}
