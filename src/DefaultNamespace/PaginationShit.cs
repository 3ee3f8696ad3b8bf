/*
 * Shows a page indicator's on state by setting its Image's override sprite to the active sprite,
 * or clearing it so the Image's own sprite shows. OnValidate reapplies the serialized state in the
 * editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DefaultNamespace
{
    public class PaginationShit : MonoBehaviour
    {
        public Image graphic;

        [SerializeField]
        bool m_isOn;

        public Sprite activeSprite;

        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                m_isOn = value;
                SetState(value);
            }
        }

        void Reset()
        {
            graphic = GetComponent<Image>();
        }

        void OnValidate()
        {
            SetState(isOn);
        }

        void SetState(bool state)
        {
            if (graphic != null)
            {
                graphic.overrideSprite = state ? activeSprite : null;
            }
        }
    }
}
