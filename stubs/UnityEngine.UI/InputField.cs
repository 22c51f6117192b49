// Stand-in for UnityEngine.UI.InputField: a text box. The host types into it by setting text and
// invoking onEndEdit, as the keyboard's done key would.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9,
        }

        public enum InputType
        {
            Standard = 0,
            AutoCorrect = 1,
            Password = 2,
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] string m_Text = string.Empty;
        [SerializeField] Text m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;

        /// <summary>For the host (src does not use it): the end of an edit, with the text typed.</summary>
        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        /// <summary>The grey hint label, a Text child as the scene's input field holds one.</summary>
        public Graphic placeholder
        {
            get { return m_Placeholder; }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; }
        }

        public InputType inputType
        {
            get { return m_InputType; }
            set { m_InputType = value; }
        }

        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }

        void Awake()
        {
            if (m_Placeholder == null)
            {
                GameObject label = new GameObject("Placeholder");
                label.transform.SetParent(transform);
                m_Placeholder = label.AddComponent<Text>();
            }
        }
    }
}
