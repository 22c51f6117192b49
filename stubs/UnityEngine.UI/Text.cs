// Stand-in for UnityEngine.UI.Text: a label whose text the code sets and the host shows.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = string.Empty;

        /// <summary>Never null: setting null gives "", as in Unity.</summary>
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
