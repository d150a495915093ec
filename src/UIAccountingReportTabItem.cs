/*
 * Backs one report tab button. Init localizes the label from tabName, finds the IUITab component
 * on the linked tab object and initializes it, while the getters hand the button, animated
 * transform and tab to the tab controller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAccountingReportTabItem : MonoBehaviour, IUITabItem
{
    public AccountingReportTabName tabName;
    public Button button;
    public TMP_Text label;
    public GameObject accountingReportTabGO;
    public RectTransform animatedRectTransform;
    /// <summary>
    /// Filled by Init from accountingReportTabGO; GetUITab and OnClose need Init to have run first.
    /// </summary>
    public IUITab accountingReportTabScript;
    public Image background;

    private bool isActive = true;

    public void Init()
    {
        label.text = LocalizationManager.GetDisplayName(tabName);

        accountingReportTabScript = accountingReportTabGO.GetComponent<IUITab>();

        accountingReportTabScript.Init();
    }

    /// <summary>
    /// Grey for unsupported, white otherwise; only the colour changes and the button's interactable
    /// state is left as it is.
    /// </summary>
    public void MarkUnsupported(bool val)
    {
        if (val)
        {
            background.color = new Color(0.5f, 0.5f, 0.5f);
        }
        else
        {
            background.color = new Color(1, 1, 1);
        }
    }

    /*
     * Implementing IUITabItem
     */
    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    /*
    * Implementing IUITabItem
    */
    public RectTransform GetAnimatedRectTransform()
    {
        return animatedRectTransform;
    }


    /*
     * Implementing IUITabItem
     */
    public Button GetButton()
    {
        return button;
    }

    public IUITab GetUITab()
    {
        return accountingReportTabScript;
    }

    public GameObject GetUITabGameObject()
    {
        return accountingReportTabGO;
    }

    public bool OnClose()
    {
        return accountingReportTabScript.OnTabClose();
    }

    public void Destroy()
    {
        // Resolves to Unity's Object.Destroy because of the argument, removing the whole tab item
        // object.
        Destroy(gameObject);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
        // Starts true; only Deactivate clears it, and IsActive reports it.
        isActive = false;
    }

    public bool IsActive()
    {
        return isActive;
    }

}
