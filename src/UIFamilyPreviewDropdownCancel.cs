/*
 * When this object is destroyed, it tells the tenure UI that the dropdown's family preview has
 * closed.
 */
using UnityEngine;

public class UIFamilyPreviewDropdownCancel : MonoBehaviour
{
    public UIZoneTenure zoneTenure;

    private void OnDestroy()
    {
        zoneTenure.SetFamilyPreviewOnDropdownClose();
    }
}
