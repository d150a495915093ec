// Stand-in for Unity's legacy UnityEngine.UI.Dropdown (Unity is not on this machine): only what
// src's UIImprovedDropdown builds on, the list that Show creates from the template and Hide
// destroys, through the overridable CreateDropdownList and DestroyDropdownList.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [System.NonSerialized]
        GameObject m_Dropdown;

        /// <summary>The hidden object that the shown list is copied from.</summary>
        public RectTransform template { get; set; }

        /// <summary>Opens the list: a copy of the template, placed under the dropdown.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null || template == null)
                return;
            m_Dropdown = CreateDropdownList(template.gameObject);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.transform.SetParent(transform, false);
            m_Dropdown.SetActive(true);
        }

        public void Hide()
        {
            if (m_Dropdown == null)
                return;
            DestroyDropdownList(m_Dropdown);
            m_Dropdown = null;
        }

        protected virtual GameObject CreateDropdownList(GameObject template) => Instantiate(template);

        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
    }
}
