/*
 * Shows the soil planting priorities of the selected zone as one row per crop, with an optional
 * slider for the tracker's ignore-soil percentage. Init builds the rows once. Refresh looks up the
 * tracker through the zone's behaviour and rebinds the rows and slider only when that tracker
 * differs from the cached one; otherwise it only toggles between the content and the unsupported
 * label. Moving the slider updates the label and pushes the value into the cached tracker.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAccountingReportSoilTab : MonoBehaviour, IUITab
{
    public UIAccountingReport   accountingReportScript;

    public GameObject           priorityPrefab;
    public GameObject           priorityContent;
    public GameObject           mainContentWrapper;
    public GameObject           unsupportedTabLabel;

    public GameObject           soilPercentageGO;
    public Slider               percentageSoilSlider;
    public TMP_Text             percentageSoilLabel;

    /// <summary>
    /// One row per CropName except Undefined, created in Init and rebound whenever the tracker
    /// changes.
    /// </summary>
    private Dictionary<CropName, UIAccountingReportSoilPriorityItem>    cropItems;

    /// <summary>
    /// Tracker the rows and slider are bound to; Refresh compares against it to skip rebinding when
    /// the zone's tracker is unchanged.
    /// </summary>
    private ZoneBehaviors.ZoneSoilPlantingTracker                         soilPlantingTracker = null;

    public void Init()
    {
        this.cropItems = new Dictionary<CropName, UIAccountingReportSoilPriorityItem>();

        foreach(CropName crop in Enum.GetValues(typeof(CropName)))
        {
            if(crop != CropName.Undefined)
            {
                // Rows are cloned as siblings of the prefab under the prefab's own parent, and the
                // prefab itself is kept as the template.
                UIAccountingReportSoilPriorityItem item = GameObject.Instantiate(priorityPrefab, priorityPrefab.transform.parent).GetComponent<UIAccountingReportSoilPriorityItem>();

                item.Init(crop);
                this.cropItems.Add(crop, item);
            }
        }
    }

    public void Refresh()
    {
        ZoneBehaviors.ZoneSoilPlantingTracker             tracker = null;
        // The tracker stays null when no zone is selected or its behaviour does not implement
        // ISoilPlantingZone, which switches the tab to the unsupported label.
        if (accountingReportScript.selectedZone != null)
        {
            ZoneBehaviors.ISoilPlantingZone zoneBehavior = accountingReportScript.selectedZone.GetZoneBehaviour() as ZoneBehaviors.ISoilPlantingZone;
            if (zoneBehavior != null)
            {
                tracker = zoneBehavior.GetSoilPlantingTracker();
            }
        }

        if(this.soilPlantingTracker != tracker)
        {
            this.soilPlantingTracker = tracker;
            if(this.soilPlantingTracker != null)
            {
                foreach(var item in cropItems)
                {
                    item.Value.SetZoneSoilPlantingTracker(tracker);
                }

                if(this.soilPlantingTracker.IsUsignIgnoreSoilPercentage())
                {
                    this.soilPercentageGO.gameObject.SetActive(true);

                    float   ignorePercentage = this.soilPlantingTracker.GetIgnoreSoilPercentage();
                    // SetValueWithoutNotify keeps this sync from firing OnPercentageSoilUpdate and
                    // writing the same value back into the tracker.
                    this.percentageSoilSlider.SetValueWithoutNotify(ignorePercentage);
                    this.UpdateSoilPercentageLabel(ignorePercentage);

                    this.percentageSoilSlider.onValueChanged.AddListener(OnPercentageSoilUpdate);
                }
                else
                {
                    this.soilPercentageGO.gameObject.SetActive(false);
                }
            }           
        }
        

        this.mainContentWrapper.gameObject.SetActive(this.soilPlantingTracker != null);
        this.unsupportedTabLabel.gameObject.SetActive(this.soilPlantingTracker == null);

        // The slider group is hidden here as well, because the rebind branch above does not touch
        // it when the tracker changes to null.
        if (this.soilPlantingTracker == null)
        {
            this.soilPercentageGO.gameObject.SetActive(false);
        }
    }

    private void UpdateSoilPercentageLabel(float ignoreSoilPercentage)
    {
        // The fraction is floored to a whole percent, so 0.456 shows as 45%.
        this.percentageSoilLabel.text = Mathf.FloorToInt(ignoreSoilPercentage * 100.0f).ToString() + "% " + LocalizationManager.GetUIText("UI_soilPercentageLabel");
    }

    public void OnPercentageSoilUpdate(float value)
    {
        this.UpdateSoilPercentageLabel(value);
        if(soilPlantingTracker != null && percentageSoilSlider != null)
        {
            // Writes the slider's current value, which equals the value passed in, into the bound
            // tracker.
            soilPlantingTracker.SetIgnoreSoilPercentage(percentageSoilSlider.value);
        }
    }

    public bool OnTabClose()
    {
        return this.OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab)
    {
        return this.OnClose();
    }

    private bool OnClose()
    {
        this.gameObject.SetActive(false);
        return true;
    }

    public void Open()
    {
        // Registers with the report before activating; the content shown is whatever the last
        // Refresh set.
        accountingReportScript.SetActiveTab(this, AccountingReportTabName.Soil);
        this.gameObject.SetActive(true);
    }
}
