/*
 * Keeps the in-game notification list and its scroll UI, along with the tutorial tip triggers.
 * TriggerNotification builds a Notification from its ScriptableObject definition. For definitions
 * that stack by context, it merges with a matching active notification and replaces it, then adds
 * a UI item and plays a sound. Tutorial tips show only once, are blocked in the main menu and, in
 * the tutorial game mode, only for triggers that allow it; their triggered and completed flags are
 * saved. Loading runs LoadSaveData, BindSaveData, then AfterLoadingFinished, which builds the UI
 * for restored notifications and subscribes to organization and zone events. Those events remove
 * notifications whose family or members stop being valid targets.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZoneBehaviors;

public class NotificationManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// activeNotifications holds what is shown. loadedNotifications holds every notification
    /// created by the last load, including dropped obsolete ones, so BindSaveData can match save
    /// entries by index.
    /// </summary>
    private List<Notification> activeNotifications;
    private List<Notification> loadedNotifications;

    private Dictionary<NotificationName, NotificationDefinition> notificationDefinitions;

    public static NotificationManager instance;

    [SerializeField]
    private GameObject notificationUIPrefab;

    public ToggleGroup notificationUIToggleGroup;
    public RectTransform notificationUIContent;

    private List<UINotificationScrollItem> notificationUIItems;

    private bool tutorialTipsEnabled;
    /// <summary>
    /// One entry per tutorial trigger, built once in InitTutorialTriggers; the data object carries
    /// the triggered and completed flags plus the chapter and page that OpenMoreFromTutorialTip
    /// opens.
    /// </summary>
    private Dictionary<TutorialTipTrigger, TutorialTipTriggerData> tutorialTriggers;

    /// <summary>
    /// Every trigger is registered with fixed constructor values. Triggers missing from this table
    /// are ignored by the trigger, completion and load methods, which all go through TryGetValue.
    /// </summary>
    private void InitTutorialTriggers()
    {
        tutorialTriggers = new Dictionary<TutorialTipTrigger, TutorialTipTriggerData>();
        tutorialTriggers.Add(TutorialTipTrigger.Household, new TutorialTipTriggerData(2, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.InnZone, new TutorialTipTriggerData(2, 1, false));
        tutorialTriggers.Add(TutorialTipTrigger.ZonePlaced, new TutorialTipTriggerData(3, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.ZoneRemoved, new TutorialTipTriggerData(3, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.StewardryType, new TutorialTipTriggerData(4, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.SocageType, new TutorialTipTriggerData(4, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.FeeFarmType, new TutorialTipTriggerData(4, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.FrankalmoigneType, new TutorialTipTriggerData(4, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.RoofBP, new TutorialTipTriggerData(5, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.StructureBP, new TutorialTipTriggerData(5, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.StructureBlocked, new TutorialTipTriggerData(5, 2, false));
        tutorialTriggers.Add(TutorialTipTrigger.DeleteMode, new TutorialTipTriggerData(5, 2, false));
        tutorialTriggers.Add(TutorialTipTrigger.StorageBP, new TutorialTipTriggerData(6, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.Warehouse, new TutorialTipTriggerData(6, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.GrantingResources, new TutorialTipTriggerData(6, 3, false));
        tutorialTriggers.Add(TutorialTipTrigger.SeizingResources, new TutorialTipTriggerData(6, 3, false));
        tutorialTriggers.Add(TutorialTipTrigger.SellingResources, new TutorialTipTriggerData(6, 3, false));
        tutorialTriggers.Add(TutorialTipTrigger.BuyingResources, new TutorialTipTriggerData(6, 3, false));
        tutorialTriggers.Add(TutorialTipTrigger.Farmland, new TutorialTipTriggerData(13, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.FarmingSpot, new TutorialTipTriggerData(13, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.Feeder, new TutorialTipTriggerData(11, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.AnimalPregnant, new TutorialTipTriggerData(11, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.AnimalRestrictions, new TutorialTipTriggerData(11, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.ChickenBed, new TutorialTipTriggerData(11, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.VillagerSleepsOnGround, new TutorialTipTriggerData(10, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.HungerDrop, new TutorialTipTriggerData(10, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.TemperatureDrop, new TutorialTipTriggerData(10, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.Storefronts, new TutorialTipTriggerData(8, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.CaravanMarketplace, new TutorialTipTriggerData(8, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.ArtisanStudy, new TutorialTipTriggerData(14, 1, false));
        tutorialTriggers.Add(TutorialTipTrigger.KingdomTax, new TutorialTipTriggerData(9, 0, false));
        tutorialTriggers.Add(TutorialTipTrigger.TaxPaymentDay, new TutorialTipTriggerData(9, 0, false));
    }

    /// <summary>
    /// Sets the singleton without checking for an existing one, loads every notification definition
    /// keyed by name, and enables tips by default. A duplicate definition name makes Dictionary.Add
    /// throw.
    /// </summary>
    private void Awake()
    {
        instance = this;
        notificationUIItems = new List<UINotificationScrollItem>();

        this.notificationDefinitions = new Dictionary<NotificationName, NotificationDefinition>();
        NotificationDefinition[] notificationDefinitions = Resources.LoadAll<NotificationDefinition>("ScriptableObjects/NotificationDefinitions/");
        foreach(NotificationDefinition notificationDefinition in notificationDefinitions)
        {
            this.notificationDefinitions.Add(notificationDefinition.notificationName, notificationDefinition);
        }

        activeNotifications = new List<Notification>();

        InitTutorialTriggers();
        tutorialTipsEnabled = true;
    }

    /// <summary>
    /// Saves every active notification. The trigger arrays stay null when no trigger is triggered
    /// or completed, and BindSaveData checks for that null.
    /// </summary>
    public ISerializableItem Serialize()
    {
        NotificationManagerSaveData saveData = new NotificationManagerSaveData();
        saveData.inGameNotificationSaveData = new List<NotificationSaveData>();
        foreach (Notification notification in activeNotifications)
            saveData.inGameNotificationSaveData.Add((NotificationSaveData)notification.Serialize());

        List<int> completedTutorialTipTriggerList = new List<int>();
        List<int> triggeredTutorialTipTriggerList = new List<int>();
        foreach (KeyValuePair<TutorialTipTrigger, TutorialTipTriggerData> triggerData in tutorialTriggers)
        {
            if (triggerData.Value.IsTriggered())
                triggeredTutorialTipTriggerList.Add((int)triggerData.Key);

            if (triggerData.Value.IsCompleted())
                completedTutorialTipTriggerList.Add((int)triggerData.Key);
        }
        if (triggeredTutorialTipTriggerList.Count > 0)
            saveData.triggeredTutorialTipTriggers = triggeredTutorialTipTriggerList.ToArray();

        if (completedTutorialTipTriggerList.Count > 0)
            saveData.completedTutorialTipTriggers = completedTutorialTipTriggerList.ToArray();

        return saveData;
    }

    /// <summary>
    /// Creates every saved notification and advances its LoadSaveData once. Any whose definition
    /// name contains "obsolete", in any letter case, stays in loadedNotifications but is not shown.
    /// </summary>
    public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        NotificationManagerSaveData data = (NotificationManagerSaveData)saveData;
        if (data.inGameNotificationSaveData != null)
        {
            loadedNotifications = new List<Notification>();
            for (int i = 0; i < data.inGameNotificationSaveData.Count; i++)
            {
                Notification notification = new Notification();
                System.Collections.IEnumerator notificationEnumerator = notification.LoadSaveData(data.inGameNotificationSaveData[i]);
                notificationEnumerator.MoveNext();
                loadedNotifications.Add(notification);

                if(!notification.notificationDefinition.notificationName.ToString().ToLower().Contains("obsolete"))
                {
                    activeNotifications.Add(notification);
                }
            }
        }

        yield return 0;
    }

    /// <summary>
    /// Resolves notification references, then restores tutorial flags. Saved trigger values that
    /// are not in the current trigger table are skipped.
    /// </summary>
    public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
    {
        NotificationManagerSaveData data = (NotificationManagerSaveData)saveData;
        if (data.inGameNotificationSaveData != null)
        {
            for (int i = 0; i < data.inGameNotificationSaveData.Count; i++)
            {
                // Entries are matched by index to every notification LoadSaveData created, and
                // those it dropped as "obsolete" are skipped.
                if (!activeNotifications.Contains(loadedNotifications[i])) continue;
                System.Collections.IEnumerator notificationEnumerator = loadedNotifications[i].BindSaveData(data.inGameNotificationSaveData[i]);
                notificationEnumerator.MoveNext();
            }
        }

        if(data.triggeredTutorialTipTriggers != null)
        {
            foreach(int triggerIndex in data.triggeredTutorialTipTriggers)
            {
                if(tutorialTriggers.TryGetValue((TutorialTipTrigger)triggerIndex, out TutorialTipTriggerData triggerData))
                {
                    triggerData.SetTriggered();
                }
            }
        }

        if(data.completedTutorialTipTriggers != null)
        {
            foreach(int completedTutorialTipTriggerIndex in data.completedTutorialTipTriggers)
            {
                if(tutorialTriggers.TryGetValue((TutorialTipTrigger)completedTutorialTipTriggerIndex, out TutorialTipTriggerData triggerData))
                {
                    triggerData.SetCompleted();
                }
            }
        }

        yield return 0;
    }

    /// <summary>
    /// Builds a UI item for each restored notification after its own post-load step, then starts
    /// listening for zone tenure, season and organization changes. New notifications made before
    /// this point have their UI created in TriggerNotification instead.
    /// </summary>
    public System.Collections.IEnumerator AfterLoadingFinished()
    {
        foreach (Notification notification in activeNotifications)
        {
            System.Collections.IEnumerator notificationEnumerator = notification.AfterLoadingFinished();
            notificationEnumerator.MoveNext();

            CreateInGameNotificationUIItem(notification);
        }

        BuildManager.instance.zoneTenureAssignedEvent.AddListener(OnZoneTenureAssigned);
        GameManager.instance.onSeasonTick.AddListener(OnSeasonChange);
        NPCManager.instance.OnWorldOrganizationOwnerChanged.AddListener(OnWorldOrganizationOwnerChanged);
        NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnActiveOrganizationOwnerChangedOrRemoved);

        yield return 0;
    }

    public void InitNewGameData()
    {

    }

    public bool GetIsTutorialTipsEnabled()
    {
        return tutorialTipsEnabled;
    }

    /// <summary>
    /// Tips need both the player setting and a scene other than the main menu.
    /// </summary>
    private bool ShouldShowTutorialTips()
    {
        return tutorialTipsEnabled && !LoadingManager.instance.IsInMainMenu();
    }

    /// <summary>
    /// Ignores calls that do not change the setting. Enabling rebuilds UI items for tips that were
    /// triggered but not completed, while disabling removes every tip item from the list. The flags
    /// themselves are kept either way.
    /// </summary>
    public void SetTutorialTipEnabled(bool tutorialTipsEnabled, bool isInMainMenu)
    {
        if(this.tutorialTipsEnabled == tutorialTipsEnabled)
        {
            return;
        }

        this.tutorialTipsEnabled = tutorialTipsEnabled;

        if(ShouldShowTutorialTips())
        {
            foreach(KeyValuePair<TutorialTipTrigger, TutorialTipTriggerData> tutorialTriggerData in tutorialTriggers)
            {
                if(tutorialTriggerData.Value.IsTriggered() && !tutorialTriggerData.Value.IsCompleted())
                {
                    CreateTutorialTipUIItem(tutorialTriggerData.Key, tutorialTriggerData.Value);
                }
            }

            // In Standard mode the warehouse tip is triggered on enabling; TriggerTutorialTip does
            // nothing if it was already triggered.
            if (GameManager.instance.gameMode == GameMode.Standard)
            {
                TriggerTutorialTip(TutorialTipTrigger.Warehouse);
            }
        }
        else
        {
            RemoveAllTutorialTipsItems();
        }
    }


    public void SetTipCompleted(TutorialTipTrigger tutorialTipTrigger)
    {
        if (tutorialTriggers.TryGetValue(tutorialTipTrigger, out TutorialTipTriggerData triggerData))
        {
            triggerData.SetCompleted();
        }
    }


    /// <summary>
    /// Tenure on a farmland, library, household, caravan marketplace or inn zone triggers that
    /// zone's tip; other zone behaviors trigger none.
    /// </summary>
    private void OnZoneTenureAssigned(Zone zone, ActiveOrganization activeOrganization)
    {
        ZoneBehavior zoneBehavior = zone.GetZoneBehaviour();
        if (zoneBehavior is FarmlandBehavior)
        {
            TriggerTutorialTip(TutorialTipTrigger.Farmland);
        }
        else if (zoneBehavior is LibraryBehavior)
        {
            TriggerTutorialTip(TutorialTipTrigger.ArtisanStudy);
        }
        else if (zoneBehavior is HouseholdBehavior)
        {
            TriggerTutorialTip(TutorialTipTrigger.Household);
        }
        else if (zoneBehavior is CaravanMarketplaceBehavior)
        {
            TriggerTutorialTip(TutorialTipTrigger.CaravanMarketplace);
        }
        else if (zoneBehavior is InnBehavior)
        {
            TriggerTutorialTip(TutorialTipTrigger.InnZone);
        }
    }

    /// <summary>
    /// Calls from outside this manager should use this function to trigger tips
    /// </summary>
    /// <param name="trigger"></param>
    public void TriggerTutorialTip(TutorialTipTrigger trigger)
    {
        // Each trigger fires at most once: later calls return once its triggered flag is set. In
        // the tutorial game mode, only triggers whose data allows it can fire.
        if(!ShouldShowTutorialTips())
        {
            return;
        }

        if(tutorialTriggers.TryGetValue(trigger, out TutorialTipTriggerData triggerData))
        {
            if(!triggerData.IsTriggered())
            {
                if(GameManager.instance.gameMode != GameMode.Tutorial || triggerData.CanBeTriggeredInTutorial())
                {
                    CreateTutorialTipUIItem(trigger, triggerData);
                    triggerData.SetTriggered();
                    SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_Message);
                }
            }
        }
    }

    /// <summary>
    /// OpenChapterID -1 means the tip has nothing more to open; TriggerHasMoreInfo tests the same
    /// value.
    /// </summary>
    public void OpenMoreFromTutorialTip(TutorialTipTrigger trigger)
    {
        if(tutorialTriggers.TryGetValue(trigger, out TutorialTipTriggerData triggerData))
        {
            if (triggerData.OpenChapterID != -1)
            {
                UIManager.instance.OpenTutorialUI((TutorialChapters)triggerData.OpenChapterID, triggerData.openPageIndex);
            }
        }
    }

    /// <summary>
    /// Every season tick tries the tax tip, which fires only the first time.
    /// </summary>
    void OnSeasonChange(uint season, uint deltaSeason)
    {
        TriggerTutorialTip(TutorialTipTrigger.TaxPaymentDay);
    }

    #region In-game Tip
    public bool TriggerHasMoreInfo(TutorialTipTrigger tutorialTip)
    {
        if(tutorialTriggers.TryGetValue(tutorialTip, out TutorialTipTriggerData triggerData))
        {
            if(triggerData.OpenChapterID != -1)
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region UI Notification Item
    /// <summary>
    /// The item joins the ToggleGroup on this GameObject, so at most one item's toggle is on at a
    /// time, and it is tracked in notificationUIItems for later removal.
    /// </summary>
    private UINotificationScrollItem CreateNotificationUIItem()
    {
        UINotificationScrollItem item = Instantiate(notificationUIPrefab, notificationUIContent).GetComponent<UINotificationScrollItem>();
        item.openItemToggle.group = GetComponent<ToggleGroup>();
        notificationUIItems.Add(item);

        return item;
    }

    public void CreateInGameNotificationUIItem(Notification data)
    {
        CreateNotificationUIItem().Init(data);  
    }

    public void CreateTutorialTipUIItem(TutorialTipTrigger trigger, TutorialTipTriggerData data)
    {
        CreateNotificationUIItem().Init(trigger);
        // Marking the trigger here means rebuilding UI for already-triggered tips keeps their flag
        // set.
        data.SetTriggered();
    }

    /// <summary>
    /// RemoveUINotificationItem removes the entry from notificationUIItems, so i steps back to look
    /// at the item that moved into its slot.
    /// </summary>
    public void RemoveAllTutorialTipsItems()
    {
        for (int i = 0; i < notificationUIItems.Count; i++)
        {
            if (notificationUIItems[i].uiType == UINotificationScrollItem.UINotificationScrollType.TutorialTip)
            {
                RemoveUINotificationItem(notificationUIItems[i]);
                i--;
            }
        }
    }

    /// <summary>
    /// Removes only the first UI item linked to the notification. If none is linked, the
    /// notification also stays in activeNotifications.
    /// </summary>
    public void RemoveNotification(Notification notification)
    {
        for (int i = 0; i < notificationUIItems.Count; i++)
        {
            if (notificationUIItems[i].linkedNotification == notification)
            {
                RemoveUINotificationItem(notificationUIItems[i]);
                return;
            }
        }
    }

    /// <summary>
    /// Walks backwards, so removal of the current entry during Close would not skip any item.
    /// </summary>
    public void ClearAllItems()
    {
        for (int i = notificationUIItems.Count - 1; i >= 0; i--)
        {
            notificationUIItems[i].Close();
        }
    }

    /// <summary>
    /// Drops the UI item, its linked notification from the active list, and the item's GameObject.
    /// </summary>
    public void RemoveUINotificationItem(UINotificationScrollItem uiNotificationScrollItem)
    {
        notificationUIItems.Remove(uiNotificationScrollItem);
        activeNotifications.Remove(uiNotificationScrollItem.linkedNotification);
        Destroy(uiNotificationScrollItem.gameObject);
    }
    #endregion

    private bool ShouldShowNotifications()
    {
        return !LoadingManager.instance.IsInMainMenu();
    }

    /// <summary>
    /// Indexes directly; an unknown name throws KeyNotFoundException.
    /// </summary>
    public NotificationDefinition GetNotificationDefinition(NotificationName notificationName)
    {
        return notificationDefinitions[notificationName];
    }

    public void TriggerNotification(NotificationName notificationName, NotificationContextTypeName contextType = NotificationContextTypeName.Default, INotificationContextData contextData = null, List<INotificationTarget> targets = null)
    {
        if (!ShouldShowNotifications()) { return; }

        // Obsolete names are filtered before the definition lookup, so they need no definition.
        if(notificationName.ToString().ToLower().Contains("obsolete"))
        {
            return;
        }

        NotificationDefinition notificationDef = notificationDefinitions[notificationName];

        // Default means the caller left the context to the definition.
        if (contextType == NotificationContextTypeName.Default)
        {
            contextType = notificationDef.defaultContextType;
        }

        bool hasMerged = false;
        // Only the first active notification with the same context type that accepts the new
        // context data is merged. With no context data, the first one of that type qualifies, and
        // the merged data is then its existing context data.
        if (notificationDef.stacksByContext)
        {
            Notification notificationToMergeWith = null;
            foreach (Notification notification in activeNotifications)
            {
                if (notification.contextTypeName == contextType)
                {
                    //if there is no context data, then this notification qualifies
                    if (contextData == null || contextData.ShouldMerge(notification.contextData))
                    {
                        notificationToMergeWith = notification;
                        hasMerged = true;
                        break;
                    }
                }
            }

            //merge old notification data into new notification data
            if(notificationToMergeWith != null)
            {
                INotificationContextData mergedContextData = contextData != null ? contextData.MergeData(notificationToMergeWith.contextData) : notificationToMergeWith.contextData;
                contextData = mergedContextData;

                //combine target lists
                if(targets != null && notificationToMergeWith.targets != null)
                {
                    // The old notification's targets are appended to the caller's list, so that
                    // list is changed. If nothing new is added, the call returns, leaving the old
                    // notification untouched and the merged context unused.
                    bool hasNewTargets = false;
                    foreach(INotificationTarget target in notificationToMergeWith.targets)
                    {
                        if(!targets.Contains(target))
                        {
                            hasNewTargets = true;
                            targets.Add(target);
                        }
                    }

                    //if no new targets added, then there is no used to modify or overwrite the existing notification context
                    if (!hasNewTargets)
                    {
                        return;
                    }
                }
            }

            // When a merge did happen, the old notification and its UI item are replaced by the
            // new one, which carries the combined data.
            if (notificationToMergeWith != null)
                RemoveNotification(notificationToMergeWith);
        }

        // hasMerged tells the new notification it replaced an earlier one; its UI item is created
        // before it joins the active list.
        Notification newNotification = new Notification(notificationDef, targets, contextType, contextData, hasMerged);

        CreateInGameNotificationUIItem(newNotification);

        activeNotifications.Add(newNotification);

        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_Message);
    }

    /// <summary>
    /// Takes the target out of every active notification that lists it. A notification is removed
    /// when its definition says a single removal ends it, or when no targets remain.
    /// </summary>
    private void OnNotificationTargetRemoved(INotificationTarget removedTarget)
    {
        // A copy is iterated because RemoveNotification can take the notification out of
        // activeNotifications during the loop.
        foreach (Notification notification in activeNotifications.ToList())
        {
            if(notification.targets != null)
            {
                foreach (INotificationTarget target in notification.targets)
                {
                    if (target == removedTarget)
                    {
                        notification.targets.Remove(target);
                        if(notification.notificationDefinition.destroyOnSingleTargetRemoval || notification.targets.Count == 0)
                        {
                            RemoveNotification(notification);
                        }

                        // Stop scanning this notification's targets after the match, which also
                        // avoids going on iterating after its target list was modified.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Owner changes affect notifications only when the family stops being settlement-owned while
    /// it has an active organization.
    /// </summary>
    public void OnWorldOrganizationOwnerChanged(WorldOrganization family)
    {
        if (family.GetOrganizationOwner() != OrganizationOwner.Settlement && family.HasActiveOrganization())
        {
            OnActiveOrganizationOwnerChangedOrRemoved(family.activeOrganization);
        }
    }

    /// <summary>
    /// The organization itself and each of its active members are removed as targets, so
    /// notifications about them shrink or disappear.
    /// </summary>
    public void OnActiveOrganizationOwnerChangedOrRemoved(ActiveOrganization family)
    {
        //Removed notifications that involve the family
        OnNotificationTargetRemoved(family);

        foreach (ActiveNPC member in family.GetActiveMembers())
        {
            OnNotificationTargetRemoved(member);
        }
    }
}
