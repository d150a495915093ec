// Stand-in for TextMeshPro's TMPro.TMP_InputField (the package is not on this machine): an editable
// text. Setting text raises onValueChanged (SetTextWithoutNotify does not). Selecting the field
// focuses it; when it loses the selection, editing ends and onEndEdit is raised with the text.
// onSubmit is raised by the keyboard's submit key, which this machine does not have.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        string m_Text = "";
        [NonSerialized]
        bool m_Focused;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public virtual void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (m_Text == value)
                return;
            m_Text = value;
            if (sendCallback)
                onValueChanged.Invoke(m_Text);
        }

        /// <summary>True while the field takes the typed text.</summary>
        public bool isFocused => m_Focused;

        /// <summary>Focuses the field, and makes it the selected object of the current EventSystem.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_Focused)
                return;
            m_Focused = true;
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject != gameObject)
                eventSystem.SetSelectedGameObject(gameObject);
        }

        void EndEdit()
        {
            if (!m_Focused)
                return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            EndEdit();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            EndEdit();
        }
    }
}
