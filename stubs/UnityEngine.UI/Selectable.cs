// Stand-in for UnityEngine.UI.Selectable and ColorBlock: the base of buttons, toggles, sliders and
// input fields (interactable flag, tint colours, the Image it tints).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color pressedColor { get; set; }

        /// <summary>Unity's default tints: white, pressed a light grey.</summary>
        public static ColorBlock defaultColorBlock
        {
            get { return new ColorBlock { normalColor = Color.white, pressedColor = new Color(0.784f, 0.784f, 0.784f, 1f) }; }
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        /// <summary>The Image on the same GameObject (the graphic Unity tints).</summary>
        public Image image
        {
            get { return GetComponent<Image>(); }
        }

        /// <summary>Gives focus; with no keyboard or highlight here there is nothing more to do.</summary>
        public virtual void Select()
        {
        }
    }
}
