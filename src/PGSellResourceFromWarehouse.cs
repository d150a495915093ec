/*
 * A one-shot goal that completes when the local warehouse is set to sell a resource in Specific
 * mode at an amount of at least the required number. When the goal is for free selling, the
 * pricing type must also be Free. The goal is not a counter, its target is 1, and its completion
 * flag is saved. ActivateGoal listens for warehouse resource changes, then either restores an
 * earlier completion or checks the current warehouse state once. Nothing here undoes completion
 * after it happens.
 */
using UnityEngine;
using UnityEngine.Events;

public class PGSellResourceFromWarehouse : PlayerGoal
{
    private ResourceName resourceToCheck;
    private int amountToCheck;
    private bool sellForFree;
    public PGSellResourceFromWarehouse(ResourceName resourceToCheck, int amount, bool forFree) : base(null, LocalizationManager.GetUIText("PGOfferResource") + " " + amount.ToString() + " " +
                                                                            LocalizationManager.GetUIText("PGOfResource") +  " " + LocalizationManager.GetDisplayName(resourceToCheck) + " " + LocalizationManager.GetUIText("PGFromYourWarehouse") + 
                                                                            (forFree ? " " + LocalizationManager.GetUIText("PGForFree") : ""), new TutorialSequenceLinkedData(forFree ? GlowSequenceID.SellForFree : GlowSequenceID.SellOnMarket, GlowSequenceID.Undefined, ZoneName.Undefined, StructureName.Undefined, resourceToCheck, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined), TutorialChapters.Undefined)
    {
        this.amountToCheck = amount;
        this.resourceToCheck = resourceToCheck;
        this.sellForFree = forFree;
        this.counter = 0;
        this.target = 1;
        this.isCounterType = false;
        // Marks completion for saving; ActivateGoal treats a non-zero completionTime as an earlier
        // completion.
        this.serializeCompletionFlag = true;
        this.UpdateUIText();
    }
    public override void ActivateGoal()
    {
        MarketManager.instance.warehouseResourceChangeEvent.AddListener(OnWarehouseItemChange);
        // A completion restored from earlier is applied without checking the warehouse again, even
        // if its settings have changed since.
        if (this.completionTime != 0)
        {
            this.UpdateUIText();
            this.CompleteGoal();
        }
        else
        {
            this.OnWarehouseItemChange(this.resourceToCheck);
        }
    }
    public override void DeactivateGoal()
    {
        MarketManager.instance.warehouseResourceChangeEvent.RemoveListener(OnWarehouseItemChange);
        if (this.uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            this.uiItem = null;
        }
    }
    /// <summary>
    /// Ignores changes to other resources and does nothing once the goal is completed.
    /// </summary>
    public void OnWarehouseItemChange(ResourceName resourceName)
    {
        if (resourceName == this.resourceToCheck && !IsCompleted())
        {
            WarehouseMarketMode mode = MarketManager.instance.GetLocalWarehouseMarketMode(this.resourceToCheck);
            WarehousePricingType pricing = MarketManager.instance.GetLocalWarehousePricingType(this.resourceToCheck);
            int price = MarketManager.instance.GetLocalWarehouseSellAmount(this.resourceToCheck);
            // With amountToCheck 10, a sell amount of 12 passes and 8 fails; the mode must be
            // Specific in both cases.
            if (mode == WarehouseMarketMode.Specific && price >= amountToCheck)
            {
                // A free-selling goal returns here without completing when pricing isn't Free, and
                // waits for the next warehouse change.
                if (sellForFree && pricing != WarehousePricingType.Free)
                {
                    return;
                }
                
                this.UpdateUIText();
                this.CompleteGoal();
            }
        }
    }
}
