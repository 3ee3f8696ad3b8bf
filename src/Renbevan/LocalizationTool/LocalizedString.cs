using System;

namespace Renbevan.LocalizationTool
{
    /// <summary>
    /// A serialized localization key; its text is looked up anew each time it is written out.
    /// </summary>
    [Serializable]
    public class LocalizedString
    {
        public string key;

        public override string ToString() => LocalizationService.GetString(key);
    }
}
