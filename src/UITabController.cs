/*
 * Manages a row or column of tab buttons and the pages they open, and slides the buttons in and
 * out. Tabs come either from existing children of tabParent through Init, or from a prefab at
 * runtime through InitForDynamicList and CreateItem. A click goes to SwitchTab, which in
 * single-tab mode keeps one shared page and recolors the buttons; otherwise it asks the current
 * page to allow the switch before opening the new one. Open, Close and each switch set an
 * animation that Update plays until every visible tab reaches its offset, and OnallTabsClosed
 * fires after a close.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UITabController : MonoBehaviour {

    /// <summary>
    /// Chooses the axis: vertical tabs slide along x through localPosition, the others along y
    /// through anchoredPosition.
    /// </summary>
    public bool vertical = false;

    public GameObject tabParent;
    public UnityEvent OnallTabsClosed;

    public VerticalLayoutGroup layoutGroup;

    /// <summary>
    /// defaultPos is a tab's starting offset and animatedDistance the offset of a shown but
    /// inactive tab; the active tab sits at 0. animatedDistance also scales every move speed.
    /// </summary>
    public float defaultPos = 110f;
    public float animatedDistance = 10f;
    private UITabsAnimation tabAnimation;
    private bool animate = true;
    private bool opened;

    private IUITab activeTab;
    public IUITabItem activeTabItem;
    public List<IUITabItem> tabItems;
    public List<GameObject> tabItemsGO;

    public GameObject tabItemPrefab;
    /// <summary>
    /// In single-tab mode, one page is shared by all tab items and told which item was picked.
    /// </summary>
    private bool singleTabMode;
    public void Awake() {
        if (tabItems == null) {
            tabItems = new List<IUITabItem>();
        }

        if (tabItemsGO == null) {
            tabItemsGO = new List<GameObject>();
        }

        // A fresh event is assigned here, so listeners have to be added after Awake.
        OnallTabsClosed = new UnityEvent();
    }

    public void SwitchTab(IUITabItem toTabItem, bool playSound = true) {
        // Picking the tab that is already active does nothing, including no sound and no
        // animation.
        if (activeTabItem != toTabItem) {
            if (playSound) {
                SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_PageFlip, null, 0.0001f, -1, true, true, false, 0f, false, 1f);
            }
            if(this.singleTabMode) {
                // The shared page comes from the first item switched to and is reused for every
                // later item.
                if (this.activeTab == null) {
                    this.activeTab = toTabItem.GetUITab();
                }
                if (this.activeTabItem != null) {
                    ColorBlock buttonColors = this.activeTabItem.GetButton().colors;
                    // The previous button's normal color becomes grey (153, 153, 153) and the new
                    // one's white, which marks the selection.
                    buttonColors.normalColor = new Color32(153, 153, 153, 255);
                    this.activeTabItem.GetButton().colors = buttonColors;
                }
                this.activeTabItem = toTabItem;
                ColorBlock colors = this.activeTabItem.GetButton().colors;
                colors.normalColor = new Color32(255, 255, 255, 255);
                this.activeTabItem.GetButton().colors = colors;
                // The return value is ignored here; the shared page is just refreshed for the new
                // item.
                this.activeTab.OnTabSwitch(toTabItem);
                this.activeTab.Refresh();
            } else {
                // The outgoing page can refuse the switch by returning false, in which case
                // nothing changes. The first switch, with no page yet, always goes ahead.
                if (activeTab != null && !activeTab.OnTabSwitch(toTabItem)) { //switch if success
                    return;
                }
                activeTabItem = toTabItem;
                activeTab = toTabItem.GetUITab();
                activeTab.Refresh();
                activeTab.Open();
            }
            // Swapping slides the active tab to 0 and the others out to animatedDistance, at a
            // quarter of the opening speed (8 against 32).
            this.Animate(UITabsAnimation.swapping);
        }
    }

    public void OnToggleChanged(IUITabItem tab) {
        this.SwitchTab(tab);
    }

    public void Init() {
        //if this is called, tabs are static
        for (int i = 0; i < this.tabParent.transform.childCount; i++) {
            Transform item = this.tabParent.transform.GetChild(i);
            IUITabItem tabItem = item.GetComponent<IUITabItem>();
            this.tabItems.Add(tabItem);
            this.tabItemsGO.Add(item.gameObject);
            // Each static tab starts at defaultPos so the opening animation can slide it in.
            if (this.vertical) {
                tabItem.GetAnimatedRectTransform().localPosition = new Vector3(defaultPos, 0, 0);
            } else {
                tabItem.GetAnimatedRectTransform().localPosition = new Vector3(0, defaultPos, 0);
            }
        }
        // Listeners are added in a second pass; each lambda captures its own loop item, so every
        // button switches to its own tab.
        foreach (IUITabItem tabItem in this.tabItems) {
            tabItem.Init();
            tabItem.GetButton().onClick.AddListener(() => this.OnToggleChanged(tabItem));
        }
    }

    /// <summary>
    /// Starts a new, empty item list for tabs built at runtime.
    /// </summary>
    public void InitForDynamicList(bool singleTabMode) {
        this.singleTabMode = singleTabMode;
        this.tabItems = new List<IUITabItem>();
    }

    public IUITabItem CreateItem(IUITabItem parentItem = null, bool withDefaultPos = false) {
        GameObject tabGO = UnityEngine.Object.Instantiate(this.tabItemPrefab);
        tabGO.transform.SetParent(this.tabParent.transform, false);
        // With a parent item, every child is moved to the end in its current order, and the new
        // tab is moved to the end right after the parent, so it lands directly behind the parent.
        // For example, A, P, B plus new N becomes A, P, N, B.
        if (parentItem != null) {
            Transform newItemParent = parentItem.GetParentGameObject().transform;
            List<Transform> allChildren = new List<Transform>();
            for (int i = 0; i < this.tabParent.transform.childCount; i++) {
                allChildren.Add(this.tabParent.transform.GetChild(i));
            }

            foreach (Transform item in allChildren) {
                if (item == tabGO.transform) {
                    continue;
                }
                item.SetAsLastSibling();
                if (item == newItemParent) {
                    tabGO.transform.SetAsLastSibling();
                    continue;
                }
            }
        } else {
            tabGO.transform.SetAsLastSibling();
        }
        // The prefab has to carry a component implementing IUITabItem, because its button and rect
        // are used at once.
        IUITabItem tabItem = tabGO.GetComponent<IUITabItem>();
        tabItem.Init();
        tabItem.GetButton().onClick.AddListener(() => this.OnToggleChanged(tabItem));
        this.tabItems.Add(tabItem);
        this.tabItemsGO.Add(tabGO);
        tabGO.gameObject.SetActive(true);

        // withDefaultPos places the tab at defaultPos so it can be slid in; otherwise it appears
        // directly at the inactive offset.
        if (this.vertical) {
            tabItem.GetAnimatedRectTransform().localPosition = new Vector3((withDefaultPos ? defaultPos : animatedDistance), 0, 0);
        } else {
            tabItem.GetAnimatedRectTransform().localPosition = new Vector3(0, (withDefaultPos ? defaultPos : animatedDistance), 0);
        }

        return tabItem;
    }

    /// <summary>
    /// Destroys the matching object and removes it from both lists, which are paired by index and
    /// must stay aligned.
    /// </summary>
    public void RemoveItem(IUITabItem tabToRemove) {
        for(int i = 0; i < this.tabItems.Count; i++) {
            if(this.tabItems[i] == tabToRemove) {
                UnityEngine.Object.Destroy(this.tabItemsGO[i]);
                this.tabItems.RemoveAt(i);
                this.tabItemsGO.RemoveAt(i);
            }
        }
    }

    public void Open() {
        this.opened = true;
        this.Animate(UITabsAnimation.opening);
    }
    /// <summary>
    /// Clearing the selection lets the next SwitchTab run even for the same item.
    /// </summary>
    public void Close() {
        activeTab = null;
        activeTabItem = null;
        this.opened = false;
        this.Animate(UITabsAnimation.closing);
    }
    private void Animate(UITabsAnimation withAnimation) {
        this.animate = true;
        tabAnimation = withAnimation;
    }

    private void Update() {
        // Sliding only plays while opened. Because Close clears opened, a close takes the else
        // branch: OnallTabsClosed fires on the next frame and the tabs are not moved.
        if (animate && opened) {
            bool continueAnimating = false;
            if (this.vertical) {
                foreach (IUITabItem tabItem in this.tabItems) {
                    // Inactive tab items are skipped and do not keep the animation running.
                    if (tabItem.IsActive()) {
                        if (tabAnimation == UITabsAnimation.opening) {
                            if (tabItem == activeTabItem) {
                                // On opening, the active tab slides to 0 and the others to
                                // animatedDistance, both at speed 32.
                                bool continueX = AnimateSideTabOpen(tabItem.GetAnimatedRectTransform(), 32f, 0f);
                                if (continueX) {
                                    continueAnimating = true;
                                }
                            } else {
                                bool continueX = AnimateSideTabOpen(tabItem.GetAnimatedRectTransform(), 32f, animatedDistance);
                                if (continueX) {
                                    continueAnimating = true;
                                }
                            }
                        } else if (tabAnimation == UITabsAnimation.closing) {
                            // Closing pushes each tab out to its own width, sizeDelta.x, on both
                            // axes.
                            bool continueX = AnimateSideTabClose(tabItem.GetAnimatedRectTransform(), 32f, tabItem.GetAnimatedRectTransform().sizeDelta.x);
                            if (continueX) {
                                continueAnimating = true;
                            }
                        } else {
                            if (tabItem == activeTabItem) {
                                bool continueX = AnimateSideTabOpen(tabItem.GetAnimatedRectTransform(), 8f, 0f);
                                if (continueX) {
                                    continueAnimating = true;
                                }
                            } else {
                                bool continueX = AnimateSideTabClose(tabItem.GetAnimatedRectTransform(), 8f, animatedDistance);
                                if (continueX) {
                                    continueAnimating = true;
                                }
                            }
                        }
                    }
                }
            } else {
                foreach (IUITabItem tabItem in this.tabItems) {
                    if (tabItem.IsActive()) {
                        if (tabAnimation == UITabsAnimation.opening) {
                            if (tabItem == activeTabItem) {
                                bool continueX = AnimateBottomTabOpen(tabItem.GetAnimatedRectTransform(), 32f, 0f);
                                if (continueX) {
                                    continueAnimating = true;
                                }
                            } else {
                                bool continueX = AnimateBottomTabOpen(tabItem.GetAnimatedRectTransform(), 32f, animatedDistance);
                                if (continueX) {
                                    continueAnimating = true;
                                }
                            }
                        } else if (tabAnimation == UITabsAnimation.closing) {
                            bool continueX = AnimateBottomTabClose(tabItem.GetAnimatedRectTransform(), 32f, tabItem.GetAnimatedRectTransform().sizeDelta.x);
                            if (continueX) {
                                continueAnimating = true;
                            }
                        } else {
                            if (tabItem == activeTabItem) {
                                bool continueX = AnimateBottomTabOpen(tabItem.GetAnimatedRectTransform(), 8f, 0f);
                                if (continueX) {
                                    continueAnimating = true;
                                }
                            } else {
                                bool continueX = AnimateBottomTabClose(tabItem.GetAnimatedRectTransform(), 8f, animatedDistance);
                                if (continueX) {
                                    continueAnimating = true;
                                }
                            }
                        }
                    }
                }
            }
            // The animation ends only once every visible tab reported this frame that it was
            // already at its limit.
            if (!continueAnimating) {
                animate = false;
                if (tabAnimation == UITabsAnimation.closing) {
                    OnallTabsClosed.Invoke();
                }
            }
        } else {
            if (animate && tabAnimation == UITabsAnimation.closing) {
                animate = false;
                OnallTabsClosed.Invoke();
            }
        }
    }

    /// <summary>
    /// Moves x down toward limit by deltaTime × animatedDistance × speed, clamped at the limit; at
    /// 60 fps with animatedDistance 10 and speed 32, for example, a step is about 5.33. It returns
    /// false only when already at the limit, so the frame that lands on it still counts as moving.
    /// </summary>
    private bool AnimateSideTabOpen(RectTransform item, float speed, float limit) {
        if (item.localPosition.x == limit) {
            return false;
        }
        float distanceToMove = Time.deltaTime * animatedDistance * speed;
        float targetPosition = item.localPosition.x - distanceToMove;
        if (targetPosition < limit) {
            targetPosition = limit;
        }
        item.localPosition = new Vector3(targetPosition, 0, 0);
        return true;
    }
    /// <summary>
    /// Mirrors the opening step, moving x up toward a larger limit; the exact equality check
    /// depends on the clamp landing exactly on the limit.
    /// </summary>
    private bool AnimateSideTabClose(RectTransform item, float speed, float limit) {
        if (item.localPosition.x == limit) {
            return false;
        }
        float distanceToMove = Time.deltaTime * animatedDistance * speed;
        float targetPosition = item.localPosition.x + distanceToMove;
        if (targetPosition > limit) {
            targetPosition = limit;
        }
        item.localPosition = new Vector3(targetPosition, 0, 0);
        return true;
    }

    /// <summary>
    /// Same as the side steps, but on anchoredPosition.y with x kept as it is.
    /// </summary>
    private bool AnimateBottomTabOpen(RectTransform item, float speed, float limit) {
        if (item.anchoredPosition.y == limit) {
            return false;
        }
        float distanceToMove = Time.deltaTime * animatedDistance * speed;
        float targetPosition = item.anchoredPosition.y - distanceToMove;
        if (targetPosition < limit) {
            targetPosition = limit;
        }
        item.anchoredPosition = new Vector3(item.anchoredPosition.x, targetPosition);
        return true;
    }
    /// <summary>
    /// Moves y up toward limit, clamped, and reports false once it is already there.
    /// </summary>
    private bool AnimateBottomTabClose(RectTransform item, float speed, float limit) {
        if (item.anchoredPosition.y == limit) {
            return false;
        }
        float distanceToMove = Time.deltaTime * animatedDistance * speed;
        float targetPosition = item.anchoredPosition.y + distanceToMove;
        if (targetPosition > limit) {
            targetPosition = limit;
        }
        item.anchoredPosition = new Vector3(item.anchoredPosition.x, targetPosition);
        return true;
    }
}
