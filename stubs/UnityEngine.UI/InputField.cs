// Stand-in for the Unity engine (UnityEngine.UI): text is set directly; Enter ends editing of a focused field.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected string m_Text = string.Empty;
        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private bool m_AllowInput;
        protected int m_CaretPosition;

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                    return;
                m_Text = value;
            }
        }

        /// <summary>
        /// Starts input at once; Unity defers activation to the field's next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (!interactable || m_AllowInput)
                return;
            Select();
            m_AllowInput = true;
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput)
                return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <summary>
        /// Ignores shift, which in Unity extends the selection.
        /// </summary>
        public void MoveTextEnd(bool shift)
        {
            m_CaretPosition = m_Text.Length;
        }

        protected virtual void Update()
        {
            if (m_AllowInput && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
                DeactivateInputField();
        }
    }
}
