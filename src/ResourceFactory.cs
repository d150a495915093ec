/*
 * Builds lookup tables from resource and inventory definitions once, in the constructor, and then
 * creates the runtime objects that use them: resources, default inventory contents, inventories,
 * resource tickets and cart GameObjects. The constructor fills the resource tables first, then the
 * inventory tables, then creates two empty scene GameObjects. Most query methods read a dictionary
 * directly, so they throw KeyNotFoundException for a name that has no definition. Getters that
 * return lists or sets hand out the internal instances, so a caller that modifies one changes the
 * factory's table.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Tilemaps;
using System;

[System.Serializable]
public class ResourceFactory{
    /// <summary>
    /// One definition per resource name. A repeated resourceName in the constructor array makes
    /// Dictionary.Add throw.
    /// </summary>
    private Dictionary<ResourceName, ResourceDefinition> resourceDefinitionLib;
    /// <summary>
    /// Every ResourceType enum value has a list, possibly empty. The countables table below holds
    /// only the resources whose uncountable flag is false.
    /// </summary>
    private Dictionary<ResourceType, List<ResourceName>> resourcetypeLib;
    private Dictionary<ResourceType, List<ResourceName>> resourcetypeCountablesLib;
    private Dictionary<InventoryType, InventoryDefinition> inventoryDefinitionLib;
    /// <summary>
    /// The reverse of inventoryDefinitionLib. Every ResourceName enum value maps to the inventory
    /// types whose allowedResources contain it, or to an empty list if none do.
    /// </summary>
    private Dictionary<ResourceName, List<InventoryType>> resourceToInventoryTypeLib;
    /// <summary>
    /// Every CookingIngredient enum value maps to its resources. Undefined is a key too, but no
    /// resource is ever added to it.
    /// </summary>
    private Dictionary<CookingIngredient, List<ResourceName>> cookingIngredientToResourceLib;
    private HashSet<ResourceName> cookingIngredients;
    /// <summary>
    /// Every LuxuryTier value has a set of resource names, filled from each definition's
    /// luxuryTier.
    /// </summary>
    private Dictionary<LuxuryTier, HashSet<ResourceName>> luxuryTierSets;
    /// <summary>
    /// Empty scene GameObjects created in the constructor. New carts are parented under
    /// cartGroupingGO.
    /// </summary>
    private GameObject groupingGO, cartGroupingGO;
    private GameObject draggedResourcePrefab, cartPrefab;
    private List<ResourceName> noblementSuppliedResources;
    private List<ResourceName> countableResources;
    /// <summary>
    /// The same entries as countableResources, except that Money is swapped for the three coin
    /// resources.
    /// </summary>
    private List<ResourceName> countableResourcesWithMoneyAsCoins;
    private List<ResourceName> uncountableResources;
    public ResourceFactory(GameObject basePrefab, ResourceDefinition[] resourceDefinitions, InventoryDefinition[] inventoryDefinitions, GameObject cartPrefab) {
		CreateResourceDefinitionLib(resourceDefinitions);
        CreateInventoryDefinitionLib(inventoryDefinitions);
        groupingGO = new GameObject("Dragged Resources");
        cartGroupingGO = new GameObject("Carts");
		draggedResourcePrefab = basePrefab;
        this.cartPrefab = cartPrefab;
    }
	/// <summary>
	/// Works in three steps. It fills the name dictionary, then creates an empty container for
	/// every enum value, then sorts each definition into the containers in one loop. The containers
	/// must exist before the loop, because the loop indexes them directly.
	/// </summary>
	private void CreateResourceDefinitionLib(ResourceDefinition[] resourceDefinitions) {
        resourceDefinitionLib = new Dictionary<ResourceName, ResourceDefinition>();
        for (int i = 0; i < resourceDefinitions.Length; i++) {
            resourceDefinitionLib.Add(resourceDefinitions[i].resourceName, resourceDefinitions[i]);
        }

        resourcetypeLib = new Dictionary<ResourceType, List<ResourceName>>();
        resourcetypeCountablesLib = new Dictionary<ResourceType, List<ResourceName>>();
        // Because every enum value has an entry, GetResourceNamesOfResourceType returns an empty
        // list, rather than throwing, for a type that no definition uses.
        foreach (ResourceType resourceType in System.Enum.GetValues(typeof(ResourceType))) {
            resourcetypeLib.Add(resourceType, new List<ResourceName>());
            resourcetypeCountablesLib.Add(resourceType, new List<ResourceName>());
        }

        cookingIngredientToResourceLib = new Dictionary<CookingIngredient, List<ResourceName>>();
        foreach (CookingIngredient cookingIngredient in System.Enum.GetValues(typeof(CookingIngredient))) {
            cookingIngredientToResourceLib.Add(cookingIngredient, new List<ResourceName>());
        }

        luxuryTierSets = new Dictionary<LuxuryTier, HashSet<ResourceName>>();
        foreach (LuxuryTier tier in System.Enum.GetValues(typeof(LuxuryTier))) {
            luxuryTierSets.Add(tier, new HashSet<ResourceName>());
        }

        noblementSuppliedResources = new List<ResourceName>();
        countableResources = new List<ResourceName>();
        countableResourcesWithMoneyAsCoins = new List<ResourceName>();
        uncountableResources = new List<ResourceName>();
        cookingIngredients = new HashSet<ResourceName>();
        for (int i = 0; i < resourceDefinitions.Length; i++) {
            resourcetypeLib[resourceDefinitions[i].resourceType].Add(resourceDefinitions[i].resourceName);

            // Each resource goes into exactly one of the countable or uncountable lists.
            if(resourceDefinitions[i].uncountable == false){
                countableResources.Add(resourceDefinitions[i].resourceName);
                countableResourcesWithMoneyAsCoins.Add(resourceDefinitions[i].resourceName);
                resourcetypeCountablesLib[resourceDefinitions[i].resourceType].Add(resourceDefinitions[i].resourceName);
            }else{
                uncountableResources.Add(resourceDefinitions[i].resourceName);
            }
            
            luxuryTierSets[resourceDefinitions[i].luxuryTier].Add(resourceDefinitions[i].resourceName);
            
            // Undefined marks a resource that is not a cooking ingredient, so only the other
            // values are indexed.
            if(resourceDefinitions[i].cookingIngredient != CookingIngredient.Undefined){
                cookingIngredientToResourceLib[resourceDefinitions[i].cookingIngredient].Add(resourceDefinitions[i].resourceName);
                cookingIngredients.Add(resourceDefinitions[i].resourceName);
            }

            if (resourceDefinitions[i].suppliedToNoblemen) {
                noblementSuppliedResources.Add(resourceDefinitions[i].resourceName);
            }
        }

        // Example: if the countable definitions are Wood and Money, the list becomes Wood,
        // GoldCoins, SilverCoins, CopperCoins. Remove does nothing if Money is not countable. The
        // coins are appended whether or not they have definitions, so coins defined as countable
        // appear twice.
        countableResourcesWithMoneyAsCoins.Remove(ResourceName.Money);
        countableResourcesWithMoneyAsCoins.Add(ResourceName.GoldCoins);
        countableResourcesWithMoneyAsCoins.Add(ResourceName.SilverCoins);
        countableResourcesWithMoneyAsCoins.Add(ResourceName.CopperCoins);
    }
    /// <summary>
    /// Fills the inventory dictionary, then builds the reverse map. For every ResourceName enum
    /// value it scans every inventory's allowedResources, so the cost is the enum size times all
    /// allowed entries.
    /// </summary>
    private void CreateInventoryDefinitionLib(InventoryDefinition[] inventoryDefinitions) {
        inventoryDefinitionLib = new Dictionary<InventoryType, InventoryDefinition>();
        for (int i = 0; i < inventoryDefinitions.Length; i++) {
            inventoryDefinitionLib.Add(inventoryDefinitions[i].inventoryType, inventoryDefinitions[i]);
        }

        resourceToInventoryTypeLib = new Dictionary<ResourceName, List<InventoryType>>();
        //generate reverse lib. From resource to inventory type
        foreach (ResourceName resourceName in System.Enum.GetValues(typeof(ResourceName))) {
            List<InventoryType> inventoryTypes = new List<InventoryType>();
            //find inventory type that stores this resource type
            foreach (KeyValuePair<InventoryType, InventoryDefinition> item in inventoryDefinitionLib) {
                foreach (ResourceDefinition resDef in item.Value.allowedResources) {
                    if (resDef.resourceName == resourceName) {
                        inventoryTypes.Add(item.Key);
                        // The break stops at the first match, so an inventory appears once per
                        // resource even if its allowed list repeats that resource.
                        break;
                    }
                }
            }
            resourceToInventoryTypeLib.Add(resourceName, inventoryTypes);
        }
    }
    public Inventory CreateInventory(InventoryType type, IInventoryOwner inventoryOwner){
        // The new inventory starts with a zero-amount Resource for each of its definition's
        // allowed resources.
        return new Inventory(inventoryDefinitionLib[type], CreateDefaultResourceContent(type), inventoryOwner);
    }
    public Dictionary<ResourceName, Resource> CreateDefaultResourceContent(InventoryType type){
        Dictionary<ResourceName, Resource> resources = new Dictionary<ResourceName, Resource>();
        foreach (ResourceDefinition resDef in inventoryDefinitionLib[type].allowedResources) {
            // Add throws ArgumentException if allowedResources lists the same resource twice.
            resources.Add(resDef.resourceName, CreateResource(resDef.resourceName, 0));
        }
        return resources;
    }
    /// <summary>
    /// A name with no definition makes the lookup throw. The catch logs an error and returns null,
    /// so a caller such as CreateDefaultResourceContent would store a null entry.
    /// </summary>
    public Resource CreateResource(ResourceName name, int amount = 0){
        Resource resource = null;
        try{
            resource = new Resource(resourceDefinitionLib[name], amount, 0, 0);
        }catch{
            Logger.LogAllError("Failed loading data for: " + name);
        }
        return resource;
    }
    public Sprite GetGroundResourceSprite(ResourceName name, int lvl){
        // lvl indexes groundSprites directly, and a value outside the array throws
        // IndexOutOfRangeException. GetIsResourceGround reports whether the array has any entries.
        return resourceDefinitionLib[name].groundSprites[lvl];
    }
    public Sprite GetResourceIcon(ResourceName name){
        return resourceDefinitionLib[name].mainIcon;
    }
    public ResourceType GetResourceType(ResourceName name){
        return resourceDefinitionLib[name].resourceType;
    }
    public SeasonName GetResourcePrimarySeasons(ResourceName name){
        return resourceDefinitionLib[name].primarySeasons;
    }
    public bool IsResourceIngredient(ResourceName name){
        return resourceDefinitionLib[name].cookingIngredient != CookingIngredient.Undefined;
    }
    public CookingIngredient GetResourceIngredient(ResourceName resourceName){
        return resourceDefinitionLib[resourceName].cookingIngredient;
    }
    /// <summary>
    /// countableOnly selects between the two per-type tables. Either way the shared list is
    /// returned, not a copy.
    /// </summary>
    public List<ResourceName> GetResourceNamesOfResourceType(ResourceType resourceType, bool countableOnly){
        if (countableOnly) {
            return resourcetypeCountablesLib[resourceType];
        } else {
            return resourcetypeLib[resourceType];
        }
    }
    public List<ResourceName> GetCountableResourceNamesOfResourceType(ResourceType resourceType) {
        return resourcetypeCountablesLib[resourceType];
    }
    public int GetResourceWeight(ResourceName resource){
        return resourceDefinitionLib[resource].weightPerUnit;
    }
    public ResourceDefinition GetResourceDefinition(ResourceName resource){
        return resourceDefinitionLib[resource];
    }
    public Dictionary<ResourceName, ResourceDefinition> GetResourceDefinitionCollection(){
        return resourceDefinitionLib;
    }
    public Cart CreateCart(ActiveNPC owner){
        // The cart is registered in cartDB before its owner is set and Spawn runs, so Spawn runs
        // with both the ID and the owner assigned.
        Cart newCart = GameObject.Instantiate(cartPrefab, cartGroupingGO.transform).GetComponent<Cart>();
        newCart.id = EconomyManager.instance.cartDB.GetNewID();
        EconomyManager.instance.cartDB.AddToDB(newCart.id, newCart);
        newCart.owner = owner;
        newCart.Spawn();
        return newCart;
    }
    public Cart RestoreCart(CartSaveData cartSaveData) {
        // A restored cart is instantiated without a parent and is not added to cartDB here. Its ID
        // and owner come from LoadSaveData.
        Cart newCart = GameObject.Instantiate(cartPrefab).GetComponent<Cart>();
        newCart.LoadSaveData(cartSaveData).MoveNext();
        return newCart;
    }
    public int GetResourceStartingPrice(ResourceName resourceName) {
        return resourceDefinitionLib[resourceName].startingPrice;
    }
    public bool GetIsResourceGround(ResourceName resourceName) {
        return resourceDefinitionLib[resourceName].groundSprites.Length > 0;
    }
    public bool GetResourceIsMarketTradeable(ResourceName resource) {
        return resourceDefinitionLib[resource].isMarketTradeable;
    }
    public bool GetResourceIsWarehouseTradeable(ResourceName resource) {
        return resourceDefinitionLib[resource].isWarehouseTradeable;
    }
    public bool GetResourceIsInnTradeable(ResourceName resource) {
        return resourceDefinitionLib[resource].isInnTradeable;
    }
    /// <summary>
    /// True if the resource can be traded in at least one of market, warehouse or inn.
    /// </summary>
    public bool GetResourceIsAnyTradeable(ResourceName resource) {
        return resourceDefinitionLib[resource].isMarketTradeable 
            || resourceDefinitionLib[resource].isWarehouseTradeable 
            || resourceDefinitionLib[resource].isInnTradeable;
    }
    public int GetYearlyMinimumProduceAmountInSettlement(ResourceName resource) {
        return resourceDefinitionLib[resource].yearlyMinimumProduceAmountInSettlement;
    }
    public ResourceTicket RestoreResourceTicket(ResourceTicketSaveData resourceTicketSaveData) {
        ResourceTicket currTicket = new ResourceTicket();
        currTicket.LoadSaveData(resourceTicketSaveData).MoveNext();
        return currTicket;
    }
    /// <summary>
    /// The ID comes from the economy manager's ticket database, and the ticket is registered under
    /// it. RestoreResourceTicket registers nothing.
    /// </summary>
    public ResourceTicket CreateResourceTicket(IResourceReserver reserver, IInventoryOwner owner) {
        ResourceTicketDB resourceTicketDB = EconomyManager.instance.resourceTicketDB;
        int newID = resourceTicketDB.GetNewID();
        ResourceTicket resourceTicket = new ResourceTicket(reserver, owner, newID);
        resourceTicketDB.AddToDB(newID, resourceTicket);
        return resourceTicket;
    }
    public List<ResourceName> GetResourceNamesOfIngredientCategory(CookingIngredient category) {
        return cookingIngredientToResourceLib[category];
    }
    public List<InventoryType> GetInventoryTypesThatStoresResource(ResourceName resourceName) {
        return resourceToInventoryTypeLib[resourceName];
    }
    /// <summary>
    /// The carry weight is the inventory definition's maxCapacity.
    /// </summary>
    public int GetInventoryCarryWeight(InventoryType inventoryType) {
        return inventoryDefinitionLib[inventoryType].maxCapacity;
    }
    public bool ResourceIsTaxable(ResourceName resourceName) {
        return resourceDefinitionLib[resourceName].taxable;
    }
    /// <summary>
    /// The result comes from canBeRequestedInQuests, not from the taxable flag that
    /// ResourceIsTaxable reads.
    /// </summary>
    public bool ResourceIsKingTaxable(ResourceName resourceName) {
        return resourceDefinitionLib[resourceName].canBeRequestedInQuests;
    }
    public InventoryDefinition GetInventoryDefinition(InventoryType inventoryType) {
        return inventoryDefinitionLib[inventoryType];
    }
    public List<ResourceName> GetNoblemenSuppliedResources() {
        return noblementSuppliedResources;
    }
    public int GetDailyBaseMaxSellAmountPerFamily(ResourceName resourceName) {
        return resourceDefinitionLib[resourceName].dailyBaseMaxSellAmountPerFamily;
    }
    public float GetResourceEstimatedProduceAmountPerYear(ResourceName resourceName) {
        return resourceDefinitionLib[resourceName].estimatedProduceAmountPerYear;
    }
    public ResourceName GetAlcoholStackResource(ResourceName resourceName) {
        // Returns ResourceName.Undefined when the definition has no container resource.
        if (resourceDefinitionLib[resourceName].alcoholContainerResource != null) {
            return resourceDefinitionLib[resourceName].alcoholContainerResource.resourceName;
        }
        return ResourceName.Undefined;
    }
    /// <summary>
    /// Scans every definition on each call, unlike GetSetOfLuxuryTier, which reads a prepared set.
    /// The result follows dictionary order, and List.Contains is linear in the number of tiers.
    /// </summary>
    public List<ResourceName> GetResourcesOfLuxuryTier(List<LuxuryTier> luxuryTiers) {
        List<ResourceName> resources = new List<ResourceName>();
        foreach (KeyValuePair<ResourceName, ResourceDefinition> item in resourceDefinitionLib) {
            if (luxuryTiers.Contains(item.Value.luxuryTier)) {
                resources.Add(item.Value.resourceName);
            }
        }
        return resources;
    }
    public HashSet<ResourceName> GetSetOfLuxuryTier(LuxuryTier tier) {
        return luxuryTierSets[tier];
    }
    public List<ResourceName> GetCountableResourcesWithMoneyAsCoins() {
        return countableResourcesWithMoneyAsCoins;
    }
    public List<ResourceName> GetCountableResources() {
        return countableResources;
    }
    public List<ResourceName> GetUncountableResources() {
        return uncountableResources;
    }
    public HashSet<ResourceName> GetCookingIngredientResources() {
        return cookingIngredients;
    }
    public bool GetResourceIsTheftLootable(ResourceName resourceName) {
        return resourceDefinitionLib[resourceName].canBeLootedForThievery;
    }
    public bool IsSpecialStorageResourceWithRemoveOnTrashpile(ResourceName resourceName) {
        return resourceDefinitionLib[resourceName].specialStorageResourceWithRemoveOnTrashpile;
    }
    public bool IsForbiddenFromDonations(ResourceName resourceName) {
        return resourceDefinitionLib[resourceName].forbiddenFromDonations;
    }
}
