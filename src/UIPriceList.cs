/*
 * Lists every ResourceName value with its icon, display name, market price and price change in a
 * desk-screen dialogue; Init builds the rows and binds OK to close, while Open and Close only
 * drive the desk screen animation.
 */
using UnityEngine;
using UnityEngine.UI;
using static Logger;
using System;

public class UIPriceList : MonoBehaviour, IUIDialogue
{

    public UIDeskScreen UIDeskScreenScript;
    public UIPriceListItem priceListItem;
    public RectTransform priceList;
    public Button okButton;

    public GameObject GetParentGameObject()
    {
        return this.gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {

    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.PriceList;
    }

    public void Init()
    {
        okButton.onClick.AddListener(delegate {
            UIManager.instance.CloseUIDialogue(this);
        });
        // Rows are clones of the template priceListItem, one per enum value, built once in Init,
        // so the prices shown are those from when Init ran.
        foreach (ResourceName e in Enum.GetValues(typeof(ResourceName)))
        {
            GameObject item = GameObject.Instantiate(priceListItem.gameObject, priceList);
            UIPriceListItem resItem = item.GetComponent<UIPriceListItem>();
            resItem.Init(e);
            item.gameObject.SetActive(true);
        }
    }

    public void Open()
    {
        UIDeskScreenScript.Render();
    }
    public bool Close(bool forceClose)
    {
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }
}
