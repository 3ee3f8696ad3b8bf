// Stands in for Sirenix Odin Inspector: its attributes only steer the Unity editor's inspector, so here they
// are plain attributes that nothing reads. SerializedMonoBehaviour is a plain MonoBehaviour.
using System;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes { Small, Medium, Large, Gigantic }
    public enum InlineEditorModes { GUIOnly, GUIAndHeader, GUIAndPreview, SmallPreview, LargePreview, FullEditor }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public abstract class InspectorAttribute : Attribute { }

    public class TitleAttribute : InspectorAttribute
    {
        /// <summary>
        /// The title is dropped, as every constructor here drops its arguments, while Odin's
        /// TitleAttribute keeps it in its Title field.
        /// </summary>
        public TitleAttribute(string title) { }
    }

    public class FoldoutGroupAttribute : InspectorAttribute { public FoldoutGroupAttribute(string groupName) { } }
    public class ShowInInspectorAttribute : InspectorAttribute { }
    public class DisableInEditorModeAttribute : InspectorAttribute { }
    public class HideInEditorModeAttribute : InspectorAttribute { }
    public class ReadOnlyAttribute : InspectorAttribute { }
    public class RequiredAttribute : InspectorAttribute { }
    public class DrawWithUnityAttribute : InspectorAttribute { }

    public class ButtonAttribute : InspectorAttribute
    {
        public ButtonAttribute() { }
        public ButtonAttribute(ButtonSizes size) { }
        public ButtonAttribute(string name, ButtonSizes buttonSize) { }
    }

    public class ButtonGroupAttribute : InspectorAttribute
    {
        public ButtonGroupAttribute() { }
        public ButtonGroupAttribute(string group) { }
    }

    public class ShowIfAttribute : InspectorAttribute
    {
        public ShowIfAttribute(string condition) { }
        public ShowIfAttribute(string condition, bool animate) { }
        public ShowIfAttribute(string condition, object value) { }
    }

    public class HideIfAttribute : InspectorAttribute { public HideIfAttribute(string condition, bool animate) { } }
    public class EnableIfAttribute : InspectorAttribute { public EnableIfAttribute(string condition) { } }
    public class SuffixLabelAttribute : InspectorAttribute { public SuffixLabelAttribute(string label) { } }
    public class LabelTextAttribute : InspectorAttribute { public LabelTextAttribute(string text) { } }

    public class ListDrawerSettingsAttribute : InspectorAttribute
    {
        public bool Expanded { get; set; }
        public int NumberOfItemsPerPage { get; set; }
    }

    public class ValueDropdownAttribute : InspectorAttribute { public ValueDropdownAttribute(string memberName) { } }
    public class MinValueAttribute : InspectorAttribute { public MinValueAttribute(double minValue) { } }
    public class OnValueChangedAttribute : InspectorAttribute { public OnValueChangedAttribute(string methodName) { } }
    public class AssetListAttribute : InspectorAttribute { public string Path { get; set; } }

    public class InlineEditorAttribute : InspectorAttribute
    {
        public InlineEditorAttribute() { }
        public InlineEditorAttribute(InlineEditorModes inlineEditorMode) { }
    }

    public class CustomContextMenuAttribute : InspectorAttribute
    {
        public CustomContextMenuAttribute(string menuItem, string methodName) { }
    }

    public class ValidateInputAttribute : InspectorAttribute
    {
        public ValidateInputAttribute(string condition, string defaultMessage) { }
    }

    public class MinMaxSliderAttribute : InspectorAttribute
    {
        public MinMaxSliderAttribute(float minValue, float maxValue, bool showFields) { }
    }

    /// <summary>Odin serializes more field types on it; here it is a plain MonoBehaviour.</summary>
    public class SerializedMonoBehaviour : UnityEngine.MonoBehaviour { }

    /// <summary>The items a ValueDropdown offers in the editor.</summary>
    public class ValueDropdownList<T> { }
}
