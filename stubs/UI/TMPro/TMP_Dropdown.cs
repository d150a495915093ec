// Stand-in for TextMeshPro's TMPro.TMP_Dropdown (the package is not on this machine): a list of
// options of which one is chosen. Setting value clamps it to the options and raises onValueChanged
// (SetValueWithoutNotify does not); the caption shows the chosen option. Show opens the list, a copy
// of the template with an item per option, copied from the template's item as Unity's does (with the
// option's text and, on the item's image, its sprite); Hide closes it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }

            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        [NonSerialized]
        GameObject m_Dropdown;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>The text that shows the chosen option.</summary>
        public TMP_Text captionText { get; set; }

        /// <summary>The image that shows the chosen option's sprite.</summary>
        public Image captionImage { get; set; }

        /// <summary>The image of the template's item that shows an option's sprite.</summary>
        public Image itemImage { get; set; }

        /// <summary>The hidden object that the shown list is copied from.</summary>
        public RectTransform template { get; set; }

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        /// <summary>The index of the chosen option.</summary>
        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
                return;
            m_Value = Math.Max(0, Math.Min(input, m_Options.Count - 1));
            RefreshShownValue();
            if (sendCallback)
                onValueChanged.Invoke(m_Value);
        }

        /// <summary>Shows the chosen option's text and sprite in the caption.</summary>
        public void RefreshShownValue()
        {
            OptionData shown = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null)
                captionText.text = shown?.text ?? "";
            if (captionImage != null)
            {
                captionImage.sprite = shown?.image;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
                m_Options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>Opens the list: a copy of the template, placed under the dropdown. The list's item (its
        /// first toggle) is copied beside it for each option, in order, with the option's text on its label,
        /// its sprite on the item's image (shown only with a sprite) and on for the chosen option; the item
        /// itself stays hidden before them. Choosing an item chooses its option and closes the list.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null || template == null)
                return;
            m_Dropdown = Instantiate(template.gameObject);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.transform.SetParent(transform, false);
            m_Dropdown.SetActive(true);
            Toggle itemTemplate = m_Dropdown.GetComponentInChildren<Toggle>(true);
            if (itemTemplate == null)
                return;
            itemTemplate.gameObject.SetActive(false);
            // Where the item's image is in the item: the sibling indices down from the item.
            var imagePath = new List<int>();
            Transform itemInTemplate = template.GetComponentInChildren<Toggle>(true).transform, imagePart = itemImage != null ? itemImage.transform : null;
            for (; imagePart != null && imagePart != itemInTemplate; imagePart = imagePart.parent)
                imagePath.Insert(0, imagePart.GetSiblingIndex());
            for (int i = 0; i < m_Options.Count; i++)
            {
                int index = i;
                Toggle item = Instantiate(itemTemplate, itemTemplate.transform.parent);
                item.name = "Item " + i + ": " + m_Options[i].text;
                TMP_Text label = item.GetComponentInChildren<TMP_Text>(true);
                if (label != null)
                    label.text = m_Options[i].text;
                if (imagePart != null)
                {
                    Transform part = item.transform;
                    foreach (int sibling in imagePath)
                        part = part.GetChild(sibling);
                    Image image = part.GetComponent<Image>();
                    image.sprite = m_Options[i].image;
                    image.enabled = image.sprite != null;
                }
                item.SetIsOnWithoutNotify(i == m_Value);
                item.onValueChanged.AddListener(on => OnSelectItem(index));
                item.gameObject.SetActive(true);
            }
        }

        void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        public void Hide()
        {
            if (m_Dropdown == null)
                return;
            Destroy(m_Dropdown);
            m_Dropdown = null;
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
    }
}
