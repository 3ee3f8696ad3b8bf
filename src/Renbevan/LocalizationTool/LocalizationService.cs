using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Renbevan.LocalizationTool
{
    /// <summary>
    /// Key to text lookup for the current language, with the default (first) language as fallback.
    /// The tables live in Resources/LocalizationService; the language chosen in the settings is
    /// restored on first use, else the system's.
    /// </summary>
    public class LocalizationService : ScriptableObject
    {
        [SerializeField] private LanguageTable[] languages = new LanguageTable[0];

        private LanguageTable m_currentLanguage;

        private static LocalizationService m_instance;

        public static LocalizationService instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = Resources.Load<LocalizationService>("LocalizationService");
                    string saved = GamePlayerSettings.language.Value;
                    m_instance.m_currentLanguage = m_instance.FindLanguage(string.IsNullOrEmpty(saved) ? PlayerData.language.ToString() : saved)
                                                   ?? m_instance.defaultLanguage;
                }

                return m_instance;
            }
        }

        public event Action<Language> OnCurrentLanguageChange;

        public LanguageTable defaultLanguage => languages[0];

        public LanguageTable currentLanguage => m_currentLanguage;

        public IEnumerable<LanguageTable> GetAllLanguages() => languages;

        public void SetCurrentLanguageByLanguageName(string name)
        {
            var language = FindLanguage(name);
            if (language == null)
            {
                Debug.LogErrorFormat("Language \"{0}\" not found", name);
                return;
            }

            m_currentLanguage = language;
            Enum.TryParse(language.name, out Language value);
            OnCurrentLanguageChange?.Invoke(value);
        }

        /// <summary>
        /// A key missing from the current language falls back to the default one, then to the key itself.
        /// </summary>
        public static string GetString(string key)
        {
            var service = instance;
            return service.currentLanguage.Find(key) ?? service.defaultLanguage.Find(key) ?? key;
        }

        private LanguageTable FindLanguage(string name) => languages.FirstOrDefault(l => l.name == name);
    }

    /// <summary>
    /// One language: its display name and its phrases.
    /// </summary>
    [Serializable]
    public class LanguageTable
    {
        public string name;
        public Phrase[] phases = new Phrase[0];

        public string Find(string key) => phases.FirstOrDefault(p => p.key == key)?.text;
    }

    [Serializable]
    public class Phrase
    {
        public string key;
        public string text;
    }
}
