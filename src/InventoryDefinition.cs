/*
 * Defines an inventory type as an asset: which resources it accepts, its capacity and whether it
 * holds equipment. Two helpers rebuild the allowed list from every ResourceDefinition under the
 * Resources folder, and OnValidate forces the capacity cap for infinite inventories.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "InventoryDefinition", menuName = "Definitions/Inventory")]
public class InventoryDefinition : ScriptableObject
{
    /// <summary>
    /// This cap is written into maxCapacity for infinite inventories. It fits within an int, whose
    /// maximum is about 2.1 billion.
    /// </summary>
    public static int MAX_INVENTORY_CAPACITY = 999999999;

    public InventoryType inventoryType;
    public List<ResourceDefinition> allowedResources;

    public bool isInfinite;
    [ConditionalField(nameof(isInfinite), false, false)]
    public int maxCapacity;

    public bool canHaveEquipment;

    public void AllowAllResources()
    {
        ResourceDefinition[] resourceDefs = Resources.LoadAll<ResourceDefinition>("ScriptableObjects/ResourceDefinitions");
        // The list is replaced, not merged, so hand-picked entries are lost. Uncountable
        // resources, Undefined and the three coin types are left out.
        allowedResources = new List<ResourceDefinition>();
        foreach (ResourceDefinition resDef in resourceDefs)
        {
            if (
                !resDef.uncountable
                && resDef.resourceName != ResourceName.Undefined
                && resDef.resourceName != ResourceName.CopperCoins
                && resDef.resourceName != ResourceName.SilverCoins
                && resDef.resourceName != ResourceName.GoldCoins
            )
            {
                allowedResources.Add(resDef);
            }
        }
    }

    public void AllowAllGroundResources()
    {
        ResourceDefinition[] resourceDefs = Resources.LoadAll<ResourceDefinition>("ScriptableObjects/ResourceDefinitions");
        allowedResources = new List<ResourceDefinition>();
        foreach (ResourceDefinition resDef in resourceDefs)
        {
            // Same filter as AllowAllResources, plus the resource must have at least one ground
            // sprite.
            if (
                !resDef.uncountable
                && resDef.resourceName != ResourceName.Undefined
                && resDef.resourceName != ResourceName.CopperCoins
                && resDef.resourceName != ResourceName.SilverCoins
                && resDef.resourceName != ResourceName.GoldCoins
                && resDef.groundSprites.Length > 0
            )
            {
                allowedResources.Add(resDef);
            }
        }
    }

    private void OnValidate()
    {
        // Only the infinite case is forced. Turning isInfinite off leaves the cap value in
        // maxCapacity until it is edited.
        if (isInfinite)
        {
            maxCapacity = MAX_INVENTORY_CAPACITY;
        }
    }
}
