/*
 * Central economy service. On Awake it loads resource, inventory, equipment and recipe definitions
 * from Resources and builds the factories and databases that most methods forward to. Loading
 * restores ticket, cart, trashpile and delivery databases, the equipment ID counter, production
 * trackers and market policies. AfterLoadingFinished then fills default policies and subscribes to
 * production, tax and season events. Production events accumulate in currentGlobalResourceTracker,
 * which each season tick files under the previous season and replaces. The market estimation
 * methods turn yearly produce figures and crop or tree season masks into per-day supply, demand
 * and stock arrays.
 */
using ProjectDawn.Collections;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EconomyManager : MonoBehaviour, ISerializable
{
    public static EconomyManager instance;

    public GameObject trashpilePrefab; //on the ground resources prefab

    public ResourceFactory resourceFactory;
    EquipmentFactory equipmentFactory;
    TrashpileFactory trashpileFactory;
    public TrashpileDB trashpileDB;

    public Transform trashpilesTransform;

    public ResourceTicketDB resourceTicketDB;
    public DeliveryDB deliveryDB;
    public DeliveryFactory deliveryFactory;

    public GameObject draggedResourcePrefab;
    public GameObject cartPrefab;

    public ResourceManipulatedEvent resourceDonatedEvent;
    public ResourceManipulatedEvent resourceSeizedEvent;

    public CartDB cartDB;

    public GlobalProducedData currentGlobalResourceTracker; //Updated since the last wold tick
    /// <summary>
    /// Finished production data per season. OnSeasonTick replaces entries, and
    /// GetTotalProducedLastYear sums them.
    /// </summary>
    public Dictionary<SeasonName, GlobalProducedData> globalResourceTracker;

    public Dictionary<string, ProductionRecipe> productionRecipesLibrary;

    /// <summary>
    /// Per-resource trading flags. They are saved as parallel arrays, and after loading every
    /// countable resource gets a default entry.
    /// </summary>
    public Dictionary<ResourceName, ResourceMarketPolicies> resourceMarketPolicies;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // If a different manager was registered first, that component is destroyed and the
            // static reference moves to this one.
            Destroy(instance);
            instance = this;
        }

        ResourceDefinition[] resourceDefinitions = Resources.LoadAll<ResourceDefinition>("ScriptableObjects/ResourceDefinitions");
        InventoryDefinition[] inventoryDefinitions = Resources.LoadAll<InventoryDefinition>("ScriptableObjects/InventoryDefinitions");
        EquipmentDefinition[] equipmentOptions = Resources.LoadAll<EquipmentDefinition>("ScriptableObjects/EquipmentDefinitions");
        ProductionRecipe[] productionRecipes = Resources.LoadAll<ProductionRecipe>("ScriptableObjects/ProductionRecipes");

        resourceFactory = new ResourceFactory(draggedResourcePrefab, resourceDefinitions, inventoryDefinitions, cartPrefab);
        equipmentFactory = new EquipmentFactory(equipmentOptions);
        trashpileFactory = new TrashpileFactory(trashpilePrefab);
        deliveryFactory = new DeliveryFactory();
        deliveryDB = new DeliveryDB();

        productionRecipesLibrary = new Dictionary<string, ProductionRecipe>();
        // Market policies start empty here. AfterLoadingFinished adds a default entry for each
        // countable resource that lacks one.
        resourceMarketPolicies = new Dictionary<ResourceName, ResourceMarketPolicies>();
        foreach (ProductionRecipe productionRecipe in productionRecipes)
        {
            // Recipes are keyed by asset name. Two recipe assets with the same name make
            // Dictionary.Add throw, which stops Awake.
            productionRecipesLibrary.Add(productionRecipe.name, productionRecipe);
        }

        cartDB = new CartDB();

        trashpileDB = new TrashpileDB();
        trashpilesTransform = new GameObject("Trashpiles").transform;

        resourceTicketDB = new ResourceTicketDB();

        resourceDonatedEvent = new ResourceManipulatedEvent();
        resourceSeizedEvent = new ResourceManipulatedEvent();

        currentGlobalResourceTracker = new GlobalProducedData();

        globalResourceTracker = new Dictionary<SeasonName, GlobalProducedData>();
        foreach (SeasonName type in System.Enum.GetValues(typeof(SeasonName)))
        {
            // Every defined SeasonName value gets a tracker up front, so the key lookups in
            // LoadSaveData and BindSaveData find an entry.
            globalResourceTracker.Add(type, new GlobalProducedData());
        }
    }

    private void Start()
    {
        
    }

    public ISerializableItem Serialize()
    {
        EconomyManagerSaveData saveData = new EconomyManagerSaveData();
        // The equipment ID counter is saved so LoadSaveData can restore it through
        // SetEquipmentIDCounter.
        saveData.equipmentIDCounter = equipmentFactory.GetEquipmentIDCounter();
        saveData.cartDBSaveData = (ObjectDBSaveData<CartSaveData>)cartDB.Serialize();
        saveData.trashpileDBSaveData = (ObjectDBSaveData<TrashpileSaveData>)trashpileDB.Serialize();
        saveData.resourceTicketDBSaveData = (ObjectDBSaveData<ResourceTicketSaveData>)resourceTicketDB.Serialize();
        saveData.deliveryDBSaveData = (ObjectDBSaveData<DeliverySaveData>)deliveryDB.Serialize();

        saveData.currentGlobalProducedDataSaveData = (GlobalProducedDataSaveData)currentGlobalResourceTracker.Serialize();

        saveData.globalResourceTrackerIDs = new List<int>();
        saveData.globalResourceTrackerDatas = new List<GlobalProducedDataSaveData>();
        //Slow
        foreach (KeyValuePair<SeasonName, GlobalProducedData> kvp in globalResourceTracker)
        {
            // Keys and values go into two parallel lists, so position a in each describes the same
            // season.
            saveData.globalResourceTrackerIDs.Add((int)kvp.Key);
            saveData.globalResourceTrackerDatas.Add((GlobalProducedDataSaveData)kvp.Value.Serialize());
        }

        //Save market policies
        //Save each element in the array separately
        saveData.resourceTradePoliciesIDs = new int[resourceMarketPolicies.Count];
        // Four parallel arrays sized to the policy count. One shared index writes a resource's ID
        // and its three flags at the same position, which LoadSaveData relies on.
        saveData.resourceForceTradeValue = new bool[resourceMarketPolicies.Count];
        saveData.caravansAllowedToSellValue = new bool[resourceMarketPolicies.Count];
        saveData.caravansAllowedToBuyValue = new bool[resourceMarketPolicies.Count];
        int policyAIndex = 0;
        foreach (KeyValuePair<ResourceName, ResourceMarketPolicies> policy in resourceMarketPolicies)
        {
            saveData.resourceTradePoliciesIDs[policyAIndex] = (int)policy.Key;
            saveData.resourceForceTradeValue[policyAIndex] = policy.Value.forceTrade;
            saveData.caravansAllowedToSellValue[policyAIndex] = policy.Value.caravansAllowedToSell;
            saveData.caravansAllowedToBuyValue[policyAIndex] = policy.Value.caravansAllowedToBuy;
            ++policyAIndex;
        }

        return saveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        EconomyManagerSaveData saveDataT = (EconomyManagerSaveData)saveData;
        // Each sub-database's enumerator is advanced with a single MoveNext, so only its part up
        // to the first yield runs. The yields here give the caller a pause point between
        // sub-systems.
        resourceTicketDB.LoadSaveData(saveDataT.resourceTicketDBSaveData).MoveNext();
        yield return 0;
        equipmentFactory.SetEquipmentIDCounter(saveDataT.equipmentIDCounter);
        yield return 0;
        cartDB.LoadSaveData(saveDataT.cartDBSaveData).MoveNext();
        yield return 0;
        trashpileDB.LoadSaveData(saveDataT.trashpileDBSaveData).MoveNext();
        yield return 0;
        // A save without delivery data leaves deliveryDB as it was created in Awake.
        if (saveDataT.deliveryDBSaveData != null)
        {
            deliveryDB.LoadSaveData(saveDataT.deliveryDBSaveData).MoveNext();
        }
        yield return 0;

        // Without tracker IDs, neither the current tracker nor the seasonal ones are restored.
        if (saveDataT.globalResourceTrackerIDs != null)
        {
            //Is not possible to set (elements in) private structs inside collections
            currentGlobalResourceTracker.LoadSaveData(saveDataT.currentGlobalProducedDataSaveData).MoveNext();
            for (int a = 0; a < saveDataT.globalResourceTrackerIDs.Count; ++a)
            {
                // The season key is cast back from its saved int. Awake created an entry for every
                // defined value, so any saved defined season is found.
                globalResourceTracker[(SeasonName)saveDataT.globalResourceTrackerIDs[a]].LoadSaveData(saveDataT.globalResourceTrackerDatas[a]).MoveNext();
            }
        }

        //Load market policies
        resourceMarketPolicies = new Dictionary<ResourceName, ResourceMarketPolicies>();
        // The policy dictionary was just rebuilt empty, and it stays empty when no IDs were saved.
        // The three flag arrays are read at the ID array's indices, so they must be at least that
        // long.
        if (saveDataT.resourceTradePoliciesIDs != null)
        {
            for (int policyAIndex = 0; policyAIndex < saveDataT.resourceTradePoliciesIDs.Length; ++policyAIndex)
            {
                ResourceMarketPolicies marketPolicy = new ResourceMarketPolicies();
                marketPolicy.forceTrade = saveDataT.resourceForceTradeValue[policyAIndex];
                marketPolicy.caravansAllowedToBuy = saveDataT.caravansAllowedToBuyValue[policyAIndex];
                marketPolicy.caravansAllowedToSell = saveDataT.caravansAllowedToSellValue[policyAIndex];
                resourceMarketPolicies.Add((ResourceName)saveDataT.resourceTradePoliciesIDs[policyAIndex], marketPolicy);
            }

        }
        yield return 0;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        EconomyManagerSaveData saveDataT = (EconomyManagerSaveData)saveData;
        // Binding follows the same order and null guards as loading, calling each sub-system's
        // bind step. Market policies are not touched here.
        resourceTicketDB.BindSaveData(saveDataT.resourceTicketDBSaveData).MoveNext();
        yield return 0;
        cartDB.BindSaveData(saveDataT.cartDBSaveData).MoveNext();
        yield return 0;
        trashpileDB.BindSaveData(saveDataT.trashpileDBSaveData).MoveNext();
        yield return 0;
        if (saveDataT.deliveryDBSaveData != null)
        {
            deliveryDB.BindSaveData(saveDataT.deliveryDBSaveData).MoveNext();
        }
        yield return 0;
        if (saveDataT.globalResourceTrackerIDs != null)
        {
            //Is not possible to set (elements in) private structs inside collections
            currentGlobalResourceTracker.BindSaveData(saveDataT.currentGlobalProducedDataSaveData).MoveNext();
            for (int a = 0; a < saveDataT.globalResourceTrackerIDs.Count; ++a)
            {
                globalResourceTracker[(SeasonName)saveDataT.globalResourceTrackerIDs[a]].BindSaveData(saveDataT.globalResourceTrackerDatas[a]).MoveNext();
            }
        }

        yield return 0;
    }

    //After all data loading is finished
    public IEnumerator AfterLoadingFinished()
    {
        cartDB.AfterLoadingFinished().MoveNext();
        yield return 0;
        trashpileDB.AfterLoadingFinished().MoveNext();
        yield return 0;
        resourceTicketDB.AfterLoadingFinished().MoveNext();
        yield return 0;
        currentGlobalResourceTracker.AfterLoadingFinished().MoveNext();
        yield return 0;
        deliveryDB.AfterLoadingFinished().MoveNext();
        yield return 0;

        foreach (KeyValuePair<SeasonName, GlobalProducedData> trackerEntry in globalResourceTracker)
        {
            // Each seasonal tracker is finished with one MoveNext, after all the databases.
            trackerEntry.Value.AfterLoadingFinished().MoveNext();
        }

        yield return 0;

        // Any countable resource without a policy gets a default ResourceMarketPolicies, such as
        // every resource when the save held none. Existing entries are kept.
        List<ResourceName> countableResources = GetCountableResources();
        foreach (ResourceName resource in countableResources)
        {
            if (!resourceMarketPolicies.ContainsKey(resource))
            {
                resourceMarketPolicies.Add(resource, new ResourceMarketPolicies());
            }
        }


        // Subscribing only at this point means production and tax events raised during loading are
        // not counted in the trackers.
        WorldManager.instance.allResourceProducedEvent.AddListener(OnResourceProduced);
        WorldManager.instance.resourceTaxedEvent.AddListener(OnResourceTaxed);
        WorldManager.instance.resourceClergyTaxedEvent.AddListener(OnResourceClergyTaxed);

        GameManager.instance.onSeasonTick.AddListener(OnSeasonTick);


        yield return 0;
    }

    public void InitNewGameData()
    {
        _ = GameManager.instance.gameMode;
    }

    
    #region Factories

    public List<EquipmentName> GetEquipmentsOfSlot(EquipmentSlot slot)
    {
        return equipmentFactory.GetEquipmentsOfSlot(slot);
    }

    public Inventory CreateInventory(InventoryType type, IInventoryOwner inventoryOwner)
    {
        return resourceFactory.CreateInventory(type, inventoryOwner);
    }

    public Resource CreateResource(ResourceName name, int amount = 0)
    {
        return resourceFactory.CreateResource(name, amount);
    }


    public Sprite GetResourceIcon(ResourceName name)
    {
        return resourceFactory.GetResourceIcon(name);
    }

    public ResourceDefinition GetResourceDefinition(ResourceName name)
    {
        return resourceFactory.GetResourceDefinition(name);
    }

    public List<ResourceDefinition> GetTradeableResourceOfType(ResourceType type)
    {
        List<ResourceDefinition> definitions = new List<ResourceDefinition>();
        Dictionary<ResourceName, ResourceDefinition> collection = resourceFactory.GetResourceDefinitionCollection();



        foreach (KeyValuePair<ResourceName,ResourceDefinition> kvp in collection)
        {
            // Only countable, market-tradeable resources of exactly the given type are returned,
            // and Undefined definitions are skipped.
            if (kvp.Value.resourceName != ResourceName.Undefined && kvp.Value.isMarketTradeable && kvp.Value.resourceType == type && !kvp.Value.uncountable)
            {
                definitions.Add(kvp.Value);
            }
        }

        return definitions;
    }

    /// <summary>
    /// The default ResourceType.Undefined turns the type filter off and returns every countable
    /// resource except the Undefined one.
    /// </summary>
    public List<ResourceDefinition> GetCountableResourceOfType(ResourceType type = ResourceType.Undefined)
    {
        List<ResourceDefinition> definitions = new List<ResourceDefinition>();
        Dictionary<ResourceName, ResourceDefinition> collection = resourceFactory.GetResourceDefinitionCollection();

        foreach (KeyValuePair<ResourceName, ResourceDefinition> kvp in collection)
        {
            if (kvp.Value.resourceName != ResourceName.Undefined && !kvp.Value.uncountable)
            {
                if (type != ResourceType.Undefined)
                {
                    if (kvp.Value.resourceType == type)
                    {
                        definitions.Add(kvp.Value);
                    }
                }
                else
                {
                    definitions.Add(kvp.Value);
                }
            }
        }
        return definitions;
    }

    public int GetDaysUntilTaxPayment()
    {
        int dayOfSeason = (int)WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
        // Days 0 and 1 of a season return 0, and later days count down to the season's end. With a
        // 10-day season, day index 4 gives 10 − 4 = 6.
        if (dayOfSeason < 2)
        {
            return 0;
        }
        return (int)WorldTime.daysInSeason - dayOfSeason;
    }

    public int GetDaysUntilStewardryPayment()
    {
        int dayOfSeason = (int)WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());

        // Counts down to day index 2 of a season. Day 0 gives 2, day 1 gives 1, and days 2 and 3
        // give 0. Later days count into the next season: day 7 of a 10-day season gives 10 − 7 + 2
        // = 5.
        if (dayOfSeason < 2)
        {
            return 2 - dayOfSeason;
        }
        else if (dayOfSeason < 4)
        {
            return 0;
        }
        return (int)WorldTime.daysInSeason - dayOfSeason + 2;
    }

    public Sprite GetCookingIngredientIcon(CookingIngredient category)
    {
        // Each category is shown with one representative resource's icon. Undefined uses the wheat
        // icon, and unlisted values return null.
        switch (category)
        {
            case CookingIngredient.Undefined: return GetResourceIcon(ResourceName.Wheat);
            case CookingIngredient.AnimalProduct: return GetResourceIcon(ResourceName.Milk);
            case CookingIngredient.Meat: return GetResourceIcon(ResourceName.Meat);
            case CookingIngredient.Grain: return GetResourceIcon(ResourceName.Grain);
            case CookingIngredient.MadeProduct: return GetResourceIcon(ResourceName.Bread);
            case CookingIngredient.Fruit: return GetResourceIcon(ResourceName.Apples);
            case CookingIngredient.Vegetable: return GetResourceIcon(ResourceName.Carrot);
            default: return null;
        }
    }

    public Sprite GetResourceTypeIcon(ResourceType category)
    {
        switch (category)
        {
            case ResourceType.Undefined: return GetResourceIcon(ResourceName.Undefined);
            case ResourceType.Commodity: return GetResourceIcon(ResourceName.IronOre);
            case ResourceType.Drink: return GetResourceIcon(ResourceName.Milk);
            case ResourceType.Equipment: return GetResourceIcon(ResourceName.LeatherArmor);
            case ResourceType.Food: return GetResourceIcon(ResourceName.Bread);
            case ResourceType.Material: return GetResourceIcon(ResourceName.Brick);
            case ResourceType.Potions: return GetResourceIcon(ResourceName.LovePotion);
            case ResourceType.Money: return GetResourceIcon(ResourceName.Money);
            default: return null;
        }
    }

    public Sprite GetGroundResourceSprite(ResourceName name, int lvl)
    {
        return resourceFactory.GetGroundResourceSprite(name, lvl);
    }
    #endregion

    #region EquipmentFactory
    public Equipment CreateEquipment(EquipmentName name)
    {
        return equipmentFactory.CreateEquipment(name);
    }

    public Equipment CreateEquipment(ResourceName equipmentResource)
    {
        return equipmentFactory.CreateEquipment(equipmentResource);
    }
    public Equipment RestoreEquipment(EquipmentSaveData saveData)
    {
        return equipmentFactory.RestoreEquipment(saveData);
    }

    public Sprite GetEquipmentIcon(EquipmentName name)
    {
        return equipmentFactory.GetEquipmentIcon(name);
    }
    #endregion EquipmentFactory

    #region TextureLibraries
    /// <summary>
    /// Static so it works with no manager present. Without an instance, the textures are loaded
    /// from the factory's Resources path. Resources.LoadAll returns an empty array rather than
    /// null, so only the instance path checks for null.
    /// </summary>
    public static int GetEquipmentTextureVariance(EquipmentName equipment, NPCAgeGroup ageGroup, Gender gender)
    {
        if (instance != null)
        {
            Texture2D[] equipmentLibrary = instance.equipmentFactory.GetEquipmentTextureLib(equipment, ageGroup, gender);
            return equipmentLibrary == null ? 0 : equipmentLibrary.Length;
        }
        else
        {
            Texture2D[] equipmentLibrary = Resources.LoadAll<Texture2D>(EquipmentFactory.GetEquipmentTextureLibPath(equipment, ageGroup, gender));
            return equipmentLibrary.Length;
        }
    }

    public Texture2D GetUnderwearTexture(NPCAgeGroup ageGroup, Gender gender, int underwearID)
    {
        Texture2D[] underwearLibrary = equipmentFactory.GetUnderwearTextureLib(ageGroup, gender);
        if (underwearLibrary.Length == 0)
        {
            return null;
        }
        // An ID at or past the end falls back to the first texture instead of throwing.
        if (underwearID >= underwearLibrary.Length)
        {
            underwearID = 0;
        }
        return underwearLibrary[underwearID];
    }

    public Texture2D GetEquipmentTexture(Equipment equipment, NPCAgeGroup ageGroup, Gender gender)
    {
        return equipmentFactory.GetTextureForEquipment(equipment, ageGroup, gender);
    }

    public Texture2D GetHeadSlotMak(Equipment equipment, NPCAgeGroup ageGroup)
    {
        return equipmentFactory.GetHeadSlotMask(equipment, ageGroup);
    }

    public Texture2D GetEquipmentTexture(Equipment equipment, BaseAnimal activeAnimal)
    {
        return equipmentFactory.GetTextureForEquipment(equipment, activeAnimal);
    }
    #endregion TextureLibraries

    #region ResourceType
    public ResourceType GetResourceType(ResourceName resource)
    {
        return resourceFactory.GetResourceType(resource);
    }

    public SeasonName GetResourcePrimarySeasons(ResourceName resource)
    {
        return resourceFactory.GetResourcePrimarySeasons(resource);
    }

    public bool IsResourceIngredient(ResourceName resource)
    {
        return resourceFactory.IsResourceIngredient(resource);
    }

    public CookingIngredient GetResourceIngredient(ResourceName resourceName)
    {
        return resourceFactory.GetResourceIngredient(resourceName);
    }

    public List<ResourceName> GetResourceNamesOfResourceType(ResourceType resourceType, bool onlyCountable)
    {
        return resourceFactory.GetResourceNamesOfResourceType(resourceType, onlyCountable);
    }

    public List<ResourceName> GetCurrencyResourceNames()
    {
        // A new list on each call, ordered gold, silver, copper, so callers may change it freely.
        List<ResourceName> returnList = new List<ResourceName>();
        returnList.Add(ResourceName.GoldCoins);
        returnList.Add(ResourceName.SilverCoins);
        returnList.Add(ResourceName.CopperCoins);
        return returnList;
    }

    public int GetResourceWeight(ResourceName resource)
    {
        return resourceFactory.GetResourceWeight(resource);
    }

    #endregion ResourceType

    #region Cart
    public Cart CreateCart(ActiveNPC owner, Vector3Int posInGrid)
    {
        Cart cart = resourceFactory.CreateCart(owner);
        cart.SetPositionByGrid(posInGrid);
        // The cart's AfterLoadingFinished is advanced once, so only its first step runs.
        cart.AfterLoadingFinished().MoveNext(); //Required to be delayed to have the proper position
        return cart;
    }

    public Cart RestoreCart(CartSaveData cartSaveData)
    {
        return resourceFactory.RestoreCart(cartSaveData);
    }
    #endregion Cart

    #region Trashpile

    /// <summary>
    /// Spreads resources and equipment over trashpiles around a grid position and returns every
    /// pile touched. Items merge into the owner's piles where there is room, and new piles are
    /// created on empty tiles. resourcesToDrop is filtered in place, so the caller's list loses
    /// special-storage resources.
    /// </summary>
    public List<Trashpile> DropTrashpile(List<ResourceCostTuple> resourcesToDrop, List<Equipment> equipmentToDrop, Vector3Int positionInGrid, ActiveOrganization owner, bool ignoreCenter = true, bool isCart = false)
    {
        List<Trashpile> outTrashpiles = new List<Trashpile>();
        for (int r = 0; r < resourcesToDrop.Count; ++r)
        {
            ResourceName resourceName = resourcesToDrop[r].first;
            if (resourceFactory.IsSpecialStorageResourceWithRemoveOnTrashpile(resourceName))
            {
                resourcesToDrop.RemoveAt(r);
                // Removing shifts later items down one place, so the index steps back to check the
                // item that moved into slot r.
                --r;
            }
        }


        // With no resources and no equipment left to place, nothing is dropped.
        if(resourcesToDrop.Count == 0 && (equipmentToDrop == null || equipmentToDrop.Count == 0))
        {
            return outTrashpiles;
        }

        // The callback runs for positions around the centre. It returns true to keep searching and
        // false once both lists are empty.
        GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(positionInGrid.x, positionInGrid.y), delegate (Vector3Int pos)
        {
            if (WorldManager.instance.mapData[pos.x, pos.y].structure != null)
            {
                // Tiles whose structure forbids trashpiles, and ground storage or ground
                // depository tiles, are passed over.
                if (!WorldManager.instance.mapData[pos.x, pos.y].structure.GetStructureAsset().allowTrashpiles || WorldManager.instance.mapData[pos.x, pos.y].structure.GetStructureAsset().structureName == StructureName.GroundStorage || WorldManager.instance.mapData[pos.x, pos.y].structure.GetStructureAsset().structureName == StructureName.GroundDepository)
                {
                    return true;
                }
            }


            // A pile of the same owning family takes what fits. AddResourcesToMax and
            // AddEquipmentToMax return the leftovers, which replace the lists for the next
            // position. When dropping a cart, existing piles are never merged into.
            if (WorldManager.instance.mapData[pos.x, pos.y].trashpile != null && WorldManager.instance.mapData[pos.x, pos.y].trashpile.GetOwningFamily() == owner && !isCart)
            {
                Inventory inventory = (Inventory)WorldManager.instance.mapData[pos.x, pos.y].trashpile.GetInventory();
                if (resourcesToDrop != null && resourcesToDrop.Count > 0)
                {
                    resourcesToDrop = inventory.AddResourcesToMax(resourcesToDrop);
                }
                if (equipmentToDrop != null && equipmentToDrop.Count > 0)
                {
                    equipmentToDrop = inventory.AddEquipmentToMax(equipmentToDrop);
                }
                outTrashpiles.Add(WorldManager.instance.mapData[pos.x, pos.y].trashpile);
            }
            else if (WorldManager.instance.mapData[pos.x, pos.y].trashpile == null)
            {
                Trashpile trashpile = trashpileFactory.CreateTrashpile(pos, owner, resourcesToDrop, equipmentToDrop, isCart);

                outTrashpiles.Add(trashpile);
            }
            else
            {
                // A tile holding another family's pile, or any pile when dropping a cart, is
                // passed over without placing anything.
                return true;
            }

            // Both lists are checked after either branch, so the search stops as soon as nothing
            // remains to place.
            bool resourcesDone = resourcesToDrop == null || resourcesToDrop.Count == 0;
            bool equipmentDone = equipmentToDrop == null || equipmentToDrop.Count == 0;
            return !(resourcesDone & equipmentDone);
        }, ignoreCenter, 0, 1, false);

        return outTrashpiles;
    }

    public Trashpile RestoreTrashpile(TrashpileSaveData saveData)
    {
        return trashpileFactory.RestoreTrashpile(saveData); 
    }
    #endregion Trashpile

    #region PropertyGetters
    public int GetResourceBasePrice(ResourceName resourceName)
    {
        return resourceFactory.GetResourceStartingPrice(resourceName);
    }

    public bool GetIsResourceGround(ResourceName resourceName)
    {
        return resourceFactory.GetIsResourceGround(resourceName);
    }

    public bool GetResourceIsMarketTradeable(ResourceName resource)
    {
        return resourceFactory.GetResourceIsMarketTradeable(resource);
    }

    public bool IsResourceMeal(ResourceName resource)
    {
        return resource == ResourceName.SimpleMeal || resource == ResourceName.NormalMeal || resource == ResourceName.GoodMeal || resource == ResourceName.ExcellentMeal;
    }

    public bool IsAlcoholStackResource(ResourceName resource)
    {
        return (resource == ResourceName.BeerPint || resource == ResourceName.WineCup || resource == ResourceName.MeadGlass);
    }

    public bool GetResourceIsInnTradeable(ResourceName resource)
    {
        return resourceFactory.GetResourceIsInnTradeable(resource);
    }

    public bool GetResourceIsWarehouseTradeable(ResourceName resource)
    {
        return resourceFactory.GetResourceIsWarehouseTradeable(resource);
    }

    public bool GetResourceIsAnyTradeable(ResourceName resource)
    {
        // True when the resource can be traded in at least one of market, warehouse or inn.
        return resourceFactory.GetResourceIsMarketTradeable(resource) ||
            resourceFactory.GetResourceIsWarehouseTradeable(resource) ||
            resourceFactory.GetResourceIsInnTradeable(resource);
    }

    public int GetYearlyMinimumProduceAmountInSettlement(ResourceName resource)
    {
        return resourceFactory.GetYearlyMinimumProduceAmountInSettlement(resource);
    }

    public ResourceTicket RestoreResourceTicket(ResourceTicketSaveData resourceTicketSaveData)
    {
        return resourceFactory.RestoreResourceTicket(resourceTicketSaveData);
    }

    public ResourceTicket CreateResourceTicket(IResourceReserver reserver, IInventoryOwner owner)
    {
        return resourceFactory.CreateResourceTicket(reserver, owner);
    }

    //Used for cooking equipment
    public ResourceName GetConnectedResource(EquipmentName equipment)
    {
        return equipmentFactory.GetConnectedResource(equipment);
    }

    public List<ResourceName> GetResourceNamesOfIngredientCategory(CookingIngredient category)
    {
        return resourceFactory.GetResourceNamesOfIngredientCategory(category);
    }
    #endregion PropertyGetters

    #region WorldTickCalls
    private void OnSeasonTick(uint currentSeason, uint seasonDelta)
    {
        // The finished data is filed under the season before the one GameManager now reports. That
        // slot's older content from the year before is overwritten. A new tracker then takes over,
        // so the stored object gets no further events.
        globalResourceTracker[Utils.GetPreviousSeasonName(GameManager.instance.GetCurrentSeasonName())] = currentGlobalResourceTracker;
        currentGlobalResourceTracker = new GlobalProducedData();
    }

    public List<InventoryType> GetInventoryTypesThatStoresResource(ResourceName resourceName)
    {
        return resourceFactory.GetInventoryTypesThatStoresResource(resourceName);
    }

    private void OnResourceProduced(ResourceName resourceName, int amount)
    {
        currentGlobalResourceTracker.AddProducedResource(resourceName, amount);
    }

    private void OnResourceTaxed(ResourceName resourceName, int amount)
    {
        currentGlobalResourceTracker.AddTaxedResource(resourceName, amount);
    }

    private void OnResourceClergyTaxed(ResourceName resourceName, int amount)
    {
        currentGlobalResourceTracker.AddClergyTaxedResource(resourceName, amount);
    }

    //Returns the sum of all produced resources for all seasons (can become outdated if not reloaded)
    public Dictionary<ResourceName, int> GetTotalProducedLastYear()
    {
        // Sums producedResources over every seasonal slot: 10 wheat in one season and 5 in another
        // give 15. The in-progress currentGlobalResourceTracker is not included.
        Dictionary<ResourceName, int> sumOfTrackerData = new Dictionary<ResourceName, int>();
        //Slow, but it can be outdated otherwise
        foreach (KeyValuePair<SeasonName, GlobalProducedData> kvp in globalResourceTracker)
        {
            foreach(KeyValuePair<ResourceName, int> resourceKVP in kvp.Value.producedResources)
            {
                if (sumOfTrackerData.TryGetValue(resourceKVP.Key, out int currentSum))
                {
                    sumOfTrackerData[resourceKVP.Key] = currentSum + resourceKVP.Value;
                }
                else
                {
                    sumOfTrackerData.Add(resourceKVP.Key, resourceKVP.Value);
                }
            }
        }

        return sumOfTrackerData;
    }
    #endregion WorldTickCalls

    #region Inventory
    public int GetInventoryCarryWeight(InventoryType inventoryType)
    {
        return resourceFactory.GetInventoryCarryWeight(inventoryType);
    }
    #endregion Inventory

    #region ResourceManager
    public bool ResourceIsTaxable(ResourceName resourceName)
    {
        return resourceFactory.ResourceIsTaxable(resourceName);
    }

    public bool ResourceIsKingTaxable(ResourceName resourceName)
    {
        return resourceFactory.ResourceIsKingTaxable(resourceName);
    }
    #endregion ResourceManager


    #region Inventory
    public InventoryDefinition GetInventoryDefinition(InventoryType invType)
    {
        return resourceFactory.GetInventoryDefinition(invType);
    }
    #endregion Inventory

    #region EquipmentManager
    public float GetEquipmentBonus(EquipmentName equipmentName)
    {
        return equipmentFactory.GetEquipmentBonus(equipmentName);
    }

    public EquipmentSlot GetEquipmentSlot(EquipmentName equipmentName)
    {
        return equipmentFactory.GetEquipmentSlot(equipmentName);
    }

    public EquipmentDefinition GetEquipmentDefinition(EquipmentName equipmentName)
    {
        return equipmentFactory.GetEquipmentDefinition(equipmentName);
    }

    public List<EquipmentDefinition> GetListOfValidBonusEquipments()
    {
        return equipmentFactory.GetListOfValidBonusEquipments();
    }
    #endregion EquipmentManager

    #region MarketManager
    public List<ResourceName> GetNoblemenSuppliedResources()
    {
        return resourceFactory.GetNoblemenSuppliedResources();
    }

    public int GetDailyBaseMaxSellAmountPerFamily(ResourceName resourceName)
    {
        return resourceFactory.GetDailyBaseMaxSellAmountPerFamily(resourceName);
    }

    public float[] GetResourceEstimatedDailyDemand(ResourceName resourceName)
    {
        float[] demandByDayReference = new float[WorldTime.daysInYear];
        // Demand is flat: the yearly produce estimate times desiredSoldStockPercentage, divided by
        // the year length in days. For example, 360 units at 0.5 over 120 days gives 1.5 in every
        // slot.
        float totalDemand = resourceFactory.GetResourceEstimatedProduceAmountPerYear(resourceName) * MarketManager.instance.marketData.desiredSoldStockPercentage;
        float demandPerDay = totalDemand / WorldTime.GetYearLengthInDays();
        for (int a = 0; a < demandByDayReference.Length; ++a)
        {
            demandByDayReference[a] = demandPerDay;
        }
        return demandByDayReference;
    }
    /// <summary>
    /// Writes supply only for days whose season is in seasonMask, shifted forward by
    /// offsetToHarvest days so the amount appears after growing time.
    /// </summary>
    private void GenerateSupplyValuesByProducedInSeason(float[] referenceOut, SeasonName seasonMask, float yearlyProduceAmount, int offsetToHarvest)
    {
        int amountOfHarvestSeasons = 0;
        foreach (SeasonName season in System.Enum.GetValues(typeof(SeasonName)))
        {
            // The zero value is skipped so an empty flag is not counted as a season.
            if (season != 0 && (season & seasonMask) != 0)
            {
                ++amountOfHarvestSeasons;
            }
        }

        if (amountOfHarvestSeasons == 0)
        {
            // With no season in the mask, the array is left exactly as passed in.
            return;
        }
        
        // The yearly amount is spread evenly over harvest-season days: two 10-day seasons and 200
        // units give 200 / 20 = 10 per day.
        float produceAmountPerDayInHarvestSeason = yearlyProduceAmount / (amountOfHarvestSeasons * WorldTime.daysInSeason);

        for (int dayA = 0; dayA < referenceOut.Length; dayA++)
        {
            // The day index becomes a timestamp at the start of that day, which is then used to
            // find its season.
            SeasonName seasonNameOfDayA = WorldTime.GetSeasonOfYearAsName((uint)(dayA * 24 * 60 * 60));
            // The value is written offsetToHarvest days later, wrapping past the year's end. With
            // a 40-day array and offset 5, day 0 lands at 5 and day 38 at 3.
            int dayOfSellA = (dayA + offsetToHarvest) % referenceOut.Length;
            // Every slot is written, with zero outside the harvest seasons, so nothing from the
            // array's earlier contents survives.
            if ((seasonNameOfDayA & seasonMask) != 0)
            {
                referenceOut[dayOfSellA] = produceAmountPerDayInHarvestSeason;
            }
            else
            {
                referenceOut[dayOfSellA] = 0.0f;
            }
        }
    }

    public float[] GetResourceEstimatedDailySupply(ResourceName resourceName)
    {
        // One slot per day of the year. In the seasonal branches, days outside the harvest window
        // end up as zero.
        float[] supplyByDayReference = new float[WorldTime.daysInYear];
        float produceAmount = resourceFactory.GetResourceEstimatedProduceAmountPerYear(resourceName);

        ResourceDefinition resourceDefinition = resourceFactory.GetResourceDefinition(resourceName);

        CropAsset cropAsset;
        // Crop recipes are checked before tree recipes, so a recipe found in both uses the crop's
        // seasons and growth days. A null recipe, or one in neither library, gets a flat yearly
        // average.
        if (resourceDefinition.primaryProductionRecipe != null && BuildManager.instance.cropsByRecipieLibrary.TryGetValue(resourceDefinition.primaryProductionRecipe, out cropAsset))
        {
            GenerateSupplyValuesByProducedInSeason(supplyByDayReference, cropAsset.plantableSeasons, produceAmount, cropAsset.daysToFullyGrow);
        }
        else
        {
            TreeAsset treeAsset;
            if (resourceDefinition.primaryProductionRecipe != null && BuildManager.instance.treesByFruitRecipieLibrary.TryGetValue(resourceDefinition.primaryProductionRecipe, out treeAsset))
            {
                GenerateSupplyValuesByProducedInSeason(supplyByDayReference, treeAsset.fruitsInSeason, produceAmount, treeAsset.GetFruitGrowTimeDays());
            }
            else
            {
                float produceAmountPerDay = produceAmount / WorldTime.GetYearLengthInDays();
                for (int a = 0; a < supplyByDayReference.Length; ++a)
                {
                    supplyByDayReference[a] = produceAmountPerDay;
                }
            }
        }
        return supplyByDayReference;
    }

    /// <summary>
    /// Shape of a season mask, used to choose which stock curve applies.
    /// </summary>
    private enum SeasonProduceType
    {
        Undefined,
        AllSeasons,
        OneSeason,
        TwoSeasonsSplit,
        TwoSeasonsConsecutive,
        ThreeSeasons,
    }

    /// <summary>
    /// Classifies a mask by how many seasons it holds and returns a season-index offset that
    /// rotates a curve into place. Enum.GetValues lists values in ascending numeric order, so
    /// producedSeasons follows flag order.
    /// </summary>
    private (SeasonProduceType produceType, int offset) GetSeasonProduceTypeAndSeasonOffset(SeasonName seasonMask)
    {
        int seasonsUsed = 0;
        List<SeasonName> producedSeasons = new List<SeasonName>();
        List<SeasonName> notProducedSeasons = new List<SeasonName>();
        foreach (SeasonName season in System.Enum.GetValues(typeof(SeasonName)))
        {
            if (season != 0)
            {
                if ((season & seasonMask) != 0)
                {
                    producedSeasons.Add(season);
                    ++seasonsUsed;
                }
                else
                {
                    notProducedSeasons.Add(season);
                }
            }
        }

        // The code treats the year as four seasons. All four means year-round production and needs
        // no rotation.
        if (producedSeasons.Count == 4)
        {
            return (SeasonProduceType.AllSeasons, 0);
        }
        else if (producedSeasons.Count == 3)
        {
            //For notProducedSeasons[0] to be produced, what would de the offset?
            int offset = (WorldTime.GetSeasonIndexFromName(notProducedSeasons[0]) + 1) % 4;
            // The offset is one past the missing season's index, wrapping at 4: a missing season
            // at index 3 gives 0, and one at index 1 gives 2.
            return (SeasonProduceType.ThreeSeasons, offset);
        }
        else if (producedSeasons.Count == 2) 
        {
            //Without offsets Consecutive: Spring&Summer  Split: Spring&Winter
            if (Utils.GetNextSeasonName(producedSeasons[0]) == producedSeasons[1] || producedSeasons[0] == Utils.GetNextSeasonName(producedSeasons[1]))
            {
                // A pair counts as consecutive when either season follows the other, which covers
                // the wrap from the last season to the first. The offset is the index of whichever
                // season starts that pair.
                SeasonName firstSeasonOfSequence = producedSeasons[1];
                if (Utils.GetNextSeasonName(producedSeasons[0]) == producedSeasons[1])
                {
                    firstSeasonOfSequence = producedSeasons[0];
                }
                else
                {
                    firstSeasonOfSequence = producedSeasons[1];
                }
                return (SeasonProduceType.TwoSeasonsConsecutive, WorldTime.GetSeasonIndexFromName(firstSeasonOfSequence));
            }
            else
            {
                // A split pair uses the index of the lower-valued season as its offset.
                return (SeasonProduceType.TwoSeasonsSplit, WorldTime.GetSeasonIndexFromName(producedSeasons[0]));
            }
        }
        else if (producedSeasons.Count == 1)
        {
            //Without offsets the produce type is (Summer)
            return (SeasonProduceType.OneSeason, WorldTime.GetSeasonIndexFromName(producedSeasons[0]));
        }
        // An empty mask, or any count outside one to four, gives Undefined with offset 0.
        return (SeasonProduceType.Undefined, 0);
    }

    /// <summary>
    /// Builds a yearly stock-days array from the curve matching the mask's shape, rotated by whole
    /// seasons and then by the harvest delay.
    /// </summary>
    private float[] GenerateStockValuesByProducedInSeason(SeasonName seasonMask, int offsetToHarvest)
    {
        (SeasonProduceType produceType, int offset) valI = GetSeasonProduceTypeAndSeasonOffset(seasonMask);

        AnimationCurve curveToUse = null;

        switch (valI.produceType)
        {
            case SeasonProduceType.OneSeason:
                curveToUse = MarketManager.instance.marketData.stockDaysCurveOneSeason;
                break;
            case SeasonProduceType.TwoSeasonsSplit:
                curveToUse = MarketManager.instance.marketData.stockDaysCurveTwoSeasonSplit;
                break;
            case SeasonProduceType.TwoSeasonsConsecutive:
                curveToUse = MarketManager.instance.marketData.stockDaysCurveTwoSeasonConsecutive;
                break;
            case SeasonProduceType.ThreeSeasons:
                curveToUse = MarketManager.instance.marketData.stockDaysCurveThreeSeason;
                break;
        }

        // All-season and undefined masks have no curve and fall back to the market's base daily
        // stock reference.
        if (curveToUse == null)
        {
            return MarketManager.instance.GetBaseDailyStockReference();
        }

        float baseStockDays = MarketManager.instance.marketData.stockDaysBase;

        float[] valuesReference = new float[WorldTime.daysInYear];

        //We want to sell at least all produced resources
        for (int dayA = 0; dayA < valuesReference.Length; dayA++)
        {
            // Each day is written offsetToHarvest days plus offset whole seasons later, wrapping.
            // With 10-day seasons, offset 1, harvest delay 3 and a 40-day array, day 0 lands at
            // index 13.
            long dayOfSellA = (dayA + offsetToHarvest + valI.offset * WorldTime.daysInSeason) % valuesReference.Length;

            // The curve is sampled on a scale from 0 up to just under 1 across the year.
            float evaluateDatetime = (float)dayA / WorldTime.daysInYear;

            // Stock days never drop below stockDaysBase, whatever the curve gives.
            float stockValue = Mathf.Max(baseStockDays, curveToUse.Evaluate(evaluateDatetime));
            valuesReference[dayOfSellA] = stockValue;
        }

        return valuesReference;
    }

    public float[] GetResourceEstimatedDailyStock(ResourceName resourceName)
    {
        ResourceDefinition resourceDefinition = resourceFactory.GetResourceDefinition(resourceName);
        CropAsset cropAsset;
        // Uses the same crop-then-tree lookup as GetResourceEstimatedDailySupply. Anything else
        // gets the base stock reference.
        if (resourceDefinition.primaryProductionRecipe != null && BuildManager.instance.cropsByRecipieLibrary.TryGetValue(resourceDefinition.primaryProductionRecipe, out cropAsset))
        {
            return GenerateStockValuesByProducedInSeason(cropAsset.plantableSeasons, cropAsset.daysToFullyGrow);
        }
        else
        {
            TreeAsset treeAsset;
            if (resourceDefinition.primaryProductionRecipe != null && BuildManager.instance.treesByFruitRecipieLibrary.TryGetValue(resourceDefinition.primaryProductionRecipe, out treeAsset))
            {
                return GenerateStockValuesByProducedInSeason(treeAsset.fruitsInSeason, treeAsset.GetFruitGrowTimeDays());
            }
        }
        return MarketManager.instance.GetBaseDailyStockReference();
    }

    public List<ResourceName> GetResourcesOfLuxuryTier(List<LuxuryTier> luxuryTiers)
    {
        return resourceFactory.GetResourcesOfLuxuryTier(luxuryTiers);
    }

    public ResourceName GetAlcoholStackResource(ResourceName itemFirst)
    {
        return resourceFactory.GetAlcoholStackResource(itemFirst);
    }

    public List<ResourceName> GetCountableResourcesWithMoneyAsCoins()
    {
        return resourceFactory.GetCountableResourcesWithMoneyAsCoins();
    }
    /// <summary>
    /// This is also the list AfterLoadingFinished uses to create default market policies.
    /// </summary>
    public List<ResourceName> GetCountableResources()
    {
        return resourceFactory.GetCountableResources();
    }
    #endregion MarketManager

    public List<ResourceName> GetUncountableResources()
    {
        return resourceFactory.GetUncountableResources();
    }

 

    public float GetBestDefenceArmorBonusForSlot(EquipmentSlot slot)
    {
        return equipmentFactory.GetBestDefenceArmorBonusForSlot(slot);
    }

    #region Theft
    public bool GetResourceIsTheftLootable(ResourceName resourceName)
    {
        return resourceFactory.GetResourceIsTheftLootable(resourceName);
    }
    #endregion Theft
}
