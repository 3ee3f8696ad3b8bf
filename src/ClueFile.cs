/*
 * Asset holding a clue's image and two localization keys, chosen in the editor from the default
 * language's key list. Each read of titleText or bodyText looks the key up again through the
 * localization service.
 */
using System.Linq;
using Renbevan.LocalizationTool;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu]
public class ClueFile : ScriptableObject {
    [SerializeField, ValueDropdown("GetKeys")]
    private string titleKey;
    [SerializeField, ValueDropdown("GetKeys")]
    private string bodyKey;

    [InlineEditor(InlineEditorModes.LargePreview)]
    [AssetList(Path = "Project/Textures/Clues")]
    public Sprite image;

    public string titleText => LocalizationService.GetString(titleKey);

    public string bodyText => LocalizationService.GetString(bodyKey);

    private string[] GetKeys() {
        return LocalizationService.instance.defaultLanguage.phases.Select(p => p.key).ToArray();
    }
}
