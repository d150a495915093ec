/*
 * Desk dialogue for the king's yearly tax reports, letting the player page through past reports,
 * see what was requested and delivered, and see the reputation and favor-point outcome.
 * InitForCache builds one category per resource type and one row per resource, once. Init then
 * loads the report history from RoyaltyManager, picks a report, and calls RefreshTaxes followed by
 * RefreshRoyalty, both of which read allData at reportIndex. The previous and next buttons move
 * reportIndex and rerun both refreshes. The close button is activated only by OnTaxesConfirmed,
 * which also advances to the newest entry, and Close refuses while that button is inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIKingsReportScreen : MonoBehaviour, IUIDialogue
{
    [Header("Base dialogue")] 
    public UIDeskScreen UIDeskScreenScript;
    public Button closeButton;
    public Button customDelivery;
    
    [Header("Tax data selection")]
    public Button previousTaxes;
    public Button nextTaxes;
    public TMP_Text reportOfYearText;
    public Sprite completedSprite;
    public Sprite notCompletedSprite;

    [Header("Resources")] 
    public Image oldTaxesImage;
    public RectTransform resourcesContent;
    public Transform resourceListContent;
    public GameObject categoryPrefab;
    public GameObject resourceItemPrefab;
    public TMP_Text noResourcesReceived;
    public UIBar resourcesCompletedBar;
    public Image resourcesCheckmark;
    public MoneyDisplay requestedValue;
    public MoneyDisplay deliveredValue;

    [Header("Regiments")]
    public TMP_Text combatPowerRequested;
    public TMP_Text noSoldiersRequested;
    public UIBar combatPowerCompletedBar;
    public Image regimentsCheckmark;
    public GameObject bonusEquipmentParent;
    public UIKingTaxSoldierEquipmentItem bonusEquipmentItem;
    public RectTransform bonusEquipmentContent;

    [Header("Resolution")] 
    public UIRoyalPortrait kingPortraitImage;
    public UITextSpeechBubble speechBubble;
    public UIBar reputationBar;
    public UIOnHoverTooltip reputationOnHoverTooltip;
    public TMP_Text reputationChangeText;
    public TMP_Text favorPointsGainedText;
    public TMP_Text favorPointsNow;
    public Button confirmTaxesButton;
    
    [Header("Quests")] 
    public UIKingTaxQuestsLoopItemManager questManager;
    
    /// <summary>
    /// Category headers keyed by resource type, built once in InitForCache.
    /// </summary>
    private Dictionary<ResourceType, UIKingTaxResourceCategoryItem> categoryItems;
    /// <summary>
    /// Rows grouped by type, used to decide which categories have any delivered resource.
    /// </summary>
    private Dictionary<ResourceType, List<UIKingTaxResourceListItem>> resourceListItems;
    /// <summary>
    /// The same rows keyed by resource name, so received amounts can be written to them directly.
    /// </summary>
    private Dictionary<ResourceName, UIKingTaxResourceListItem> resourceListItemsDict;
    private List<KingsYearlyTaxData> allData;
    /// <summary>
    /// Bonus equipment entries created for the report on screen; RefreshTaxes destroys them each
    /// time it runs.
    /// </summary>
    private List<UIKingTaxSoldierEquipmentItem> bonusEquipmentItems;
    public UnityEvent reportClosed;
    /// <summary>
    /// Index into allData of the report on screen; it stays -1 until Init runs.
    /// </summary>
    private int reportIndex = -1;
    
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
        // The collections are created here because RefreshTaxes iterates over them, so
        // InitForCache must run before Init.
        categoryItems = new Dictionary<ResourceType, UIKingTaxResourceCategoryItem>();
        resourceListItems = new Dictionary<ResourceType, List<UIKingTaxResourceListItem>>();
        resourceListItemsDict = new Dictionary<ResourceName, UIKingTaxResourceListItem>();
        bonusEquipmentItems = new List<UIKingTaxSoldierEquipmentItem>();
        
        speechBubble.Init(UIDeskScreenScript);
        reputationBar.Init(UIDeskScreenScript);
        nextTaxes.onClick.AddListener(NextTaxes);
        previousTaxes.onClick.AddListener(PreviousTaxes);
        confirmTaxesButton.onClick.AddListener(OnTaxesConfirmed);
        customDelivery.onClick.AddListener(OnCustomDeliveryClicked);
        questManager.Init();
        
        // Builds one category per ResourceType value, then one row for each resource of that type,
        // all under resourcesContent. Because resourceListItemsDict.Add throws on a duplicate key,
        // each resource name can belong to only one type.
        foreach (ResourceType t in Enum.GetValues(typeof(ResourceType)))
        {
            GameObject catGo = Instantiate(categoryPrefab, resourcesContent);
            UIKingTaxResourceCategoryItem cat = catGo.GetComponent<UIKingTaxResourceCategoryItem>();
            cat.Init(t);
            categoryItems.Add(t, cat);
            resourceListItems.Add(t, new List<UIKingTaxResourceListItem>());

            foreach (ResourceName res in EconomyManager.instance.GetResourceNamesOfResourceType(t, true))
            {
                GameObject resGo = Instantiate(resourceItemPrefab, resourcesContent);
                UIKingTaxResourceListItem r = resGo.GetComponent<UIKingTaxResourceListItem>();
                // Rows start with an amount of 0, which keeps them hidden until a report fills
                // them in.
                r.Init(res, 0);
                cat.AddResourceItem(r);
                resourceListItems[t].Add(r);
                resourceListItemsDict.Add(res, r);
            }
        }

        // The dialogue is left inactive once everything is built.
        gameObject.SetActive(false);
    }

    public void Init(bool triggeredReport, bool triggerFirstGoals)
    {
        // Get all the data we want to see - we'll start counting from the bottom, the newest report is the last one
        allData = RoyaltyManager.instance.GetAllRoyalTaxData();
        // Starts at the newest report. For a triggered report that is not the first goals, it
        // steps back one so the previous entry is shown for confirmation; for example, 3 entries
        // give index 1. OnTaxesConfirmed later moves on to the newest entry.
        reportIndex = allData.Count - 1;
        if(triggeredReport && !triggerFirstGoals)
        {
            reportIndex -= 1;
        }

        questManager.Refresh();
        RefreshTaxes();
        RefreshRoyalty(triggeredReport, triggerFirstGoals);
    }

    private void RefreshRoyalty(bool triggeredReport, bool triggerFirstGoals)
    {
        KingsYearlyTaxData data = null;
        // With no history, data stays null, which selects the "noReport" speech below.
        if (allData.Count > 0)
        {
            data = allData[reportIndex];
        }
        
        reputationChangeText.text = "";
        favorPointsGainedText.text = "";
        favorPointsNow.text = "";
        // During a triggered report, only the confirm button can move on; paging stays disabled
        // until OnTaxesConfirmed.
        confirmTaxesButton.gameObject.SetActive(triggeredReport && !triggerFirstGoals);
        previousTaxes.interactable = !triggeredReport;
        nextTaxes.interactable = !triggeredReport;

        if (triggerFirstGoals && data != null)
        {
            speechBubble.OpenWithText(LocalizationManager.GetUIText("UI_king_speech_firstGoals"));
        }
        else if (triggeredReport && data != null)
        {
            // Send the data to the UI boiz
            reputationChangeText.text = $"{LocalizationManager.GetUIText("UI_reputation_label")} " +
                                        $"{LocalizationManager.GetUIText("UI_change_label")}: " +
                                        $"{(data.reputationChange > 0 ? "+" : "")}{data.reputationChange}%";
            favorPointsGainedText.text = $"{LocalizationManager.GetUIText("UI_king_favorPoints")} {LocalizationManager.GetUIText("UI_gained")}: {data.pointsGained}";
            favorPointsNow.text = $"{LocalizationManager.GetUIText("UI_king_favorPoints")} {RoyaltyManager.instance.favorPoints}";
            
            // Render the speech bubble based on how well we satisfied the king's needs
            if (GameManager.instance.IsGameOver() && GameManager.instance.GetGameOverTrigger() == GameOverTrigger.RoyalRelationship)
            {
                speechBubble.OpenWithText(LocalizationManager.GetUIText("UI_king_speech_report_failedGame"));
            }
            else
            {
                // Reply key suffix: 0 for a reputation loss, 1 for no change, 2 for a gain.
                int response = 0;
                if(data.reputationChange == 0)
                {
                    response = 1;
                } else if (data.reputationChange > 0)
                {
                    response = 2;
                }
                speechBubble.OpenWithText(LocalizationManager.GetUIText("UI_king_speech_report_" + response));
            }

            // Get the reputation from either the previous report, or the reputation beginning of time
            float previousReputation = 0;
            // Uses the second-to-last entry, or 0 when fewer than two reports exist. The bar is
            // set to this value without animation so that the later call, which animates in this
            // branch, moves from it to the new value.
            if (allData.Count - 2 >= 0)
            {
                previousReputation = allData[allData.Count - 2].finalReputation;
            }

            reputationBar.SetBarValue11(previousReputation, false);
        }
        else if (data == null)
        {
            speechBubble.OpenWithText(LocalizationManager.GetUIText("UI_king_speech_report_noReport"));
        }
        
        // Get the correct reputation - if this is an old tax, we want to use its value, else we want to use the current value
        float rep = RoyaltyManager.instance.GetRulerToRoyalRelationship();
        // An old report shows its own final reputation; the newest one shows the live value.
        if (data != null && IsOld())
        {
            rep = data.finalReputation;
        }
        // Shifts rep by 1 and halves it, so -1, 0 and 1 become 0, 0.5 and 1. For example, rep 0.6
        // gives 0.8 and a bucket of RoundToInt(1.6) = 2, which selects the hover key ending in _2.
        float reputation01 = (rep + 1) / 2f;
        kingPortraitImage.SetImageByPercentage(reputation01);
        reputationBar.SetBarValue11(rep, triggeredReport && !triggerFirstGoals);

        int reputationBucket = Mathf.RoundToInt(reputation01 * 2);
        reputationOnHoverTooltip.variants[0].key = $"UI_king_reputation_hover_{reputationBucket}";
    }

    bool IsOld()
    {
        // Any report other than the last entry counts as old, including the one shown for
        // confirmation after a triggered report.
        return !(reportIndex == allData.Count - 1);
    }
    
    private void RefreshTaxes()
    {
        // We no longer want to show any "bonus" equipment
        foreach (UIKingTaxSoldierEquipmentItem eq in bonusEquipmentItems)
        {
            Destroy(eq.gameObject);
        }
        bonusEquipmentItems = new List<UIKingTaxSoldierEquipmentItem>();
        
        // Start by hiding all categories and clearing content
        foreach (var kvp in categoryItems)
        {
            // Every category is reset before any is hidden; categories with delivered rows are
            // switched back on further down.
            kvp.Value.ResetCategoryContent();
        }
        foreach (var kvp in categoryItems)
        {
            kvp.Value.gameObject.SetActive(false);
        }

        resourcesCompletedBar.gameObject.SetActive(allData.Count > 0);
        combatPowerCompletedBar.gameObject.SetActive(allData.Count > 0);
        
        resourcesCheckmark.gameObject.SetActive(allData.Count > 0);
        regimentsCheckmark.gameObject.SetActive(allData.Count > 0);
        // The paging buttons are hidden at either end, which keeps NextTaxes and PreviousTaxes
        // from moving reportIndex out of range.
        previousTaxes.gameObject.SetActive(reportIndex - 1 >= 0);
        nextTaxes.gameObject.SetActive(reportIndex + 1 < allData.Count);
        reportOfYearText.gameObject.SetActive(false);

        bool hasSoldiers = false;
        bool hasResources = false;
        if (allData.Count > 0)
        {
            KingsYearlyTaxData data = allData[reportIndex];
            hasResources = data.receivedResources.Count > 0;
            hasSoldiers = data.combatPowerRequested > 0;
            
            bool moneyTaxRequested = (data.resourceValueRequested > 0);
            
            reportOfYearText.text = $"{LocalizationManager.GetUIText("UI_king_reportGoals")} {data.year.ToString()}";
            reportOfYearText.gameObject.SetActive(true);
            requestedValue.SetMoney(data.resourceValueRequested);
            deliveredValue.SetMoney(data.resourceValueDelivered);
            float resourcesPercentage = 1;
            if (moneyTaxRequested)
            {
                // When nothing was requested the bar counts as complete; otherwise it is delivered
                // over requested, clamped, so 150 of 200 gives 0.75 and 250 of 200 gives 1.
                resourcesPercentage = Mathf.Clamp01(data.resourceValueDelivered / (float)data.resourceValueRequested);
            }
            
            resourcesCompletedBar.SetBarValue01(resourcesPercentage, false);
            resourcesCheckmark.sprite = resourcesPercentage >= 1 ? completedSprite : notCompletedSprite;
            foreach (var ks in data.receivedResources)
            {
                // Received resources that have no row from InitForCache are skipped.
                if (resourceListItemsDict.ContainsKey(ks.Key))
                {
                    resourceListItemsDict[ks.Key].SetAmount(ks.Value);   
                }
            }

            float regimentsPercentage = 1;
            if (hasSoldiers)
            {
                // Follows the same rule as resources: 30 of 40 combat power gives 0.75, and no
                // request counts as complete.
                regimentsPercentage = Mathf.Clamp01(data.combatPowerDelivered / (float) data.combatPowerRequested);
            }
            
            combatPowerRequested.text = $"{LocalizationManager.GetUIText("UI_RequestedCombatPower")} {data.combatPowerDelivered} / {data.combatPowerRequested}";
            combatPowerCompletedBar.SetBarValue01(regimentsPercentage, false);
            regimentsCheckmark.sprite = regimentsPercentage >= 1 ? completedSprite : notCompletedSprite;

            // Now show the equipment - again, only need to be shown once, as the equipment is held by the King
            if (data.bonusEquipment != null && data.bonusEquipment.Count > 0)
            {
                foreach (var eq in data.bonusEquipment)
                {
                    // Copies the template item and activates each copy explicitly.
                    GameObject resGo = Instantiate(bonusEquipmentItem.gameObject, bonusEquipmentContent);
                    UIKingTaxSoldierEquipmentItem equipment = resGo.GetComponent<UIKingTaxSoldierEquipmentItem>();
                    equipment.SetEquipment(eq);
                    resGo.gameObject.SetActive(true);
                    bonusEquipmentItems.Add(equipment);
                }
            }
            
            // Enable categories that should be visible - filtering which items are displayed & which categories
            foreach (var kvp in resourceListItems)
            {
                // A category is shown only if at least one of its rows holds an amount above zero.
                bool cat = false;
                foreach (UIKingTaxResourceListItem item in kvp.Value)
                {
                    if (item.resAmount > 0)
                    {
                        cat = true;
                        break;
                    }   
                }
                categoryItems[kvp.Key].gameObject.SetActive(cat);
            }
        }
        else
        {
            // With no reports, the totals read zero and all categories stay hidden.
            requestedValue.SetMoney(0);
            deliveredValue.SetMoney(0);
            combatPowerRequested.text = $"{LocalizationManager.GetUIText("UI_RequestedCombatPower")} 0 / 0";
        }
        
        oldTaxesImage.enabled = IsOld();
        // The bonus equipment area follows whether soldiers were requested, not whether any
        // equipment exists.
        bonusEquipmentParent.gameObject.SetActive(hasSoldiers);
        noResourcesReceived.gameObject.SetActive(!hasResources);
        noSoldiersRequested.gameObject.SetActive(!hasSoldiers);
    }

    private void NextTaxes()
    {
        // Paging always refreshes as a non-triggered view, so it shows no confirm button and no
        // reputation reply.
        reportIndex += 1;
        RefreshTaxes();
        RefreshRoyalty(false, false);
    }
    
    private void PreviousTaxes()
    {
        reportIndex -= 1;
        RefreshTaxes();
        RefreshRoyalty(false, false);
    }

    public void OnCustomDeliveryClicked()
    {
        UIFinancesBook book =
            UIManager.instance.InstantiateUIDialogue(UIDialogueName.FinancesBook) as UIFinancesBook;
        book.Init(FinancesTabName.Send, RoyaltyManager.instance.royalFamily);
        book.Open();
    }
    
    private void OnTaxesConfirmed()
    {
        previousTaxes.interactable = true;
        nextTaxes.interactable = true;
        // Advances to the newest entry and announces it with the goals speech. If it is already
        // there, or the game was lost through the royal relationship, the bubble is closed
        // instead.
        if (reportIndex < allData.Count-1 && (!GameManager.instance.IsGameOver() || GameManager.instance.GetGameOverTrigger() != GameOverTrigger.RoyalRelationship))
        {
            reportIndex += 1;
            speechBubble.OpenWithText(LocalizationManager.GetUIText("UI_king_speech_goals"), false);
        }
        else
        {
            speechBubble.Close();
        }
        RefreshTaxes();
        RefreshRoyalty(false, false);
        // Activating the close button is what lets Close succeed from now on.
        closeButton.gameObject.SetActive(true);
    }

    public void Open()
    {
        // Open recreates reportClosed, so any listeners added to it before Open are dropped.
        closeButton.onClick.AddListener(() => { UIManager.instance.CloseUIDialogue(this); });
        UIDeskScreenScript.Render();
        reportClosed = new UnityEvent();
    }

    public bool Close(bool forceClose)
    {
        // Close refuses while the close button is inactive; in this class, only OnTaxesConfirmed
        // activates it.
        if (!closeButton.gameObject.activeSelf)
        {
            return false;
        }
        CloseTab();
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        reportClosed.Invoke();
        return true;
    }
    
    public UIDialogueName GetName()
    {
        return UIDialogueName.KingsReport;
    }

    private void CloseTab()
    {
    }
}
