/*
 * Controls the finances book dialogue on top of a UIBookDialogue and a UITabController.
 * InitForCache sets up the tabs once and hides the book, and Init picks the starting tab and an
 * optional organization. Open renders the book and subscribes to NPC spawn events and deaths
 * without family, both of which refresh the active tab. Close asks the active tab for permission,
 * then closes the tabs first and lets their all-closed event close the book; if the book is still
 * animating, the book is sent straight to closed. Warehouse-book tutorial glow is updated on init
 * and on close.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIFinancesBook : MonoBehaviour, IUIDialogue
{
    public UIBookDialogue UIBookScript;
    public GameObject tabsParent;
    public Button closeBookButton;

    public UITabController financeTabsController;

    private IUITab activeTabScript;

    public bool bookopened = false;

    private void Awake()
    {
        // The close button goes through UIManager instead of calling Close here.
        closeBookButton.onClick.AddListener(() => { UIManager.instance.CloseUIDialogue(this, false); });
    }

    public GameObject GetParentGameObject()
    {
        return this.gameObject;
    }

    public bool IsCached()
    {
        return UIBookScript.isCached;
    }

    public void InitForCache()
    {
        // Tabs are set up once here, before the book is hidden; the listener added here runs
        // BookScriptOpened each time UIBookScript raises onDialogueOpen.
        financeTabsController.Init();
        gameObject.SetActive(false);
        UIBookScript.onDialogueOpen.AddListener(BookScriptOpened);
    }

    public bool Init(FinancesTabName defaultTab, WorldOrganization defaultWorldOrganization=null)
    {
        // Reset so that bookopened becomes true only after BookScriptOpened runs for this opening.
        bookopened = false;
        foreach (var item in financeTabsController.tabItems)
        {
            UIFinancesBookTabItem concreteItem = item as UIFinancesBookTabItem;
            if (concreteItem.tabName == defaultTab)
            {
                // The Trade tab holds a UIWarehouseSellTab (see UIFinancesBookTabItem.Init), so
                // only the other tabs get the default organization, through a cast to
                // UIWarehouseGenericTab.
                if(defaultTab != FinancesTabName.Trade)
                    (concreteItem.tabScript as UIWarehouseGenericTab).InitDefaultSelectedOrganization(defaultWorldOrganization);
                
                // Stops at the first tab whose name matches; if none matches, no switch happens.
                financeTabsController.SwitchTab(item, false);
                break;
            }
        }

        //if we were the next finance view glow element, then we need to reset it because we changed it with a different navigation button
        if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.WarehouseBook))
        {
            TutorialSequenceManager.instance.OnGlowElementActivated(GlowElementID.WarehouseBook);
        }

        return true;
    }
   
    public void SetActiveTab(IUITab newTab)
    {
        // The stored tab is what Refresh and Close act on; until it is set, Close returns false.
        activeTabScript = newTab;
    }

    public void Open()
    {
        UIBookScript.Render();
        // Subscribed on every Open and removed by a successful Close, so the active tab refreshes
        // on these events while the book is open.
        NPCManager.instance.OnWorldNPCDeathWithoutFamily.AddListener(OnWorldNPCDeathWithoutFamily);
        NPCManager.instance.OnActiveNPCSpawn.AddListener(OnActiveNPCSpawn);
    }

    private void OnActiveNPCSpawn(ActiveNPC npc)
    {
        Refresh();
    }

    private void OnWorldNPCDeathWithoutFamily(WorldNPC npc, AIAgentDamageType aiAgentDamageType)
    {
        Refresh();
    }

    public void BookScriptOpened()
    {
        bookopened = true;
        financeTabsController.Open();
        // The active tab's content object is shown explicitly after the controller opens.
        financeTabsController.activeTabItem.GetUITabGameObject().SetActive(true);
    }

    public bool Close(bool forceClose)
    {
        // The active tab can veto closing by returning false from OnTabClose; then nothing changes
        // and false is returned.
        if (activeTabScript != null && activeTabScript.OnTabClose())
        {
            UIWarehouseGenericTab concrete = activeTabScript as UIWarehouseGenericTab;
            if (concrete != null)
            {
                // Resets the flag on a generic tab before closing; the sell tab has no such flag
                // here.
                concrete.defaultFamilyLoaded = false;
            }
            // If the book is still animating, it is sent straight to closed without waiting for
            // the tabs.
            if (UIBookScript.IsAnimating() == true)
            {
                UIBookScript.SetAnimationState(UIBookAnimationState.Closed);
            }
            else
            {
                financeTabsController.Close();
                // The book itself closes later, in OnAllTabsClosedAction, once the tab controller
                // raises OnallTabsClosed.
                financeTabsController.OnallTabsClosed.AddListener(OnAllTabsClosedAction);
            }

            NPCManager.instance.OnWorldNPCDeathWithoutFamily.RemoveListener(OnWorldNPCDeathWithoutFamily);
            NPCManager.instance.OnActiveNPCSpawn.RemoveListener(OnActiveNPCSpawn);

            //if warehouse glow element active, notify to hide the glow
            if (TutorialSequenceManager.instance.IsCurrentSequenceOfType(GlowSequenceType.WarehouseBook))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseBook, TutorialSequenceManager.instance.GetActiveGlowSequence(), false);
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    public void OnAllTabsClosedAction()
    {
        UIBookScript.SetAnimationState(UIBookAnimationState.Closed);
    }

    public void Refresh()
    {
        if (activeTabScript != null)
        {
            activeTabScript.Refresh();
        }
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.FinancesBook;
    }

    public void OnDestroy()
    {
        // Removes every onDialogueOpen listener on the book script, not only the one added in
        // InitForCache.
        UIBookScript.onDialogueOpen.RemoveAllListeners();
    }

}
