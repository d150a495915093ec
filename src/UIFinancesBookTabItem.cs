/*
 * One tab of the finances book, holding its button, the animated rect and the GameObject with the
 * tab's content. Init finds the content script by tab name and initialises it. The getters expose
 * these pieces through IUITabItem, and Deactivate hides the tab and marks it inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIFinancesBookTabItem : MonoBehaviour, IUITabItem
{
    public FinancesTabName tabName;
    public Button button;
    public GameObject tabParentGO;
    public RectTransform tabRectTrasnform;

    public IUITab tabScript;

    /// <summary>
    /// Starts true; only Deactivate clears it, and nothing here sets it back.
    /// </summary>
    private bool isActive = true;
    
    //should be called only once and when the book is cached
    public void Init()
    {
        // Trade tabs carry a UIWarehouseSellTab and every other tab a UIWarehouseGenericTab, which
        // UIFinancesBook.Init relies on when it casts non-Trade tabs.
        if (tabName == FinancesTabName.Trade)
        {
            tabScript = tabParentGO.GetComponent<UIWarehouseSellTab>();
        }
        else
        {
            tabScript = tabParentGO.GetComponent<UIWarehouseGenericTab>();
        }

        tabScript.Init();
    }

    public GameObject GetParentGameObject()
    {
       return this.gameObject;
    }

    public RectTransform GetAnimatedRectTransform()
    {
        return tabRectTrasnform;
    }

    public Button GetButton()
    {
        return button;
    }

    public IUITab GetUITab()
    {
        return tabScript;
    }

    public GameObject GetUITabGameObject()
    {
        return tabParentGO;
    }

    public void Destroy()
    {
        // The one-argument call resolves to UnityEngine.Object.Destroy, not to this method, and
        // removes the whole tab object at the end of the frame.
        Destroy(this.gameObject);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
        isActive = false;
    }

    public bool IsActive()
    {
        return isActive;
    }
}
