// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: the base of everything drawn on a
// canvas. Nothing is drawn; the colour and the texture are kept for the code to read back.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The CanvasRenderer that Unity requires next to every Graphic, added when missing.</summary>
        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer renderer = GetComponent<CanvasRenderer>();
                return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>The texture drawn; none for a plain graphic.</summary>
        public virtual Texture mainTexture
        {
            get { return null; }
        }

        /// <summary>No animation: the alpha of the colour is set at once.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Color c = color;
            c.a = alpha;
            color = c;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
