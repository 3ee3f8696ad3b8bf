/*
 * Lists every language from LocalizationService as a button, sorted by name, after clearing
 * whatever children the container held. Pressing a button switches the service's language, stores
 * the name in GamePlayerSettings and recolors all buttons so the current language stands out. The
 * buttons array built in Start is what the recoloring walks.
 */
using System;
using System.Linq;
using Zenject;

using Renbevan.LocalizationTool;
using Sirenix.OdinInspector;
using Services;

using Object = UnityEngine.Object;
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class LanguagesMenu : SimpleMenu<LanguagesMenu>
{
    public Color currentLanguageColor;
    public Color defaultColor;

    [Space]
    public Transform languagesContainer;
    public Button languageButtonPrefab;

    [Space]
    public Button okButton;

    private Button[] buttons;

    private void Start()
    {
        okButton.onClick.AddListener(Close);

        var container = languagesContainer;

        // Iterates from the last child so indices stay valid while children are destroyed.
        for (var i = container.childCount - 1; i >= 0; i--)
            Destroy(container.GetChild(i).gameObject);

        var languages = LocalizationService.instance.GetAllLanguages()
            .Select(language => language.name)
            .OrderBy(s => s)
            .ToArray();

        buttons = new Button[languages.Length];

        for (var i = 0; i < languages.Length; i++)
        {
            // A fresh local per iteration, so each listener captures its own name rather than the
            // shared loop counter.
            var languageName = languages[i];

            var languageButton = buttons[i] = Instantiate(languageButtonPrefab, container, false);
            languageButton.GetComponentInChildren<TextMeshProUGUI>().text = languageName;

            languageButton.onClick.AddListener(() => { SetLanguage(languageName);
 });
        }

        UpdateCurrentLanguageTextColor();
    }

    private void UpdateCurrentLanguageTextColor()
    {
        var language = LocalizationService.instance.currentLanguage;

        foreach (var button in buttons)
        {
            var tmPro = button.GetComponentInChildren<TextMeshProUGUI>();
            // Matches on the button text equalling the language name; other buttons use defaultColor.
            tmPro.color = tmPro.text == language.name
                ? currentLanguageColor
                : defaultColor;
        }
    }

    private void SetLanguage(string languageName)
    {
        LocalizationService.instance.SetCurrentLanguageByLanguageName(languageName);
        // Stores the chosen name in the player settings after the service has switched to it.
        GamePlayerSettings.language.Value = languageName;
        UpdateCurrentLanguageTextColor();
    }
}
