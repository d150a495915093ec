/*
 * Groups resource rows under a collapsible header. Init clears the row list and starts open, and
 * rows are added with AddResourceItem. Each click flips the open state, swaps the indicator sprite
 * and passes visibility down to every row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIKingTaxResourceCategoryItem : MonoBehaviour {
    public Button categoryButton;
    public TMP_Text categoryNameLabel;
    public Image categoryButtonIndicator;
    public Sprite categoryOpenSprite;
    public Sprite categoryClosedSprite;

    bool isOpen = false;
    public List<UIKingTaxResourceListItem> categoryResourceItems;

    public void Init(ResourceType type) {
        categoryButton.onClick.AddListener(OnButtonClicked);

        categoryResourceItems = new List<UIKingTaxResourceListItem>();
        categoryNameLabel.text = LocalizationManager.GetDisplayName(type);
        categoryButtonIndicator.sprite = categoryOpenSprite;
        isOpen = true;

        gameObject.SetActive(true);
    }

    public void AddResourceItem(UIKingTaxResourceListItem resourceListItemScript) {
        categoryResourceItems.Add(resourceListItemScript);
    }

    public Transform GetTransform() {
        return transform;
    }

    public void OnButtonClicked() {
        isOpen = !isOpen;
        categoryButtonIndicator.sprite = isOpen ? categoryOpenSprite : categoryClosedSprite;

        foreach(UIKingTaxResourceListItem resourceItem in categoryResourceItems) {
            // A row shown here still stays hidden if its amount is zero.
            resourceItem.ToggleVisible(isOpen);
        }
    }

    public void ResetCategoryContent() {
        foreach(UIKingTaxResourceListItem x in categoryResourceItems) {
            // Zeroing an amount hides that row but keeps it in the list.
            x.SetAmount(0);
        }
    }
}
