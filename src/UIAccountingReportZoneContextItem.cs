/*
 * Represents one zone as a toggle in the accounting report, or all zones when the zone is null;
 * turning the toggle on tells the report to select that zone.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Tab Item for displaying zones in the Accounting Report.
/// </summary>
public class UIAccountingReportZoneContextItem : MonoBehaviour
{
    public Toggle toggle;
    public Image icon;
    public TMP_Text text;

    public UIAccountingReport accountingReport;
    
    public Zone zone;
    
    public void Awake()
    {
        toggle.onValueChanged.AddListener(OnToggleChanged);
    }
    
    public void SetZone(Zone zone)
    {
        this.zone = zone;

        // A null zone stands for the all-zones view.
        if (zone == null)
        {
            icon.sprite = accountingReport.noOwnerIcon;
            text.text = LocalizationManager.GetUIText("AllZonesView");
        }
        else
        {
            icon.sprite = zone.GetZoneAsset().menuIcon;
            text.text = zone.GetZoneName();
        }
    }

    public void OnToggleChanged(bool val)
    {
        // Only turning the toggle on selects a zone; turning it off is ignored.
        if (val)
        {
            accountingReport.SelectZone(zone);
        }
    }
}
