/*
 * Builds and drives the storage-priority panel of the accounting report for the zone currently
 * selected there. Init creates one UIZoneStorageResourceCategory per storable ResourceType.
 * Refresh walks the categories list, so it must come after Init; it hands the selected zone to
 * each category when the selection changes and shows either the content or the unsupported label.
 * The header controls fan out to every category: the everything toggle, recommended settings and
 * paste each loop over categories, while copy writes the zone's priorities to the clipboard held
 * by PlayerManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAccountingReportStorageTab : UnityEngine.MonoBehaviour, IUITab
{
    public void Awake()
    {
        // Register listeners
        GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
        recommendedSettings.onValueChanged.AddListener(OnRecommendedSettingsChanged);
        everything.onValueChanged.AddListener(OnEverythingChanged);
        copySettings.onClick.AddListener(OnCopyClick);
        pasteSettings.onClick.AddListener(OnPasteClick);
        restrictProductionStoring.onValueChanged.AddListener(OnRestrictProductionStoring);
    }

    public void OnCopyClick()
    {
        PlayerManager.instance.StorePrioritizedResourcesToClipboard(currentlyDisplayedZone);
        // Paste becomes usable as soon as something has been copied; Refresh later recomputes the
        // same state from whether the clipboard is non-null.
        pasteSettings.interactable = true;
    }

    public void OnPasteClick()
    {
        foreach(UIZoneStorageResourceCategory cat in categories)
        {
            // Each category applies the clipboard itself; this tab never reads the clipboard
            // contents.
            cat.OnPasteClipboard();
        }
    }

    public void OnEverythingChanged(bool val)
    {
        foreach(UIZoneStorageResourceCategory cat in categories)
        {
            // Assigning isOn rather than using SetIsOnWithoutNotify fires each category toggle's
            // onValueChanged whenever the value actually differs.
            cat.toggleAll.isOn = val;
        }
    }

    public void OnRestrictProductionStoring(bool val)
    {
        // No zone is displayed while the unsupported label is shown, and in that case the toggle
        // change is simply dropped.
        if (currentlyDisplayedZone != null)
        {
            currentlyDisplayedZone.restrictProductionStoring = val;
        }
    }

    public void OnRecommendedSettingsChanged(bool val)
    {
        // Only switching on applies the recommended settings; switching off leaves the categories
        // as they are.
        if (val)
        {
            foreach(UIZoneStorageResourceCategory cat in categories)
            {
                cat.OnRecommendedSettings();
            }
        }
    }

    private List<UIZoneStorageResourceCategory> categories;

    public void Init()
    {
        if (GameManager.instance.IsGameOver())
        {
            OnGameOver();
        }
        // Set without notify so OnRecommendedSettingsChanged is not invoked here, before the
        // categories list exists.
        recommendedSettings.SetIsOnWithoutNotify(true);

        categories = new List<UIZoneStorageResourceCategory>();
        // Creates one category row per enum value, in declaration order, except the four types
        // skipped below.
        foreach(ResourceType res in Enum.GetValues(typeof(ResourceType)))
        {
            switch(res)
            {
                case ResourceType.Undefined:
                case ResourceType.AnimalCorpse:
                case ResourceType.Money:
                case ResourceType.Animal:
                    continue;
                default: break;
            }

            GameObject go = Instantiate(categoryPrefab.gameObject, priorityContent.transform);
            // The copy is activated explicitly, whatever the active state of the prefab it was
            // cloned from.
            go.gameObject.SetActive(true);
            UIZoneStorageResourceCategory cat = go.GetComponent<UIZoneStorageResourceCategory>();
            cat.SetCategory(res);
            categories.Add(cat);
        }
    }

    private void OnGameOver()
    {
    }

    private void OnDestroy()
    {
        // GameManager is reached through its static instance, so the game-over listener is
        // detached here when this tab is destroyed.
        GameManager.instance.OnGameOverTriggered.RemoveListener(OnGameOver);
    }

    private Zone currentlyDisplayedZone;
    public void Refresh()
    {
        pasteSettings.interactable = PlayerManager.instance.storagePrioritizedResourcesClipboard != null;
        accountingReportScript.SetActiveTab(this, AccountingReportTabName.Storage);
        // Categories receive the zone only when the selection changes, so refreshing with the same
        // zone keeps their current state.
        if(currentlyDisplayedZone != accountingReportScript.selectedZone)
        {
            currentlyDisplayedZone = accountingReportScript.selectedZone;

            if(currentlyDisplayedZone != null)
            {
                foreach(UIZoneStorageResourceCategory cat in categories)
                {
                    cat.UpdateZone(currentlyDisplayedZone);
                }
            }
            if(currentlyDisplayedZone != null)
            {
                // Without notify, so syncing the button to the zone does not call
                // OnRestrictProductionStoring and write the same value back.
                restrictProductionStoring.SetIsOnWithoutNotify(currentlyDisplayedZone.restrictProductionStoring, false);
            }
        }
        // These run on every Refresh, so a null selection swaps the content for the unsupported
        // label.
        mainContentWrapper.gameObject.SetActive(currentlyDisplayedZone != null);
        unsupportedTabLabel.gameObject.SetActive(currentlyDisplayedZone == null);
    }
    public UIAccountingReport accountingReportScript;
    public GameObject priorityContent;
    public UIZoneStorageResourceCategory categoryPrefab;

    public GameObject mainContentWrapper;
    public GameObject unsupportedTabLabel;

    public UIButtonSwitch restrictProductionStoring;

    public Button copySettings;
    public Button pasteSettings;

    public Toggle everything;
    public Toggle recommendedSettings;

    public bool OnTabClose()
    {
        // A plain close has no target tab, so any stored target is cleared before closing.
        toTab = null;
        return OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab)
    {
        this.toTab = toTab;
        return OnClose();
    }

    IUITabItem toTab;

    private bool OnClose()
    {
        gameObject.SetActive(false);
        return true;
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

}
