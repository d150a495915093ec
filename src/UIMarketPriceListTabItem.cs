/*
 * A market price list tab button that points at either an animal tab or a resource tab, depending
 * on isAnimalType. Init sets the label, then selects and initialises the linked tab. It must run
 * before GetUITab or OnClose, which both use the chosen tab. Deactivate hides the button and
 * records the state that IsActive reports.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMarketPriceListTabItem : MonoBehaviour, IUITabItem {
    public ResourceType tabType;
    public bool isAnimalType;
    public Button button;
    public TMPro.TMP_Text label;
    public RectTransform tabRectTrasnform;
    public UIMarketPriceListTab linkedTab;
    public UIMarketPriceListAnimalTab linkedAnimalTab;
    public IUITab marketPriceListTabScript;
    /// <summary>
    /// Starts true, and only Deactivate clears it.
    /// </summary>
    private bool isActive = true;

    public void Init() {
        if (isAnimalType) {
            label.text = LocalizationManager.GetDisplayName(ResourceType.Animal);
        } else {
            label.text = LocalizationManager.GetDisplayName(tabType);
        }

        if (isAnimalType) {
            marketPriceListTabScript = linkedAnimalTab;
        }else {
        marketPriceListTabScript = linkedTab;
        }
        // Only the chosen tab is initialised, so the other linked tab is never subscribed to day
        // ticks through this item.
        marketPriceListTabScript.Init();
    }

    public GameObject GetParentGameObject() {
        return gameObject;
    }

    public RectTransform GetAnimatedRectTransform() {
        return tabRectTrasnform;
    }

    public Button GetButton() {
        return button;
    }

    public IUITab GetUITab() {
        return marketPriceListTabScript;
    }

    public GameObject GetUITabGameObject() {
        if (isAnimalType) {
            return linkedAnimalTab.gameObject;
        }
        return linkedTab.gameObject;
    }

    public bool OnClose() {
        return marketPriceListTabScript.OnTabClose();
    }

    public void Destroy() {
        Destroy(gameObject);
    }

    public void Deactivate() {
        gameObject.SetActive(value: false);
        isActive = false;
    }

    public bool IsActive() {
        return isActive;
    }
}
