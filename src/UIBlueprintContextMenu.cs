/*
 * Shows a world-anchored menu for one blueprint: its tier, its builder, its place in the
 * construction queue, its material and money needs, and a hint about why it is or is not
 * progressing. Init binds the blueprint and subscribes to its prioritizing module's change event,
 * which only sets a dirty flag. Update then rebuilds the whole view through Refresh, which Open
 * also calls. Refresh stores the responsible and building organizations that OnOpenQueue later
 * reads, so the report button depends on a Refresh having run.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class UIBlueprintContextMenu : MonoBehaviour, IUIDialogue
{
    public UIContextMenu UIContextMenuScript;
    public TMP_Text title;
    public TMP_Text hint;
    public TMP_Text positionInQueue;
    public Button openQueueButton;
    public TMP_Text servicedByFamily;
    public Image tierIcon;
    public TMP_Text constructionTier;
    public UIResourceTupleItem missingResourcesList;
    public RectTransform missingMaterialContent;
    public UIButtonSwitch prioritizeSwitch;

    public GameObject costsWrapper;
    public MoneyDisplay constructionFee;
    public MoneyDisplay requiredFunds;
    public Image requiredFundsIcon;
    public Sprite sufficientFundsIcon;
    public Sprite insufficientFundsIcon;
    public UIOnHoverTooltip requiredFundsTip;
    public UIOnHoverTooltip constructionFeeTip;
    public UIOnHoverTooltip blueprintDetailHover;

    public Button cancelBP;

    Blueprint blueprint;
    AvailableBlueprintsModule blueprintModule;
    /// <summary>
    /// Rows spawned from the missingResourcesList template by the last Refresh; each Refresh
    /// destroys them and starts a new list, so rows never accumulate.
    /// </summary>
    List<GameObject> currentItems;
    ActiveOrganization responsibleFamily;
    ActiveOrganization buildingFamily;
    /// <summary>
    /// Set by the module change event and cleared in Update after refreshing, so several changes
    /// within one frame cause a single rebuild.
    /// </summary>
    bool isDirty;

    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public void Awake()
    {
        openQueueButton.onClick.AddListener(OnOpenQueue);
        prioritizeSwitch.onValueChanged.AddListener(OnPrioritize);
        cancelBP.onClick.AddListener(OnCancelBuildingClick);
    }

    public void OnPrioritize(bool val)
    {
        if (val)
        {
            blueprintModule.MarkBlueprintAsPrioritized(blueprint);
        } else
        {
            blueprintModule.UnmarkBlueprintAsPrioritized(blueprint);
        }
    }

    public void OnOpenQueue()
    {
        // The Construction tab is filtered to the responsible organization only when the blueprint
        // has an owning zone, and is opened with null otherwise; responsibleFamily is the value
        // stored by the last Refresh.
        UIAccountingReport uiAccountingReport = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport, false) as UIAccountingReport;
        if (blueprint.GetOwningZone() != null)
        {
            uiAccountingReport.Init(AccountingReportTabName.Construction, responsibleFamily);
        } else
        {
            uiAccountingReport.Init(AccountingReportTabName.Construction, null);
        }
        uiAccountingReport.Open();
    }

    public bool IsCached()
    {
        return false;
    }

    public void InitForCache()
    {

    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.BlueprintContextMenu;
    }

    public void Init(Vector3 worldPosition, Blueprint blueprint)
    {
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);
        UIContextMenuScript.Initialize(worldPosition);
        this.blueprint = blueprint;
        // Detaches from a previously bound module, if any, so rebinding this menu to another
        // blueprint does not leave an old listener marking it dirty.
        if(blueprintModule != null)
        {
            blueprintModule.OnBlueprintModuleChanged.RemoveListener(MarkAsDirty);
        }
        blueprintModule = blueprint.GetPrioritizingModule();
        blueprintModule.OnBlueprintModuleChanged.AddListener(MarkAsDirty);
    }

    public void MarkAsDirty()
    {
        isDirty = true;
    }

    public void Refresh()
    {
        if (blueprint != null)
        {
            if (currentItems != null)
            {
                // Rows from the previous Refresh are removed before rebuilding; currentItems is
                // null only before the first Refresh.
                foreach (GameObject g in currentItems)
                {
                    Destroy(g);
                }
            }

            blueprintDetailHover.buildMenuAsset = blueprint.GetBuildableObjectAsset();
            title.text = blueprint.GetBuildableObjectAssetName();
            currentItems = new List<GameObject>();

            BuildableTierName tier = blueprint.GetBuildableTier();
            tierIcon.sprite = blueprint.GetBuildableTierDefinition().tierIcon;
            constructionTier.text = LocalizationManager.GetDisplayName(tier);

            responsibleFamily = blueprint.GetBlueprintResponsibleOrganization();
            buildingFamily = blueprint.ExternalBuildingActiveOrganization;
            // && binds tighter than ||, so the responsible organization becomes the builder when
            // no external builder is set and the tier is Default, or whenever it can build this
            // tier itself, replacing any external builder.
            if(buildingFamily == null && tier == BuildableTierName.Default || responsibleFamily.CanBuildBuildableTier(tier))
            {
                buildingFamily = responsibleFamily;
            }

            // The serviced-by line is hidden for Default-tier blueprints; in that case the branch
            // above has already given buildingFamily a value, so the name lookup below has an
            // organization to read.
            servicedByFamily.gameObject.SetActive(!(blueprint.GetBuildableTierDefinition().buildableTierName == BuildableTierName.Default));
            if (blueprint.GetBuildableTierDefinition().buildableTierName == BuildableTierName.Default || buildingFamily != null)
            {
                servicedByFamily.text = LocalizationManager.GetUIText("BlueprintOrderedTo") + ": " + buildingFamily.GetOrganizationName();
            } else if(buildingFamily == null)
            {
                servicedByFamily.text = LocalizationManager.GetUIText("BlueprintWaitingForOrder");
            }

            // counter becomes the 1-based queue position and stays 0 for a started blueprint; fees
            // sums the construction fees of every queued blueprint up to and including this one.
            // Example: groups [[A, B], [C]] with target C give counter 3 and fees A+B+C. When the
            // blueprint is not found, counter ends one past the queue length and fees covers the
            // whole queue.
            int counter = 0;
            int fees = 0;
            bool found = false;
            if(blueprintModule.startedBlueprints.Contains(blueprint))
            {
                found = true;
            } else
            {
                counter = 1;
                foreach (var item in blueprintModule.blueprintPriorityList)
                {
                    foreach (var bp in item.blueprints)
                    {
                        fees += bp.GetConstructionFee();
                        if(bp == blueprint)
                        {
                            found = true;
                            break;
                        }
                        counter++;
                    }
                    if(found)
                    {
                        break;
                    }
                }
            }
            // Free money of the responsible organization; it is compared below against the
            // cumulative fees, not against this blueprint's fee alone.
            int funds = responsibleFamily.inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money);
        
            if (!found)
            {
                Logger.LogAllError("Could not locate blueprint in a blueprint module!" + "\nOwning family: " + responsibleFamily.GetOrganizationName() + "\nBuilder family: " + (buildingFamily != null ? buildingFamily.GetOrganizationName() : " NULL"));
            }
            
            // The prioritize switch exists only for queued blueprints; a started one shows the
            // Started label instead.
            prioritizeSwitch.gameObject.SetActive(counter > 0);
            if(counter == 0)
            {
                positionInQueue.text = LocalizationManager.GetUIText("UI_Started");
            } else
            {
                prioritizeSwitch.SetIsOnWithoutNotify(blueprintModule.IsBlueprintPrioritized(blueprint), false);
                positionInQueue.text = LocalizationManager.GetUIText("UI_Priority") + ": " + counter.ToString();
            }

            // Money figures show only when no organization builds the blueprint; then the rows
            // list the full resource cost, otherwise they list supplied against required amounts.
            costsWrapper.gameObject.SetActive(buildingFamily == null);
            if (buildingFamily == null)
            {
                foreach (ResourceCostTuple itm in blueprint.GetResourceCost())
                {
                    GameObject instantiatedObj = Instantiate(missingResourcesList.gameObject, missingMaterialContent);
                    instantiatedObj.GetComponent<UIResourceTupleItem>().SetResource(itm.first, itm.second);
                    instantiatedObj.SetActive(true);
                    currentItems.Add(instantiatedObj);
                }

                int howMuchMoney = 0;
                int blueprintConstructionFee = 0;
                int constructionPurchaseFee = 0;
                blueprint.GetConstructionFeeParts(out howMuchMoney, out blueprintConstructionFee, out constructionPurchaseFee);
                // The shown fee adds the material money and the blueprint fee; the purchase fee
                // part is not included.
                constructionFee.SetMoney(howMuchMoney + blueprintConstructionFee);
                constructionFeeTip.blueprint = blueprint;
                requiredFunds.SetMoney(fees);
                requiredFundsTip.SetAmountValue(fees);
                requiredFundsTip.activeOrganization = responsibleFamily;
                // Example: funds 100, an earlier queued fee of 60 and this fee of 50 give fees
                // 110, so the insufficient icon shows although 50 alone is affordable; the same
                // comparison chooses the not-enough-funds hint below.
                requiredFundsIcon.sprite = funds >= fees ? sufficientFundsIcon : insufficientFundsIcon;
            } else
            {
                foreach (ResourceSupplyTuple itm in blueprint.GetSuppliedResources())
                {
                    GameObject instantiatedObj = Instantiate(missingResourcesList.gameObject, missingMaterialContent);
                    instantiatedObj.GetComponent<UIResourceTupleItem>().SetResourceOutOfAmount(itm.first, itm.second.first, itm.second.second);
                    instantiatedObj.SetActive(true);
                    currentItems.Add(instantiatedObj);
                }
            }
        
            // Only the first matching hint shows, in this order: ignored, unreachable at the
            // current world time, no valid access point, the purchase cases when nobody builds it,
            // then supply, then reservation.
            if (blueprint.IsInIgnoreMode())
            {
                hint.text = LocalizationManager.GetUIText("UI_BPError_IsIgnored");
            } else if(blueprint.IsMarkedInaccessible(GameManager.instance.GetWorldTime()))
            {
                hint.text = LocalizationManager.GetUIText("UI_BPError_ConstructionUnreachable");
            } else if(!blueprint.IsAnyAccessPointValid())
            {
                hint.text = LocalizationManager.GetUIText("UI_BPError_ConstructionBlocked");
            } else if(buildingFamily == null)
            {
                if (fees > funds)
                {
                    hint.text = LocalizationManager.GetUIText("UI_BPError_NotEnoughFundsToPurchase");
                }
                else if (!ValidConstructionFamilyHasOpenStorefront())
                {
                    hint.text = LocalizationManager.GetUIText("UI_BPError_NoValidConstructionFamily");
                } else
                {
                    hint.text = LocalizationManager.GetUIText("UI_BPError_WaitingForPurchase");
                }
            } else if(blueprint.GetSuppliedRatio() < 1f)
            {
                // Short supply is split into material that cannot be supplied at all and material
                // that can be supplied but is still waiting its turn.
                if(!blueprint.HasResourcesToBeSupplied(blueprintModule, buildingFamily))
                {
                    hint.text = LocalizationManager.GetUIText("UI_BPError_MissingMaterial");
                } else
                {
                    hint.text = LocalizationManager.GetUIText("UI_BPError_WaitingToBePrioritized");
                }
            } else if(!blueprint.IsReserved())
            {
                hint.text = LocalizationManager.GetUIText("UI_BPError_WaitingToBePrioritized");
            } else
            {
                hint.text = LocalizationManager.GetUIText("UI_BPError_CurrentlyPrioritized");
            }
            
        }
    }

    void OnCancelBuildingClick()
    {
        if (blueprint != null)
        {
            blueprint.TryRemove();
        }
    }

    /// <summary>
    /// True when any open village store has an owner able to build this blueprint's tier; stores
    /// without an owner are skipped.
    /// </summary>
    bool ValidConstructionFamilyHasOpenStorefront()
    {
        HashSet<StructureBehavior.StoreBehavior> openStores = MarketManager.instance.villageOpenStores;
        BuildableTierName tier = blueprint.GetBuildableTier();
        foreach (StructureBehavior.StoreBehavior store in openStores)
        {
            ActiveOrganization storeOwner = store.GetOwningOrganization();
            if (storeOwner != null && storeOwner.CanBuildBuildableTier(tier))
            {
                return true;
            }
        }
        return false;
    }

    public void Open()
    {
        Refresh();
    }

    public bool Close(bool forceClose)
    {
        // Unsubscribes before destroying so that later module changes no longer reach this
        // destroyed menu; the close is always reported as done.
        if(blueprintModule != null)
        {
            blueprintModule.OnBlueprintModuleChanged.RemoveListener(MarkAsDirty);
        }
        Destroy(gameObject);
        return true;
    }

    public void Update()
    {
        if (isDirty)
        {
            Refresh();
            isDirty = false;
        }
    }
}
