/*
 * Tab button for one new-game page: it labels itself from tabName, finds the page's IUITab
 * component and initializes it, and passes close requests through to that page.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UINewGameTabItem : MonoBehaviour, IUITabItem {
    public NewGamePageType tabName;
    public Button button;
    public TMP_Text label;
    public GameObject newGameTabGO;
    public RectTransform animatedRectTransform;
    public IUITab newGameTabScript;
    public Image background;

    public void Init() {
        label.text = LocalizationManager.GetDisplayName(tabName);
        newGameTabScript = newGameTabGO.GetComponent<IUITab>();
        newGameTabScript.Init();
    }

    /// <summary>
    /// A dark grey background and a disabled button mark the tab unsupported; white restores it.
    /// </summary>
    public void MarkUnsupported(bool val) {
        button.interactable = !val;
        if (val) {
            background.color = new Color(0.25f, 0.25f, 0.25f, 1f);
        } else {
            background.color = new Color(1f, 1f, 1f, 1f);
        }
    }

    #region IUITabItem
    /// <summary>
    /// Starts true and becomes false only through Deactivate; nothing here sets it back to true.
    /// </summary>
    private bool isActive = true;

    public GameObject GetParentGameObject() {
        return this.gameObject;
    }

    public RectTransform GetAnimatedRectTransform() {
        return animatedRectTransform;
    }

    public Button GetButton() {
        return button;
    }

    public IUITab GetUITab() {
        return newGameTabScript;
    }

    public GameObject GetUITabGameObject() {
        return newGameTabGO;
    }

    /// <summary>
    /// The result comes from the page itself, so the page decides whether closing may proceed.
    /// </summary>
    public bool OnClose() {
        return newGameTabScript.OnTabClose();
    }

    public void Destroy() {
        // Resolves to the static Object.Destroy on this item's GameObject, not to a recursive
        // call.
        Destroy(gameObject);
    }

    public void Deactivate() {
        this.gameObject.SetActive(false);
        isActive = false;
    }

    public bool IsActive() {
        return isActive;
    }
    #endregion
}
