// Stand-in for UnityEngine.UI.ScrollRect: a scrolled view. No dragging; the scroll position and
// the content it scrolls are kept.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;

        /// <summary>0 = left, 1 = right.</summary>
        public float horizontalNormalizedPosition { get; set; }

        /// <summary>0 = bottom, 1 = top (where the content starts).</summary>
        public float verticalNormalizedPosition { get; set; } = 1f;

        /// <summary>The scrolled content, a child as the scene's scroll view holds one.</summary>
        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        void Awake()
        {
            if (m_Content == null)
            {
                GameObject go = new GameObject("Content");
                go.transform.SetParent(transform);
                m_Content = (RectTransform)go.transform;
            }
        }
    }
}
