/*
 * When the pointer enters this dropdown item, asks the tenure UI to preview the family at its
 * sibling index minus one, so the second child previews entry 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FamilyDropdownPreviewUpdater : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler
{
    public UIZoneTenure tenureScript;
    public TMP_Text itemLabel;

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        tenureScript.SetFamilyPreviewFromDropdown(base.transform.GetSiblingIndex() - 1);
    }
}
