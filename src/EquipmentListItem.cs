/*
 * Shows one equipment piece's icon, an optional localized label and a durability bar, or hides the
 * slot when given null; SetItem returns true in both cases.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentListItem : MonoBehaviour
{
    public Image icon;
    public RectTransform durabilityBar;
    public TMP_Text equipmentLabelText;

    public bool SetItem(Equipment item)
    {
        if (item == null)
        {
            icon.sprite = null;
            gameObject.SetActive(false);
            return true;
        }
        // The parent's width is the bar's full length, which the next statement scales by the
        // ratio durability / maxDurability while keeping the bar's height.
        float min = durabilityBar.parent.GetComponent<RectTransform>().sizeDelta.x;

        icon.sprite = EconomyManager.instance.GetEquipmentIcon(item.GetEquipmentName());
        durabilityBar.sizeDelta = new Vector2(min * (item.durability / item.maxDurability), durabilityBar.sizeDelta.y);
        if (equipmentLabelText != null)
        {
            equipmentLabelText.text = LocalizationManager.GetDisplayName(item.GetEquipmentName());
        }
        gameObject.SetActive(true);
        return true;
    }
}
