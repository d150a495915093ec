/*
 * Shows one equipment icon and sets its hover tooltip to display the equipment's name;
 * SetEquipment also stores the name in equipment.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIKingTaxSoldierEquipmentItem : MonoBehaviour {
    public Image sprite;
    public UIOnHoverTooltip onHoverTooltip;

    public EquipmentName equipment;

    public void SetEquipment(EquipmentName name) {
        this.sprite.sprite = EconomyManager.instance.GetEquipmentIcon(name);
        this.equipment = name;

        onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.EquipmentName;
        onHoverTooltip.SetEquipmentName(name);
    }
}
