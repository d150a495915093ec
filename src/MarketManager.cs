/*
 * Tracks the settlement's market: one price model per resource, one per offspring animal type, and
 * a single standard-animal-unit (SAU) model shared by all butcherable animals and corpses. It also
 * holds warehouse buy and sell settings for local and caravan buyers, and records which stores are
 * open in which kind of zone. Each early-day tick adds the player organizations' offered goods to
 * daily supply, updates every price, re-sorts ingredient and feeder lists, re-estimates meal
 * prices and triggers market updates on zones and organizations. A saved game loads in three
 * steps: LoadSaveData rebuilds the price data, BindSaveData turns saved IDs back into objects
 * through the other managers' databases, and AfterLoadingFinished hooks the day ticks. The
 * purchase methods reserve goods from a seller's inventories and pay with money contracts drawn
 * from the ruler's stockpiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton component that the rest of the game reaches through the static instance. Its methods
/// call into many other managers (EconomyManager, AnimalManager, PlayerManager, NPCManager,
/// BuildManager) through their own static instances, so those must exist whenever these methods
/// run. BindSaveData reads warehouse lists that LoadSaveData builds, and AfterLoadingFinished sorts
/// by prices that LoadSaveData or InitNewGameData create. The three loading steps therefore have to
/// run in the order they are written.
/// </summary>
public class MarketManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Set in Awake. Several instance methods below go through MarketManager.instance instead of
    /// this, so they depend on this field pointing at the live object.
    /// </summary>
    public static MarketManager instance;

    /// <summary>
    /// Configuration read throughout: base stock days, the caravan buy percentage that sets
    /// threshold and import prices, and the market opening hours. It is also passed to each player
    /// organization's OnMarketUpdate.
    /// </summary>
    public MarketData marketData;

    /// <summary>
    /// Not serialized; it is recreated in Awake. OnResourcesSold raises it with the same dictionary
    /// it was given, after the selling organization has been notified.
    /// </summary>
    [NonSerialized]
    public OnResourceChangeDictEvent OnResourcesSoldEvent;

    /// <summary>
    /// Every store that exists, open or not. Only OnStoreCreated and OnStoreRemoved change it, and
    /// it is not saved.
    /// </summary>
    public HashSet<StructureBehavior.StoreBehavior> allStores;

    /// <summary>
    /// Stores opened in zones that are neither a warehouse nor a caravan marketplace. OpenStore
    /// adds to it, CloseStore removes from it, and it is saved as structure IDs.
    /// </summary>
    public HashSet<StructureBehavior.StoreBehavior> villageOpenStores;

    /// <summary>
    /// Stores grouped by market zone. OnStoreRemovedFromMarket removes a zone key once its list is
    /// empty, so every key here has at least one store. The two caravan dictionaries below follow
    /// the same rule.
    /// </summary>
    public Dictionary<Zone,List<StructureBehavior.StoreBehavior>> marketStores;
    public Dictionary<Zone,List<StructureBehavior.StoreBehavior>> caravanMarketStores;
    public Dictionary<Zone,List<StructureBehavior.CaravanStorageBehavior>> caravanMarketStorages;

    private List<MovingAverage> resourceMovingAverage;
    
    /// <summary>
    /// Built in CreateStartingPriceData in Enum.GetValues order and always read back by casting a
    /// ResourceName to int, so each entry's position is taken to equal its enum value.
    /// </summary>
    private List<PriceMarketData> resourceMarketData;
    //All organizations that are selling to the village
    public HashSet<ActiveOrganization> sellingVillageOrganizations;
    //All organizations that are selling to the caravans
    public HashSet<ActiveOrganization> sellingCaravanOrganizations;

    /// <summary>
    /// Filled in AfterLoadingFinished with every resource that EconomyManager reports as an
    /// ingredient. It is then kept sorted from cheapest to dearest price per weight by
    /// ResortIngredientPricePerWeight, which runs after loading and on every early-day tick.
    /// </summary>
    public List<ResourceName> ingredientsOrderedByWeightPrice;
    /// <summary>
    /// The union of all animals' feeder resources without duplicates. It is sorted the same way as
    /// the ingredient list.
    /// </summary>
    public List<ResourceName> animalFeederFoodOrderedByWeightPrice;

    /// <summary>
    /// One offspring price model per AnimalName, built in enum order and indexed by casting the
    /// enum to int. Each entry's name is the animal name with an "N" in front.
    /// </summary>
    private List<PriceMarketData> normalAnimalMarketData;
    /// <summary>
    /// A single price model for all butcherable animals and corpses. An animal type's price is this
    /// model's price times that type's standard-animal-unit ratio from AnimalManager, and sales and
    /// supply are added here in those same units.
    /// </summary>
    public PriceMarketData standardAnimalUnitMarketData;
    
    
    //StoreFronts
    public HashSet<StructureBehavior.StoreBehavior> warehouseOpenOrClosedStores;
    /// <summary>
    /// The warehouse storefronts that are currently open, filled only through OpenStore. The set of
    /// all warehouse storefronts, open or closed, is filled by OnStoreAddedToWarehouse and by the
    /// scan in AfterLoadingFinished.
    /// </summary>
    public HashSet<StructureBehavior.StoreBehavior> warehouseOpenStores;
    /// <summary>
    /// One MarketActionData per resource for local buyers. Each holds the pricing type, discount,
    /// custom price, buy or sell action and modes, and the specific amounts. The entry for a
    /// resource is found by casting its ResourceName to int.
    /// </summary>
    public List<MarketActionData> warehouseResourceLocalMarketData;
    /// <summary>
    /// The same per-resource settings for caravan buyers. They are kept apart from the local ones,
    /// so a resource can be priced and sold differently to each.
    /// </summary>
    public List<MarketActionData> warehouseResourceCaravanMarketData;
    /// <summary>
    /// Per-animal offspring settings for local buyers. The caravan list below is separate, and
    /// butcherable animals have a local list only.
    /// </summary>
    public List<MarketActionData> warehouseOffspringLocalMarketData;
    public List<MarketActionData> warehouseOffspringCaravanMarketData;
    /// <summary>
    /// Per-animal settings for selling butcherable animals and corpses to local butchers.
    /// CreateStartingPriceData sets hunted types to sell everything at market price.
    /// </summary>
    public List<MarketActionData> warehouseButcherableLocalMarketData;
    //Stores that were notified
    public Dictionary<ResourceName, bool> outOfStockNotified;
    
    //Approximated meal prices
    public int dailyNormalMealsSold;
    public int dailyGoodMealsSold;
    public int dailyExcellentMealsSold;
    /// <summary>
    /// The summed weight and market value of ingredients currently reserved for each meal quality.
    /// The OnResourceReserved methods raise these and the OnResourceFreed methods lower them.
    /// CalculateMealPrice reads them as a price per weight but, unlike the daily sold counters,
    /// does not reset them.
    /// </summary>
    public int dailyNormalMealResourceWeight;
    public int dailyNormalMealResorucePrice;
    public int dailyGoodMealResourceWeight;
    public int dailyGoodMealResorucePrice;
    public int dailyExcellentMealResourceWeight;
    public int dailyExcellentMealResorucePrice;

    /// <summary>
    /// Animals chosen one by one for sale while a mode is Specific, keyed by animal type. Awake
    /// puts an empty list under every AnimalName in all four dictionaries, so indexing them never
    /// misses a key.
    /// </summary>
    private Dictionary<AnimalName, List<ActiveAnimal>> warehouseLocalSoldOffspringAnimals;
    private Dictionary<AnimalName, List<ActiveAnimal>> warehouseCaravanSoldOffspringAnimals;
    private Dictionary<AnimalName, List<ActiveAnimal>> warehouseLocalSoldButcherableAnimals;
    private Dictionary<AnimalName, List<Corpse>> warehouseLocalSoldCorpses;
    
    /// <summary>
    /// Created in Awake and kept out of serialization like the other events.
    /// </summary>
    [NonSerialized]
    public OnWarehouseItemChange warehouseResourceChangeEvent;

    /// <summary>
    /// Stores opened in caravan marketplace zones. OpenStore keeps them out of villageOpenStores.
    /// </summary>
    public HashSet<StructureBehavior.StoreBehavior> caravanOpenStores;

    /// <summary>
    /// Yesterday's demand summed over player-controlled or player-owned organizations.
    /// OnEarlyDayTick clears and rebuilds it, FamilySpawnMarketUpdate adds to it during the day,
    /// and it is saved as parallel ID and amount lists.
    /// </summary>
    public Dictionary<ResourceName, int> lastDayDemandedResources;
    public Dictionary<ResourceName, int> lastDayOfferedResources;
    
    
    /// <summary>
    /// Raised only when a store is newly added to one of the three open-store sets. The closed
    /// event is raised on every CloseStore call, whether or not the store was open.
    /// </summary>
    public StoreOpenCloseEvent OnStoreHasBeenOpenedEvent;
    public StoreOpenCloseEvent OnStoreHasBeenClosedEvent;
    
    /// <summary>
    /// Estimated price of one meal of each quality. CreateStartingPriceData starts them at base
    /// prices, and CalculateMealPrice recomputes them on every early-day tick.
    /// </summary>
    private int approximatedNormalMealPrice;
    private int approximatedGoodMealPrice;
    private int approximatedExcellentMealPrice;
    
    /// <summary>
    /// The last estimate that was worked out from reserved ingredients. CalculateMealPrice falls
    /// back to it when there are no warehouse meal sales and no reserved ingredient weight.
    /// </summary>
    private int lastNonWarehouseApproximatedMealPrice;
    private int lastNonWarehouseApproximatedGoodMealPrice;
    private int lastNonWarehouseApproximatedExcellentMealPrice;

    /// <summary>
    /// One entry per day of the year, each set to marketData.stockDaysBase.
    /// GetBaseDailyStockReference returns the array itself, so a caller that writes into it changes
    /// the values stored here.
    /// </summary>
    private float[] baseDailyStockDays;

    /// <summary>
    /// Ticked from Update on every frame except while the game is loading.
    /// </summary>
    private WarehouseAutoBuyerModule warehouseAutoBuyerModule;

    /// <summary>
    /// Lets GetWarehousePriceGeneric accept both resource-keyed and animal-keyed price getters, so
    /// one switch on the pricing type serves resources, offspring and butcherable animals.
    /// </summary>
    private delegate int PriceMethod<T>(T type);
    
    /// <summary>
    /// Creates every collection and event before other objects can open or register stores. The
    /// price models and warehouse settings are not created here; they come from InitNewGameData or
    /// LoadSaveData.
    /// </summary>
    private void Awake()
    {
        instance = this;

        //StorefrontInitializationsForCampaignV4
        villageOpenStores = new HashSet<StructureBehavior.StoreBehavior>();
        warehouseOpenStores = new HashSet<StructureBehavior.StoreBehavior>();
        warehouseOpenOrClosedStores = new HashSet<StructureBehavior.StoreBehavior>();
        marketStores = new Dictionary<Zone, List<StructureBehavior.StoreBehavior>>();
        caravanMarketStores = new Dictionary<Zone, List<StructureBehavior.StoreBehavior>>();
        caravanMarketStorages = new Dictionary<Zone, List<StructureBehavior.CaravanStorageBehavior>>();
        caravanOpenStores = new HashSet<StructureBehavior.StoreBehavior>();
        // Assigns caravanMarketStorages again with a fresh empty dictionary; both assignments
        // leave it empty.
        caravanMarketStorages = new Dictionary<Zone, List<StructureBehavior.CaravanStorageBehavior>>();
        
        warehouseAutoBuyerModule = new WarehouseAutoBuyerModule();
        
        //set up organizations listeners
        sellingVillageOrganizations = new HashSet<ActiveOrganization>();
        sellingCaravanOrganizations = new HashSet<ActiveOrganization>();
        warehouseResourceChangeEvent = new OnWarehouseItemChange();
        
        //Events
        OnResourcesSoldEvent = new OnResourceChangeDictEvent();

        allStores = new HashSet<StructureBehavior.StoreBehavior>();

        lastDayDemandedResources = new Dictionary<ResourceName, int>();
        lastDayOfferedResources = new Dictionary<ResourceName, int>();
        
        outOfStockNotified = new Dictionary<ResourceName, bool>();
        
        warehouseLocalSoldOffspringAnimals = new Dictionary<AnimalName, List<ActiveAnimal>>();
        warehouseCaravanSoldOffspringAnimals = new Dictionary<AnimalName, List<ActiveAnimal>>();
        warehouseLocalSoldButcherableAnimals = new Dictionary<AnimalName, List<ActiveAnimal>>();
        warehouseLocalSoldCorpses = new Dictionary<AnimalName, List<Corpse>>();
        // Gives every animal type an empty list in all four sold-animal dictionaries. Later code
        // indexes them by animal name without checking for the key, and BindSaveData adds to these
        // lists directly.
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            warehouseLocalSoldOffspringAnimals.Add(animalName, new List<ActiveAnimal>());
            warehouseCaravanSoldOffspringAnimals.Add(animalName, new List<ActiveAnimal>());
            warehouseLocalSoldButcherableAnimals.Add(animalName, new List<ActiveAnimal>());
            warehouseLocalSoldCorpses.Add(animalName, new List<Corpse>());
        }
        
        OnStoreHasBeenOpenedEvent = new StoreOpenCloseEvent();
        OnStoreHasBeenClosedEvent = new StoreOpenCloseEvent();
    }

    /// <summary>
    /// Turns the current state into a MarketManagerSaveData. Object references become numeric IDs
    /// (GetStructureID, GetNumID), and each zone-keyed dictionary becomes an array of zone IDs with
    /// their structure ID arrays. Sets and dictionaries are written in their enumeration order.
    /// </summary>
    public ISerializableItem Serialize()
    {
        MarketManagerSaveData saveData = new MarketManagerSaveData();
        saveData.approximatedMealPrice = approximatedNormalMealPrice;
        saveData.lastNonWarehouseApproximatedMealPrice = lastNonWarehouseApproximatedMealPrice;
        saveData.dailyNormalMealsSold = dailyNormalMealsSold;
        saveData.dailyNormalMealResourceWeight = dailyNormalMealResourceWeight;
        saveData.dailyNormalMealResorucePrice = dailyNormalMealResorucePrice;
        saveData.approximatedGoodMealPrice = approximatedGoodMealPrice;
        saveData.approximatedExcellentMealPrice = approximatedExcellentMealPrice;
        saveData.lastNonWarehouseApproximatedGoodMealPrice = lastNonWarehouseApproximatedGoodMealPrice;
        saveData.lastNonWarehouseApproximatedExcellentMealPrice = lastNonWarehouseApproximatedExcellentMealPrice;
        saveData.dailyGoodMealsSold = dailyGoodMealsSold;
        saveData.dailyExcellentMealsSold = dailyExcellentMealsSold;
        saveData.dailyGoodMealResourceWeight = dailyGoodMealResourceWeight;
        saveData.dailyGoodMealResorucePrice = dailyGoodMealResorucePrice;
        saveData.dailyExcellentMealResourceWeight = dailyExcellentMealResourceWeight;
        saveData.dailyExcellentMealResorucePrice = dailyExcellentMealResorucePrice;
        
        // Only IDs are written. BindSaveData looks each one up again and skips those that no
        // longer resolve.
        saveData.openStoreIDs = new List<int>();
        foreach (var openVillageStore in villageOpenStores)
        {
            saveData.openStoreIDs.Add(openVillageStore.GetStructureID());
        }
        
        // A dictionary foreach has no index, so i counts the slots by hand. It is reset before
        // each of the later arrays.
        int i = 0;
        saveData.marketStores = new MarketZoneStructureSaveData[marketStores.Count];
        foreach (var marketStore in marketStores)
        {
            MarketZoneStructureSaveData marketZoneStructureSaveData = new MarketZoneStructureSaveData();
            marketZoneStructureSaveData.zoneID = marketStore.Key.GetNumID();
            marketZoneStructureSaveData.marketStructureIDs = new int[marketStore.Value.Count];
            for (int j = 0; j < marketStore.Value.Count; j++)
            {
                marketZoneStructureSaveData.marketStructureIDs[j] = marketStore.Value[j].GetStructureID();
            }
            saveData.marketStores[i] = marketZoneStructureSaveData;
            i++;
        }
        
        i = 0;
        saveData.caravanMarketStores = new MarketZoneStructureSaveData[caravanMarketStores.Count];
        foreach (var caravanMarketStore in caravanMarketStores)
        {
            MarketZoneStructureSaveData marketZoneStructureSaveData = new MarketZoneStructureSaveData();
            marketZoneStructureSaveData.zoneID = caravanMarketStore.Key.GetNumID();
            marketZoneStructureSaveData.marketStructureIDs = new int[caravanMarketStore.Value.Count];
            for (int j = 0; j < caravanMarketStore.Value.Count; j++)
            {
                marketZoneStructureSaveData.marketStructureIDs[j] = caravanMarketStore.Value[j].GetStructureID();
            }
            saveData.caravanMarketStores[i] = marketZoneStructureSaveData;
            i++;
        }
        
        i = 0;
        saveData.caravanMarketStorages = new MarketZoneStructureSaveData[caravanMarketStorages.Count];
        foreach (var caravanMarketStorage in caravanMarketStorages)
        {
            MarketZoneStructureSaveData marketZoneStructureSaveData = new MarketZoneStructureSaveData();
            marketZoneStructureSaveData.zoneID = caravanMarketStorage.Key.GetNumID();
            marketZoneStructureSaveData.marketStructureIDs = new int[caravanMarketStorage.Value.Count];
            for (int j = 0; j < caravanMarketStorage.Value.Count; j++)
            {
                marketZoneStructureSaveData.marketStructureIDs[j] = caravanMarketStorage.Value[j].GetStructureID();
            }
            saveData.caravanMarketStorages[i] = marketZoneStructureSaveData;
            i++;
        }
        
        saveData.caravanOpenStoresIDs = new List<int>();
        foreach (var caravanOpenStore in caravanOpenStores)
        {
            saveData.caravanOpenStoresIDs.Add(caravanOpenStore.GetStructureID());
        }

        // The current and last prices are also copied into two parallel float arrays, in the same
        // order as resourceMarketData, next to the full serialized models written below.
        saveData.currentPrice = new float[resourceMarketData.Count];
        saveData.lastPrice = new float[resourceMarketData.Count];
        for (int j = 0; j < resourceMarketData.Count; j++)
        {
            saveData.currentPrice[j] = resourceMarketData[j].currentPrice;
            saveData.lastPrice[j] = resourceMarketData[j].lastPrice;
        }
        
        saveData.resourceMarketData = new List<PriceMarketDataSaveData>();
        foreach (PriceMarketData m in resourceMarketData)
        {
            // Each price model writes itself. The cast assumes its Serialize returns a
            // PriceMarketDataSaveData.
            saveData.resourceMarketData.Add((PriceMarketDataSaveData)m.Serialize());
        }
        
        // The organizations selling to the village and to caravans are saved as organization IDs.
        // BindSaveData turns them back into objects and skips any that no longer exist.
        saveData.groundResourceFamilyIDs = new int[sellingVillageOrganizations.Count];
        i = 0;
        foreach (var activeOrganization in sellingVillageOrganizations)
        {
            saveData.groundResourceFamilyIDs[i] = activeOrganization.GetNumID();
            i++;
        }
        
        saveData.groundResourceCaravanFamilyIDs = new int[sellingCaravanOrganizations.Count];
        i = 0;
        foreach (var activeOrganization in sellingCaravanOrganizations)
        {
            saveData.groundResourceCaravanFamilyIDs[i] = activeOrganization.GetNumID();
            i++;
        }
        
        saveData.normalAnimalMarketData = new List<PriceMarketDataSaveData>();
        foreach (PriceMarketData m in normalAnimalMarketData)
        {
            saveData.normalAnimalMarketData.Add((PriceMarketDataSaveData)m.Serialize());
        }
        // The single SAU model is saved as one entry, unlike the per-type lists.
        saveData.standardAnimalUnitMarketData = (PriceMarketDataSaveData)standardAnimalUnitMarketData.Serialize();
        
        //Storefronts
        saveData.warehouseStoreIDs = new List<int>();
        // Both the open warehouse set and the open-or-closed set are written, so BindSaveData can
        // restore them separately.
        foreach (StructureBehavior.StoreBehavior openedStore in warehouseOpenStores)
        {
            saveData.warehouseStoreIDs.Add(openedStore.GetStructureID());
        }
        
        saveData.warehouseOpenOrCloseStoreIDs = new List<int>();
        foreach (StructureBehavior.StoreBehavior openedStore in warehouseOpenOrClosedStores)
        {
            saveData.warehouseOpenOrCloseStoreIDs.Add(openedStore.GetStructureID());
        }
        
        // The five warehouse settings lists are written in index order. LoadSaveData copies them
        // back by the same position, so the saved order has to match the enum order.
        saveData.resourceWarehouseLocalMarketData = new List<MarketActionDataSaveData>();
        foreach (MarketActionData m in warehouseResourceLocalMarketData)
        {
            saveData.resourceWarehouseLocalMarketData.Add((MarketActionDataSaveData)m.Serialize());
        }
        saveData.resourceWarehouseCaravanMarketData = new List<MarketActionDataSaveData>();
        foreach (MarketActionData m in warehouseResourceCaravanMarketData)
        {
            saveData.resourceWarehouseCaravanMarketData.Add((MarketActionDataSaveData)m.Serialize());
        }
        saveData.offspringWarehouseLocalMarketData = new List<MarketActionDataSaveData>();
        foreach (MarketActionData m in warehouseOffspringLocalMarketData)
        {
            saveData.offspringWarehouseLocalMarketData.Add((MarketActionDataSaveData)m.Serialize());
        }
        saveData.offspringWarehouseCaravanMarketData = new List<MarketActionDataSaveData>();
        foreach (MarketActionData m in warehouseOffspringCaravanMarketData)
        {
            saveData.offspringWarehouseCaravanMarketData.Add((MarketActionDataSaveData)m.Serialize());
        }
        saveData.butcherableWarehouseLocalMarketData = new List<MarketActionDataSaveData>();
        foreach (MarketActionData m in warehouseButcherableLocalMarketData)
        {
            saveData.butcherableWarehouseLocalMarketData.Add((MarketActionDataSaveData)m.Serialize());
        }
        
        // Each sold-animal dictionary is flattened into one list of animal IDs with no animal
        // type. BindSaveData gets the type back from each animal's animalName.
        saveData.warehouseLocalSoldNormalAnimals = new List<int>();
        foreach (var animalsLocalValuePair in warehouseLocalSoldOffspringAnimals)
        {
            foreach (ActiveAnimal animal in animalsLocalValuePair.Value)
            {
                saveData.warehouseLocalSoldNormalAnimals.Add(animal.GetNumID());
            }
        }
        
        saveData.warehouseLocalSoldButcherableAnimals = new List<int>();
        foreach (var animalsLocalValuePair in warehouseLocalSoldButcherableAnimals)
        {
            foreach (ActiveAnimal animal in animalsLocalValuePair.Value)
            {
                saveData.warehouseLocalSoldButcherableAnimals.Add(animal.GetNumID());
            }
        }
        
        saveData.warehouseCaravanSoldNormalAnimals = new List<int>();
        foreach (var animalsCaravanValuePair in warehouseCaravanSoldOffspringAnimals)
        {
            foreach (ActiveAnimal animal in animalsCaravanValuePair.Value)
            {
                saveData.warehouseCaravanSoldNormalAnimals.Add(animal.GetNumID());
            }
        }

        // Corpses are also saved as IDs only; their animal type is read back from the corpse's
        // mortalBase when binding.
        saveData.warehouseSoldCorpses = new List<int>();
        foreach (var corpsesLocalValuePair in warehouseLocalSoldCorpses)
        {
            foreach (Corpse corpse in corpsesLocalValuePair.Value)
            {
                saveData.warehouseSoldCorpses.Add(corpse.GetNumID());
            }
        }
        
        // Demanded and offered amounts are written as parallel lists, with the enum cast to int as
        // the ID.
        saveData.lastDayDemandedResourcesIDs = new List<int>();
        saveData.lastDayDemandedResourcesAmounts = new List<int>();
        foreach (var demandedResourcePair in lastDayDemandedResources)
        {
            saveData.lastDayDemandedResourcesIDs.Add((int)demandedResourcePair.Key);
            saveData.lastDayDemandedResourcesAmounts.Add(demandedResourcePair.Value);
        }
        
        saveData.lastDayOfferedResourcesIDs = new List<int>();
        saveData.lastDayOfferedResourcesAmounts = new List<int>();
        foreach (var offeredResourcePair in lastDayOfferedResources)
        {
            saveData.lastDayOfferedResourcesIDs.Add((int)offeredResourcePair.Key);
            saveData.lastDayOfferedResourcesAmounts.Add(offeredResourcePair.Value);
        }

        // The out-of-stock flags are written as parallel arrays of resource ID and flag, in
        // dictionary order.
        saveData.warehouseOutOfStockDictIDs = new int[outOfStockNotified.Count];
        saveData.warehouseOutOfStockDictValues = new bool[outOfStockNotified.Count];
        i = 0;
        foreach (var sellDictItem in outOfStockNotified)
        {
            saveData.warehouseOutOfStockDictIDs[i] = (int)sellDictItem.Key;
            saveData.warehouseOutOfStockDictValues[i] = sellDictItem.Value;
            i++;
        }
        
        return saveData;
    }

    /// <summary>
    /// First loading step, run as a coroutine that yields between blocks to spread the work over
    /// frames. Nested LoadSaveData coroutines are advanced with a single MoveNext, so only their
    /// first step runs here. Blocks for older save fields check for null and copy their values into
    /// the current structures.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        MarketManagerSaveData saveDataT = (MarketManagerSaveData) saveData;
        
        dailyNormalMealsSold = saveDataT.dailyNormalMealsSold;
        dailyGoodMealsSold = saveDataT.dailyGoodMealsSold;
        dailyExcellentMealsSold = saveDataT.dailyExcellentMealsSold;
        dailyNormalMealResourceWeight = saveDataT.dailyNormalMealResourceWeight;
        dailyNormalMealResorucePrice = saveDataT.dailyNormalMealResorucePrice;
        dailyGoodMealResourceWeight = saveDataT.dailyGoodMealResourceWeight;
        dailyGoodMealResorucePrice = saveDataT.dailyGoodMealResorucePrice;
        dailyExcellentMealResourceWeight = saveDataT.dailyExcellentMealResourceWeight;
        dailyExcellentMealResorucePrice = saveDataT.dailyExcellentMealResorucePrice;

        //have to do this first so the resources will actually exist within the dicts
        CreateStartingPriceData();
        
        // These are assigned after CreateStartingPriceData because that call resets every meal
        // price to its base price.
        approximatedNormalMealPrice = saveDataT.approximatedMealPrice;
        approximatedGoodMealPrice = saveDataT.approximatedGoodMealPrice;
        approximatedExcellentMealPrice = saveDataT.approximatedExcellentMealPrice;
        
        lastNonWarehouseApproximatedMealPrice = saveDataT.lastNonWarehouseApproximatedMealPrice;
        lastNonWarehouseApproximatedGoodMealPrice = saveDataT.lastNonWarehouseApproximatedGoodMealPrice;
        lastNonWarehouseApproximatedExcellentMealPrice = saveDataT.lastNonWarehouseApproximatedExcellentMealPrice;
        
        if (saveDataT.resourceMarketData != null)
        {   
            // Mathf.Min keeps the loop in range when the save holds more or fewer resources than
            // the current list.
            int toVal = Mathf.Min(saveDataT.resourceMarketData.Count, resourceMarketData.Count);
            for (int i = 0; i < toVal; i++)
            {
                resourceMarketData[i].LoadSaveData(saveDataT.resourceMarketData[i]).MoveNext();
                yield return 0;
            }
        }
        
        //Animals
        if (saveDataT.normalAnimalMarketData != null)
        {
            int toVal = Mathf.Min(saveDataT.normalAnimalMarketData.Count, normalAnimalMarketData.Count);
            for (int j = 0; j < toVal; j++)
            {
                // The saved position j goes through VersionPatchUtilities.LoadAnimalNameValue
                // before it is used as an index, so the entry that receives the data can be at a
                // different position from j.
                int animalNameVal = (int)VersionPatchUtilities.LoadAnimalNameValue(j);
                normalAnimalMarketData[animalNameVal].LoadSaveData(saveDataT.normalAnimalMarketData[j]).MoveNext();
            }
        }
        yield return 0;
        
        // The SAU model is restored on its own. If the save has none, it keeps the starting values
        // from CreateStartingPriceData.
        if (saveDataT.standardAnimalUnitMarketData != null)
        {
            standardAnimalUnitMarketData.LoadSaveData(saveDataT.standardAnimalUnitMarketData).MoveNext();
        }

        // Only the local resource list is null-checked. The other four storefront lists are read
        // inside the same branch, so they are expected whenever it is present. Each loop runs to
        // the saved count, so a save must not hold more entries than the current lists.
        if (saveDataT.resourceWarehouseLocalMarketData != null)
        {
            //Storefronts
            for (int i = 0; i < saveDataT.resourceWarehouseLocalMarketData.Count; i++)
            {
                warehouseResourceLocalMarketData[i].LoadSaveData(saveDataT.resourceWarehouseLocalMarketData[i]).MoveNext();
            }
            yield return 0;
            for (int i = 0; i < saveDataT.resourceWarehouseCaravanMarketData.Count; i++)
            {
                warehouseResourceCaravanMarketData[i].LoadSaveData(saveDataT.resourceWarehouseCaravanMarketData[i]).MoveNext();
            }
            yield return 0;
            for (int i = 0; i < saveDataT.offspringWarehouseLocalMarketData.Count; i++)
            {
                warehouseOffspringLocalMarketData[i].LoadSaveData(saveDataT.offspringWarehouseLocalMarketData[i]).MoveNext();
            }
            yield return 0;
            for (int i = 0; i < saveDataT.offspringWarehouseCaravanMarketData.Count; i++)
            {
                warehouseOffspringCaravanMarketData[i].LoadSaveData(saveDataT.offspringWarehouseCaravanMarketData[i]).MoveNext();
            }
            yield return 0;
            for (int i = 0; i < saveDataT.butcherableWarehouseLocalMarketData.Count; i++)
            {
                warehouseButcherableLocalMarketData[i].LoadSaveData(saveDataT.butcherableWarehouseLocalMarketData[i]).MoveNext();
            }
        }
        
        //Old market update
        if (saveDataT.warehouseResourceMarketData != null)
        {
            for (int i = 0; i < saveDataT.warehouseResourceMarketData.Count; i++)
            {
                WarehouseMarketDataOldSaveData olData = saveDataT.warehouseResourceMarketData[i];
                
                warehouseResourceLocalMarketData[i].pricingType = VersionPatchUtilities.LoadWarehousePricingType(olData.warehousePricingType);
                warehouseResourceCaravanMarketData[i].pricingType = VersionPatchUtilities.LoadWarehousePricingType(olData.warehousePricingType);
                warehouseResourceLocalMarketData[i].customPrice = olData.price;
                warehouseResourceCaravanMarketData[i].customPrice = olData.price;
            }
        }
        yield return 0;
        // Older offspring settings are likewise copied to both the local and the caravan offspring
        // entries.
        if (saveDataT.warehouseNormalAnimalMarketData != null)
        {
            for (int i = 0; i < saveDataT.warehouseNormalAnimalMarketData.Count; i++)
            {
                WarehouseMarketDataOldSaveData olData = saveDataT.warehouseNormalAnimalMarketData[i];
                
                warehouseOffspringLocalMarketData[i].pricingType = VersionPatchUtilities.LoadWarehousePricingType(olData.warehousePricingType);
                warehouseOffspringCaravanMarketData[i].pricingType = VersionPatchUtilities.LoadWarehousePricingType(olData.warehousePricingType);
                warehouseOffspringLocalMarketData[i].customPrice = olData.price;
                warehouseOffspringCaravanMarketData[i].customPrice = olData.price;
            }
        }
        yield return 0;
        // Here the index is cast straight to AnimalName. Hunted and pet types are skipped, so
        // their butcherable settings keep the defaults from CreateStartingPriceData, where hunted
        // types are set to sell everything at market price.
        if (saveDataT.warehouseButcherableAndCorpseAnimalMarketData != null)
        {
            for (int i = 0; i < saveDataT.warehouseButcherableAndCorpseAnimalMarketData.Count; i++)
            {
                AnimalName animalName = (AnimalName)i;
                AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);
                
                // Skip hunted and pet animals
                if (animalAsset.isHuntedByHunters || animalAsset.isPet)
                {
                    continue;
                }
                
                WarehouseMarketDataOldSaveData olData = saveDataT.warehouseButcherableAndCorpseAnimalMarketData[i];

                warehouseButcherableLocalMarketData[i].pricingType = VersionPatchUtilities.LoadWarehousePricingType(olData.warehousePricingType);
                warehouseButcherableLocalMarketData[i].customPrice = olData.price;
            }
        }
        yield return 0;
        // Older per-resource sell amounts. A positive amount becomes a Specific-mode local sell of
        // exactly that many; zero and negative entries are ignored.
        if (saveDataT.warehouseSellDictIDs != null)
        {
            for (int i = 0; i < saveDataT.warehouseSellDictIDs.Length; i++)
            {
                int saveAmount = saveDataT.warehouseSellDictAmounts[i];
                if (saveAmount > 0)
                {
                    int resId = saveDataT.warehouseSellDictIDs[i];
                    warehouseResourceLocalMarketData[resId].marketAction = WarehouseMarketAction.Sell;
                    warehouseResourceLocalMarketData[resId].sellMarketMode = WarehouseMarketMode.Specific;
                    warehouseResourceLocalMarketData[resId].specificAmountToSell = saveAmount;
                }
            }
        }
        
        yield return 0;
        //Last day demanded offered
        if (saveDataT.lastDayDemandedResourcesIDs != null)
        {
            // Dictionary.Add throws on a duplicate key, so these dictionaries must still be empty
            // from Awake and the saved IDs must be distinct.
            for (int i = 0; i < saveDataT.lastDayDemandedResourcesIDs.Count; i++)
            {
                lastDayDemandedResources.Add((ResourceName) saveDataT.lastDayDemandedResourcesIDs[i], saveDataT.lastDayDemandedResourcesAmounts[i]);
            }
        }
        yield return 0;
        if (saveDataT.lastDayOfferedResourcesIDs != null)
        {
            for (int i = 0; i < saveDataT.lastDayOfferedResourcesIDs.Count; i++)
            {
                lastDayOfferedResources.Add((ResourceName) saveDataT.lastDayOfferedResourcesIDs[i], saveDataT.lastDayOfferedResourcesAmounts[i]);
            }
        }
        yield return 0;
        
        //Out of stock notified
        if (saveDataT.warehouseOutOfStockDictIDs != null)
        {
            // CreateStartingPriceData has already added a false flag for every resource, so the
            // update branch is the usual path. The Add branch covers IDs that it did not add.
            for (int i = 0; i < saveDataT.warehouseOutOfStockDictIDs.Length; i++)
            {
                ResourceName resName = (ResourceName) saveDataT.warehouseOutOfStockDictIDs[i];
                if (!outOfStockNotified.ContainsKey(resName))
                {
                    outOfStockNotified.Add(resName, saveDataT.warehouseOutOfStockDictValues[i]);
                }
                else
                {
                    outOfStockNotified[resName] = saveDataT.warehouseOutOfStockDictValues[i];
                }
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Second loading step. It turns saved IDs back into objects through the structure, zone,
    /// animal, corpse and organization databases, so those must already be loaded. The open-store
    /// sets and organization sets skip IDs that do not resolve, while the zone-keyed lists read
    /// every saved structure ID directly.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        MarketManagerSaveData saveDataT = (MarketManagerSaveData) saveData;
        
        if (saveDataT.openStoreIDs != null)
        {
            foreach (int openStoreID in saveDataT.openStoreIDs)
            {
                Structure structure = BuildManager.instance.structureDB.GetItemByID(openStoreID);
                if (structure != null)
                {
                    // The as-cast yields null when the structure's behaviour is not a
                    // StoreBehavior, and that null is then added to the set.
                    villageOpenStores.Add(structure.GetStructureBehavior() as StructureBehavior.StoreBehavior);
                }
            }
        }
        yield return 0;
        // Serialize always writes this array, even when it is empty, so it is read without a null
        // check. Dictionary.Add here requires each zone ID to appear only once.
        for (int i = 0; i < saveDataT.marketStores.Length; i++)
        {
            Zone marketZone = BuildManager.instance.zoneDB.GetItemByID(saveDataT.marketStores[i].zoneID);
            List<StructureBehavior.StoreBehavior> marketStoreList = new List<StructureBehavior.StoreBehavior>();
            int[] marketStructureIDs = saveDataT.marketStores[i].marketStructureIDs;
            for (int j = 0; j < marketStructureIDs.Length; j++)
            {
                marketStoreList.Add(BuildManager.instance.structureDB.GetItemByID(marketStructureIDs[j]).GetStructureBehavior() as StructureBehavior.StoreBehavior);
            }
            marketStores.Add(marketZone, marketStoreList);
        }
        yield return 0;
        // The caravan store and storage arrays are null-checked. Otherwise they are rebuilt the
        // same way as the market stores above.
        if (saveDataT.caravanMarketStores != null)
        {
            for (int i = 0; i < saveDataT.caravanMarketStores.Length; i++)
            {
                Zone caravanMarketZone = BuildManager.instance.zoneDB.GetItemByID(saveDataT.caravanMarketStores[i].zoneID);
                List<StructureBehavior.StoreBehavior> caravanMarketStoreList = new List<StructureBehavior.StoreBehavior>();
                int[] caravanMarketStructureIDs = saveDataT.caravanMarketStores[i].marketStructureIDs;
                for (int j = 0; j < caravanMarketStructureIDs.Length; j++)
                {
                    caravanMarketStoreList.Add(BuildManager.instance.structureDB.GetItemByID(caravanMarketStructureIDs[j]).GetStructureBehavior() as StructureBehavior.StoreBehavior);
                }
                caravanMarketStores.Add(caravanMarketZone, caravanMarketStoreList);
            }
        }
        yield return 0;
        if (saveDataT.caravanMarketStorages != null)
        {
            for (int i = 0; i < saveDataT.caravanMarketStorages.Length; i++)
            {
                Zone caravanMarketZone = BuildManager.instance.zoneDB.GetItemByID(saveDataT.caravanMarketStorages[i].zoneID);
                List<StructureBehavior.CaravanStorageBehavior> caravanMarketStorageList = new List<StructureBehavior.CaravanStorageBehavior>();
                int[] caravanMarketStorageIDs = saveDataT.caravanMarketStorages[i].marketStructureIDs;
                for (int j = 0; j < caravanMarketStorageIDs.Length; j++)
                {
                    caravanMarketStorageList.Add(BuildManager.instance.structureDB.GetItemByID(caravanMarketStorageIDs[j]).GetStructureBehavior() as StructureBehavior.CaravanStorageBehavior);
                }
                caravanMarketStorages.Add(caravanMarketZone, caravanMarketStorageList);
            }
        }
        yield return 0;
        if (saveDataT.caravanOpenStoresIDs != null)
        {
            for (int i = 0; i < saveDataT.caravanOpenStoresIDs.Count; i++)
            {
                int caravanOpenStoreID = saveDataT.caravanOpenStoresIDs[i];
                Structure structure = BuildManager.instance.structureDB.GetItemByID(caravanOpenStoreID);
                if (structure != null)
                {
                    caravanOpenStores.Add(structure.GetStructureBehavior() as StructureBehavior.StoreBehavior);
                }
            }
        }
        
        yield return 0;
        //Storefronts
        if (saveDataT.warehouseStoreIDs != null)
        {
            foreach (int openStoreID in saveDataT.warehouseStoreIDs)
            {
                Structure structure = BuildManager.instance.structureDB.GetItemByID(openStoreID);
                if (structure != null)
                {
                    warehouseOpenStores.Add(structure.GetStructureBehavior() as StructureBehavior.StoreBehavior);
                }
            }
        }
        yield return 0;
        if (saveDataT.warehouseOpenOrCloseStoreIDs != null)
        {
            foreach (int openStoreID in saveDataT.warehouseOpenOrCloseStoreIDs)
            {
                Structure structure = BuildManager.instance.structureDB.GetItemByID(openStoreID);
                
                if (structure != null)
                {
                    warehouseOpenOrClosedStores.Add(structure.GetStructureBehavior() as StructureBehavior.StoreBehavior);
                }
            }
        }
        
        yield return 0;
        //Old sold to warehouse lists for each animal
        if (saveDataT.warehouseSoldAnimals != null)
        {
            for (int i = 0; i < saveDataT.warehouseSoldAnimals.Count; i++)
            {
                int animalID = saveDataT.warehouseSoldAnimals[i];
                ActiveAnimal activeAnimal = AnimalManager.instance.activeAnimalDB.GetItemByID(animalID);
                if (activeAnimal != null)
                {
                    if (activeAnimal.WithinButcheringAge())
                    {
                        warehouseLocalSoldButcherableAnimals[activeAnimal.animalName].Add(activeAnimal);
                        warehouseButcherableLocalMarketData[(int)activeAnimal.animalName].sellMarketMode =
                            WarehouseMarketMode.Specific;
                        warehouseButcherableLocalMarketData[(int)activeAnimal.animalName].marketAction =
                            WarehouseMarketAction.Sell;
                    }
                    
                    if (!activeAnimal.WithinAgeOnlyForButchering())
                    {
                        warehouseLocalSoldOffspringAnimals[activeAnimal.animalName].Add(activeAnimal);
                        warehouseOffspringLocalMarketData[(int)activeAnimal.animalName].sellMarketMode =
                            WarehouseMarketMode.Specific;
                        warehouseOffspringLocalMarketData[(int)activeAnimal.animalName].marketAction =
                            WarehouseMarketAction.Sell;
                        
                        warehouseCaravanSoldOffspringAnimals[activeAnimal.animalName].Add(activeAnimal);
                        warehouseOffspringCaravanMarketData[(int)activeAnimal.animalName].sellMarketMode =
                            WarehouseMarketMode.Specific;
                        warehouseOffspringCaravanMarketData[(int)activeAnimal.animalName].marketAction =
                            WarehouseMarketAction.Sell;
                    }
                }
            }
        }

        yield return 0;
        if (saveDataT.warehouseLocalSoldNormalAnimals != null)
        {
            //warehouseLocalSoldNormalAnimals
            for (int i = 0; i < saveDataT.warehouseLocalSoldNormalAnimals.Count; i++)
            {
                ActiveAnimal activeAnimal = AnimalManager.instance.activeAnimalDB.GetItemByID(saveDataT.warehouseLocalSoldNormalAnimals[i]);
                // Animals that have since aged into butcher-only range are left out of the
                // offspring list. ValidateAnimalToSellListsByAgeUpdate applies the same rule at
                // run time.
                if (activeAnimal != null && !activeAnimal.WithinAgeOnlyForButchering())
                {
                    warehouseLocalSoldOffspringAnimals[activeAnimal.animalName].Add(activeAnimal);
                }
            }
        }
        
        yield return 0;
        if (saveDataT.warehouseLocalSoldButcherableAnimals != null)
        {
            //warehouseLocalSoldButcherableAnimals
            for (int i = 0; i < saveDataT.warehouseLocalSoldButcherableAnimals.Count; i++)
            {
                ActiveAnimal activeAnimal = AnimalManager.instance.activeAnimalDB.GetItemByID(saveDataT.warehouseLocalSoldButcherableAnimals[i]);
                // The butcherable list is restored without an age check.
                if (activeAnimal != null)
                {
                    warehouseLocalSoldButcherableAnimals[activeAnimal.animalName].Add(activeAnimal);
                }
            }
        }
        
        
        yield return 0;
        if (saveDataT.warehouseCaravanSoldNormalAnimals != null)
        {
            //warehouseCaravanSoldNormalAnimals
            for (int i = 0; i < saveDataT.warehouseCaravanSoldNormalAnimals.Count; i++)
            {
                ActiveAnimal activeAnimal = AnimalManager.instance.activeAnimalDB.GetItemByID(saveDataT.warehouseCaravanSoldNormalAnimals[i]);
                if (activeAnimal != null && !activeAnimal.WithinAgeOnlyForButchering())
                {
                    warehouseCaravanSoldOffspringAnimals[activeAnimal.animalName].Add(activeAnimal);
                }
            }
        }

        yield return 0;
        //warehouseSoldCorpses
        for (int i = 0; i < saveDataT.warehouseSoldCorpses.Count; i++)
        {
            Corpse corpse = CorpseManager.instance.CorpseDB.GetItemByID(saveDataT.warehouseSoldCorpses[i]);
            if (corpse != null && corpse.mortalBase is BaseAnimal baseAnimal)
            {
                warehouseLocalSoldCorpses[baseAnimal.animalName].Add(corpse);
            }
        }
        
        yield return 0;
        //groundResourceFamilyIDs
        for (int j = 0; j < saveDataT.groundResourceFamilyIDs.Length; j++)
        {
            ActiveOrganization activeOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(saveDataT.groundResourceFamilyIDs[j]);
            if (activeOrganization != null)
            {
                sellingVillageOrganizations.Add(activeOrganization);
            }
        }
        yield return 0;
        //groundResourceCaravanFamilyIDs
        for (int j = 0; j < saveDataT.groundResourceCaravanFamilyIDs.Length; j++)
        {
            ActiveOrganization activeOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(saveDataT.groundResourceCaravanFamilyIDs[j]);
            if (activeOrganization != null)
            {
                sellingCaravanOrganizations.Add(activeOrganization);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Third loading step. It hooks the early-day and morning ticks, so prices only begin to move
    /// from here on. It then builds the ingredient and feeder lists and sorts them by the prices
    /// already loaded.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        GameManager.instance.onEarlyDayTick.AddListener(OnEarlyDayTick);
        GameManager.instance.onMorningStartTick.AddListener(OnMorningTick);
        
        // Order resources by weight price
        ingredientsOrderedByWeightPrice = new List<ResourceName>();
        // Every ResourceName that EconomyManager reports as an ingredient is collected. They are
        // left unsorted here and sorted at the end of this method.
        foreach (ResourceName resourceName in Enum.GetValues(typeof(ResourceName)))
        {
            if (EconomyManager.instance.IsResourceIngredient(resourceName))
            {
                ingredientsOrderedByWeightPrice.Add(resourceName);
            }
        }
        // Collects each animal's feeder resources without duplicates. The List.Contains check
        // scans the list each time.
        animalFeederFoodOrderedByWeightPrice = new List<ResourceName>();
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            List<ResourceName> feederResources = AnimalManager.instance.GetAnimalFeederResources(animalName);
            foreach (ResourceName feederResource in feederResources)
            {
                if (!animalFeederFoodOrderedByWeightPrice.Contains(feederResource))
                {
                    animalFeederFoodOrderedByWeightPrice.Add(feederResource);
                }
            }
        }
        
        // When the version patch asks for it and no warehouse storefront has been registered from
        // save data or OnStoreAddedToWarehouse, the set is rebuilt by scanning every warehouse
        // zone for Storefront structures.
        if (VersionPatchUtilities.ShouldScanForWarehouseStores())
        {
            if (warehouseOpenOrClosedStores.Count == 0)
            {
                List<Zone> warehouseZones = BuildManager.instance.zoneDB.GetZonesByType(ZoneName.Warehouse);
                foreach (Zone warehouseZone in warehouseZones)
                {
                    foreach (IAITargetable targetable in warehouseZone.GetTargetables())
                    {
                        if (targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.Storefront)
                        {
                            warehouseOpenOrClosedStores.Add(structure.GetStructureBehavior() as StructureBehavior.StoreBehavior);
                        }
                    }
                }
            }
        }

        // Must run after both lists are built and after resourceMarketData exists, since the
        // comparison reads current prices.
        ResortIngredientPricePerWeight();
        yield return 0;
    }
    
    /// <summary>
    /// Returns the stored array itself, not a copy.
    /// </summary>
    public float[] GetBaseDailyStockReference()
    {
        return baseDailyStockDays;
    }
    
    /// <summary>
    /// Sorts both lists from the lowest to the highest current price per unit of weight. For
    /// example, price 12 at weight 4 gives 3.0, which sorts before price 10 at weight 2, which
    /// gives 5.0. Differences under 0.0001 count as a tie, and since List.Sort is not stable, tied
    /// resources may swap places between calls.
    /// </summary>
    private void ResortIngredientPricePerWeight()
    {
        ingredientsOrderedByWeightPrice.Sort((resourceA, resourceB) =>
        {
            float pricePerWeightA = resourceMarketData[(int)resourceA].currentPrice /
                                    EconomyManager.instance.GetResourceWeight(resourceA);
            float pricePerWeightB = resourceMarketData[(int)resourceB].currentPrice /
                                    EconomyManager.instance.GetResourceWeight(resourceB);

            // Check for near equality
            if (Math.Abs(pricePerWeightA - pricePerWeightB) < 0.0001f)
            {
                return 0;
            }
            return Math.Sign(pricePerWeightA - pricePerWeightB);
        });

        // The feeder list uses the same comparison as the ingredient list.
        animalFeederFoodOrderedByWeightPrice.Sort((resourceA, resourceB) =>
        {
            float pricePerWeightA = resourceMarketData[(int)resourceA].currentPrice /
                                    EconomyManager.instance.GetResourceWeight(resourceA);
            float pricePerWeightB = resourceMarketData[(int)resourceB].currentPrice /
                        EconomyManager.instance.GetResourceWeight(resourceB);

            // Check for near equality
            if (Math.Abs(pricePerWeightA - pricePerWeightB) < 0.0001f)
            {
                return 0;
            }
            return Math.Sign(pricePerWeightA - pricePerWeightB);
        });
    }

    /// <summary>
    /// Entry point for a new game. Only the price and warehouse data are built here; the store and
    /// organization collections start empty from Awake.
    /// </summary>
    public void InitNewGameData()
    {
        CreateStartingPriceData();
    }
    
    /// <summary>
    /// Builds every price model and every warehouse setting from the base values in EconomyManager
    /// and AnimalManager, and resets the meal price estimates. Both InitNewGameData and
    /// LoadSaveData call it, and LoadSaveData then overwrites the saved parts.
    /// </summary>
    private void CreateStartingPriceData()
    {
        //resource price initializations
        baseDailyStockDays = new float[(int)WorldTime.daysInYear];
        for (int i = 0; i < baseDailyStockDays.Length; i++)
        {
            baseDailyStockDays[i] = instance.marketData.stockDaysBase;
        }
        
        //Resources
        resourceMarketData = new List<PriceMarketData>();
        foreach (ResourceName x in
            Enum.GetValues(typeof(ResourceName)))
        {
            // Each resource model gets its name, base price, and estimated daily demand, supply
            // and stock. They are added in enum order so that (int)ResourceName indexes them.
            resourceMarketData.Add(new PriceMarketData(
                x.ToString(), 
                EconomyManager.instance.GetResourceBasePrice(x),
                EconomyManager.instance.GetResourceEstimatedDailyDemand(x),
                EconomyManager.instance.GetResourceEstimatedDailySupply(x),
                EconomyManager.instance.GetResourceEstimatedDailyStock(x)));
        }
        
        //Animals
        //Normal Animals
        normalAnimalMarketData = new List<PriceMarketData>();
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            normalAnimalMarketData.Add(new PriceMarketData(
                "N" + animalName,
                AnimalManager.instance.GetOffspringBasePrice(animalName),
                AnimalManager.instance.GetAnimalEstimatedDailyDemand(animalName),
                AnimalManager.instance.GetNormalAnimalEstimatedDailySupply(animalName),
                AnimalManager.instance.GetNormalAnimalEstimatedDailyStock(animalName)));
        }

        //Butcherable Animals
        standardAnimalUnitMarketData = new PriceMarketData("StandardAnimalUnit", 
            AnimalManager.instance.GetStandardAnimalUnitStartingPrice(), 
            AnimalManager.instance.GetStandardAnimalUnitEstimatedDailyDemand(),
            AnimalManager.instance.GetStandardAnimalUnitEstimatedDailySupply(),
            AnimalManager.instance.GetStandardAnimalUnitEstimatedDailyStock());
        
        // The local and caravan settings for each resource start from the same base price. Their
        // pricing type, action and modes start at whatever MarketActionData's constructor sets.
        warehouseResourceLocalMarketData = new List<MarketActionData>();
        warehouseResourceCaravanMarketData = new List<MarketActionData>();
        warehouseOffspringLocalMarketData = new List<MarketActionData>();
        warehouseOffspringCaravanMarketData = new List<MarketActionData>();
        warehouseButcherableLocalMarketData = new List<MarketActionData>();
        foreach (ResourceName resource in Enum.GetValues(typeof(ResourceName)))
        {
            int basePrice = EconomyManager.instance.GetResourceBasePrice(resource);
            warehouseResourceLocalMarketData.Add(new MarketActionData(MarketActionDataType.LocalMarket, basePrice));
            warehouseResourceCaravanMarketData.Add(new MarketActionData(MarketActionDataType.CaravanMarket, basePrice));

            // Only missing keys are added, so out-of-stock flags that are already set survive a
            // second call.
            if (!outOfStockNotified.ContainsKey(resource))
            {
                outOfStockNotified.Add(resource, false);
            }
        }
        foreach (AnimalName animal in Enum.GetValues(typeof(AnimalName)))
        {
            int offspringBasePrice = AnimalManager.instance.GetOffspringBasePrice(animal);
            warehouseOffspringLocalMarketData.Add(new MarketActionData(MarketActionDataType.LocalMarket, offspringBasePrice));
            warehouseOffspringCaravanMarketData.Add(new MarketActionData(MarketActionDataType.CaravanMarket, offspringBasePrice));
            
            // The butcherable base price is the SAU starting price times the type's ratio. For
            // example, a starting price of 10 with a ratio of 2.5 gives 25.
            int butcherableBasePrice = GetButcherableBasePrice(animal);
            MarketActionData butcherableAutoSellMarketData = new MarketActionData(MarketActionDataType.LocalButchers, butcherableBasePrice);
            // Hunted types are set to sell every available animal or corpse to local butchers at
            // market price.
            if (AnimalTypeIsAutomaticallySold(animal))
            {
                butcherableAutoSellMarketData.marketAction = WarehouseMarketAction.Sell;
                butcherableAutoSellMarketData.pricingType = WarehousePricingType.AsMarket;
                butcherableAutoSellMarketData.sellMarketMode = WarehouseMarketMode.All;
            }
            warehouseButcherableLocalMarketData.Add(butcherableAutoSellMarketData);
        }

        // Each meal estimate starts at its base price, and the fallback copies start at the same
        // values.
        approximatedNormalMealPrice = EconomyManager.instance.GetResourceBasePrice(ResourceName.NormalMeal);
        approximatedGoodMealPrice = EconomyManager.instance.GetResourceBasePrice(ResourceName.GoodMeal);
        approximatedExcellentMealPrice = EconomyManager.instance.GetResourceBasePrice(ResourceName.ExcellentMeal);
        
        lastNonWarehouseApproximatedMealPrice = approximatedNormalMealPrice;
        lastNonWarehouseApproximatedGoodMealPrice = approximatedGoodMealPrice;
        lastNonWarehouseApproximatedExcellentMealPrice = approximatedExcellentMealPrice;
    }

    public bool AnimalTypeIsAutomaticallySold(AnimalName animalName)
    {
        //return isHunted bool
        return AnimalManager.instance.GetAnimalAsset(animalName).isHuntedByHunters;
    }
    
    /// <summary>
    /// Counts one sale toward the offspring model's daily sold total, then lets the selling
    /// organization record the sale.
    /// </summary>
    public void OnNormalAnimalSold(ActiveAnimal activeAnimalSold, ActiveOrganization storeActiveOrganization)
    {
        normalAnimalMarketData[(int)activeAnimalSold.animalName].dailyAccumulatedSold += 1;
        storeActiveOrganization.OnNormalAnimalSold(activeAnimalSold);
    }
    
    public void OnButcherAnimalSold(ActiveAnimal activeAnimalSold, ActiveOrganization storeActiveOrganization)
    {
        // Sales are counted in SAU, so one animal with a ratio of 2.5 adds 2.5 to the daily sold
        // total.
        standardAnimalUnitMarketData.dailyAccumulatedSold += AnimalManager.instance.GetStandardAnimalUnitRatio(activeAnimalSold.animalName);
        storeActiveOrganization.OnButcherAnimalSold(activeAnimalSold);
    }

    public void OnCorpseAnimalSold(Corpse corpseSold, ActiveOrganization storeActiveOrganization)
    {
        // The corpse's mortalBase is cast to BaseAnimal without a check, so only animal corpses
        // are expected here.
        BaseAnimal baseAnimal = (BaseAnimal)corpseSold.mortalBase;
        standardAnimalUnitMarketData.dailyAccumulatedSold += AnimalManager.instance.GetStandardAnimalUnitRatio(baseAnimal.animalName);
        storeActiveOrganization.OnCorpseAnimalSold(corpseSold);
    }
    
    /// <summary>
    /// Adds every sold amount to its resource's daily sold total. It then notifies the selling
    /// organization with costMoney, and finally raises OnResourcesSoldEvent with the same
    /// dictionary.
    /// </summary>
    public void OnResourcesSold(Dictionary<ResourceName, int> resourcesSold, ActiveOrganization storeActiveOrganization, bool costMoney)
    {
        foreach (var resourceSold in resourcesSold)
        {
            resourceMarketData[(int) resourceSold.Key].dailyAccumulatedSold += resourceSold.Value;
        }
        storeActiveOrganization.OnResourcesSold(resourcesSold, costMoney);
        OnResourcesSoldEvent.Invoke(resourcesSold);
    }
    
    /// <summary>
    /// Records sales made from the warehouse. Meal counts feed CalculateMealPrice, and the ruling
    /// organization is credited with amount times the warehouse price on the buyer's side. For
    /// example, 3 NormalMeal at a local warehouse price of 8 credits 24. Resource price models are
    /// not changed here.
    /// </summary>
    public void OnResourcesSoldThroughWarehouse(Dictionary<ResourceName, int> resourcesSold, ActiveOrganization storeActiveOrganization, bool isCaravanBuyer)
    {
        //Meal price
        if (resourcesSold.TryGetValue(ResourceName.NormalMeal, out int normalCount))
        {
            dailyNormalMealsSold += normalCount;
        }
        if (resourcesSold.TryGetValue(ResourceName.GoodMeal, out int goodCount))
        {
            dailyGoodMealsSold += goodCount;
        }
        if (resourcesSold.TryGetValue(ResourceName.ExcellentMeal, out int excCount))
        {
            dailyExcellentMealsSold += excCount;
        }
        
        foreach (var resourceSold in resourcesSold)
        {
            int resourcePrice = isCaravanBuyer ? GetCaravanWarehousePrice(resourceSold.Key) : GetLocalWarehousePrice(resourceSold.Key);
            PlayerManager.instance.GetActiveRulingOrganization().OnRulerResourcesSold(resourceSold.Key, resourceSold.Value * resourcePrice);
        }
    }
    
    /// <summary>
    /// Routes a store by its zone's behaviour: warehouse, then caravan marketplace, then village. A
    /// store already in its set is ignored, so the opened event fires once. Only the village path
    /// sets openedStoreLastDay, and only the caravan and village paths record the owning
    /// organization as a seller.
    /// </summary>
    public void OpenStore(StructureBehavior.StoreBehavior storeBehavior)
    {
        Zone zone = storeBehavior.GetStructure().GetOwningZone();
        if (zone == null)
        {
            /* Game manager is loading a game currently - don't need to add open stores to villageOpenStores (or caravanOpenStores for that matter)
               since they will be deserialized from the save data */
            return;
        }

        if (zone.GetZoneBehaviour() is ZoneBehaviors.WarehouseBehavior)
        {
            if (!warehouseOpenStores.Contains(storeBehavior))
            {
                warehouseOpenStores.Add(storeBehavior);
                OnStoreHasBeenOpenedEvent.Invoke(storeBehavior);
            }
            return;
        }
        
        if (zone.GetZoneBehaviour() is ZoneBehaviors.CaravanMarketplaceBehavior)
        {
            if (!caravanOpenStores.Contains(storeBehavior))
            {
                caravanOpenStores.Add(storeBehavior);
                OnStoreHasBeenOpenedEvent.Invoke(storeBehavior);
                ActiveOrganization owningOrganization = storeBehavior.GetOwningOrganization();
                sellingCaravanOrganizations.Add(owningOrganization);
            }
            // NOTE: store in caravan open stores but not village open stores.
            return;
        }
        
        if (!villageOpenStores.Contains(storeBehavior))
        {
            villageOpenStores.Add(storeBehavior);
            OnStoreHasBeenOpenedEvent.Invoke(storeBehavior);
            ActiveOrganization owningOrganization = storeBehavior.GetOwningOrganization();
            sellingVillageOrganizations.Add(owningOrganization);
            owningOrganization.openedStoreLastDay = true;
        }
    }

    public void CloseStore(StructureBehavior.StoreBehavior storeBehavior)
    {
        // The store is removed from all three sets, whichever one it was in.
        warehouseOpenStores.Remove(storeBehavior);
        caravanOpenStores.Remove(storeBehavior);
        villageOpenStores.Remove(storeBehavior);
        
        ActiveOrganization organization = storeBehavior.GetOwningOrganization();
        // The event fires even if the store was not open. The owning organization stays in both
        // selling sets as long as it still has any store in villageOpenStores; only when none is
        // left is it removed from both.
        OnStoreHasBeenClosedEvent.Invoke(storeBehavior);
        foreach (StructureBehavior.StoreBehavior s in villageOpenStores)
        {
            if (s.GetOwningOrganization() == organization)
            {
                return;
            }
        }
        
        sellingVillageOrganizations.Remove(organization);
        sellingCaravanOrganizations.Remove(organization);
    }

    /// <summary>
    /// Tracks existence only. Opening, closing and zone membership are handled by the other
    /// methods.
    /// </summary>
    public void OnStoreCreated(StructureBehavior.StoreBehavior store)
    {
        allStores.Add(store);
    }

    public void OnStoreRemoved(StructureBehavior.StoreBehavior store)
    {
        allStores.Remove(store);
    }

    /// <summary>
    /// Creates the zone's list on its first store. The list does not check for duplicates, so
    /// adding the same store twice lists it twice.
    /// </summary>
    public void OnStoreAddedToMarket(Zone zone, StructureBehavior.StoreBehavior store)
    {
        if (marketStores.TryGetValue(zone, out List<StructureBehavior.StoreBehavior> list))
        {
            list.Add(store);
        }
        else
        {
            marketStores.Add(zone, new List<StructureBehavior.StoreBehavior> {store});
        }
    }
    
    /// <summary>
    /// Throws KeyNotFoundException for a zone that has no list. An emptied list has its zone key
    /// removed.
    /// </summary>
    public void OnStoreRemovedFromMarket(Zone zone, StructureBehavior.StoreBehavior store)
    {
        marketStores[zone].Remove(store);
        if (marketStores[zone].Count == 0)
        {
            marketStores.Remove(zone);
        }
    }
    
    /// <summary>
    /// Adds the storefront to the warehouse set whether or not it is open. OpenStore tracks the
    /// open subset separately.
    /// </summary>
    public void OnStoreAddedToWarehouse(StructureBehavior.StoreBehavior store)
    {
        if (!warehouseOpenOrClosedStores.Contains(store))
        {
            warehouseOpenOrClosedStores.Add(store);
        }
    }
    
    public void OnStoreRemovedFromWarehouse(StructureBehavior.StoreBehavior store)
    {
        if (warehouseOpenOrClosedStores.Contains(store))
        {
            warehouseOpenOrClosedStores.Remove(store);
        }
    }
    
    /// <summary>
    /// Daily market step. In order, it adds player-controlled organizations' offered goods to
    /// supply, updates every price for the day of the year, re-sorts by price per weight,
    /// re-estimates meals, updates zones, rebuilds yesterday's demand and supply from player
    /// organizations, runs caravan and noble house updates, and finally adds inn bar stock to
    /// supply.
    /// </summary>
    private void OnEarlyDayTick(uint day, uint deltaDays)
    {
        // The tick gives the day of the season; the price references are kept per day of the year.
        day = WorldTime.GetDayOfYearIndex(GameManager.instance.GetWorldTime());
        List<ActiveOrganization> allOrganizations = NPCManager.instance.activeOrganizationDB.GetAllItems();
        foreach (var activeOrganization in allOrganizations)
        {
            if (activeOrganization.IsControlledByPlayer())
            {
                // Only player-controlled organizations add to daily supply here. The totals are
                // added before UpdateMarketPrice runs below, so they count toward today's update.
                foreach (var sellDictItem in activeOrganization.GetCurrentDayOfferedResources())
                {
                    resourceMarketData[(int)sellDictItem.Key].dailyAccumulatedSupply += sellDictItem.Value;
                }
                foreach (var sellDictItem in activeOrganization.fixedCurrentDayNormalAnimalSellDict)
                {
                    normalAnimalMarketData[(int)sellDictItem.Key].dailyAccumulatedSupply += sellDictItem.Value;
                }
                foreach (var sellDictItem in activeOrganization.fixedCurrentDayButcherAnimalSellDict)
                {
                    // Butcherable and corpse offers are converted to SAU. For example, 4 animals
                    // with a ratio of 0.5 add 2 SAU of supply.
                    standardAnimalUnitMarketData.dailyAccumulatedSupply +=
                        sellDictItem.Value * AnimalManager.instance.GetStandardAnimalUnitRatio(sellDictItem.Key);
                }
                foreach (var sellDictItem in activeOrganization.fixedCurrentDayCorpseAnimalSellDict)
                {
                    standardAnimalUnitMarketData.dailyAccumulatedSupply +=
                        sellDictItem.Value * AnimalManager.instance.GetStandardAnimalUnitRatio(sellDictItem.Key);
                }
            }
        }
        
        for (int i = 0; i < resourceMarketData.Count; i++)
        {
            resourceMarketData[i].UpdateMarketPrice(day);
        }
        
        for (int i = 0; i < normalAnimalMarketData.Count; i++)
        {
            normalAnimalMarketData[i].UpdateMarketPrice(day);
        }
        standardAnimalUnitMarketData.UpdateMarketPrice(day);
        
        // Re-sorted after the price updates, so the ingredient and feeder lists follow the new
        // prices.
        ResortIngredientPricePerWeight();
        
        // Runs after the price update, so a meal estimate taken from the warehouse already uses
        // today's prices. It also resets the daily meal sold counters.
        CalculateMealPrice();
        
        foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems())
        {
            zone.OnMarketUpdate();
        }

        // Cleared only after the zone updates above have run, then rebuilt from each player
        // organization in the loop below.
        lastDayDemandedResources.Clear();
        lastDayOfferedResources.Clear();
        
        foreach (ActiveOrganization activeOrganization in allOrganizations)
        {
            // Player-controlled or player-owned organizations first run their world organization's
            // market update, then their own update with marketData. Their demanded and offered
            // goods are then summed into the last-day dictionaries.
            if (activeOrganization.IsControlledOrOwnedByPlayer())
            {
                activeOrganization.worldOrganization.OnMarketUpdate();
            }
            
            if (activeOrganization.IsControlledOrOwnedByPlayer())
            {
                activeOrganization.OnMarketUpdate(marketData);
                //deal with unsold resources and animals
                Dictionary<ResourceName, int> dayDemanded = activeOrganization.GetDemandedResources();
                Dictionary<ResourceName, int> dayOffered = activeOrganization.GetOfferedResources();
                AccumulateDemandedResources(dayDemanded);
                AccumulateOfferedResources(dayOffered);
            }

            // Caravan families run their caravan market update whether or not the player controls
            // them.
            if (activeOrganization.baseOrganization.IsCaravanFamily())
            {
                activeOrganization.CaravanMarketUpdate();
            }
        }
        
        // Every noble house owned by Self runs its day tick and then its market update.
        foreach (WorldOrganization familyController in NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.NobleHouse))
        {
            familyController.NobelFamilyOnDayTick();
            familyController.OnMarketUpdate();
        }

        // Inn-tradeable stock in player-controlled bars is added to supply after this day's price
        // update, so it can only affect a later UpdateMarketPrice call.
        foreach (ActiveOrganization activeOrganization in allOrganizations)
        {
            if (activeOrganization.IsControlledByPlayer())
            {
                foreach (var resourceVal in activeOrganization.barInventoryCollection.GetInventory().GetExistingResourceContent())
                {
                    if (EconomyManager.instance.GetResourceIsInnTradeable(resourceVal.Key))
                    {
                        resourceMarketData[(int)resourceVal.Key].dailyAccumulatedSupply += resourceVal.Value.GetAmount();
                    }
                }
            }
        }
    }

    /// <summary>
    /// On days when the markets are closed, a MarketsAreClosed debuff is added each morning. On
    /// open days the persistent debuff of that type is removed.
    /// </summary>
    private void OnMorningTick(uint day, uint deltaDays)
    {
        if (!MarketIsOpenDay())
        {
            PlayerManager.instance.settlementDebuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(SettlementDebuffType.MarketsAreClosed));
            return;
        }
        PlayerManager.instance.settlementDebuffModule.RemovePresistentDebuff(SettlementDebuffType.MarketsAreClosed);
    }

    /// <summary>
    /// Sums amounts per resource across calls. For example, one organization demanding 5 wood and
    /// another demanding 3 leaves 8.
    /// </summary>
    private void AccumulateDemandedResources(Dictionary<ResourceName, int> demandedResources)
    {
        foreach (var demandItem in demandedResources)
        {
            if (lastDayDemandedResources.ContainsKey(demandItem.Key))
            {
                lastDayDemandedResources[demandItem.Key] += demandItem.Value;
            }
            else
            {
                lastDayDemandedResources.Add(demandItem.Key, demandItem.Value);
            }
        }
    }

    /// <summary>
    /// Same summing as AccumulateDemandedResources, for offered goods.
    /// </summary>
    private void AccumulateOfferedResources(Dictionary<ResourceName, int> offeredResources)
    {
        foreach (var offeredItem in offeredResources)
        {
            if (lastDayOfferedResources.ContainsKey(offeredItem.Key))
            {
                lastDayOfferedResources[offeredItem.Key] += offeredItem.Value;
            }
            else
            {
                lastDayOfferedResources.Add(offeredItem.Key, offeredItem.Value);
            }
        }
    }

    /// <summary>
    /// Returns the live dictionary. It is cleared and rebuilt on the next early-day tick.
    /// </summary>
    public Dictionary<ResourceName, int> GetLastDayDemanded()
    {
        return lastDayDemandedResources;
    }
    
    public Dictionary<ResourceName, int> GetLastDayOffered()
    {
        return lastDayOfferedResources;
    }
    
    //resources
    public int GetMarketPrice(ResourceName resource)
    {
        // Money always costs 1. Alcohol stack resources are priced per glass. Any other resource
        // returns its current price rounded with Mathf.RoundToInt, which rounds halves to the even
        // number, so 2.5 gives 2 and 3.5 gives 4.
        if (resource == ResourceName.Money)
        {
            return 1;
        }
        if (EconomyManager.instance.IsAlcoholStackResource(resource))
        {
            return GetAlcoholGlassPrice(resource);
        }
        return Mathf.RoundToInt(resourceMarketData[(int)resource].currentPrice);
    }

    /// <summary>
    /// Caravans never pay less than the export threshold. For example, a market price of 7 against
    /// a base price of 10 at a buy percentage of 0.8 gives max(7, 8) = 8.
    /// </summary>
    public int GetCaravanPurchasingPrice(ResourceName resource)
    {
        return Mathf.Max(GetMarketPrice(resource), GetCaravanExportThresholdPrice(resource));
    }
    
    /// <summary>
    /// Same floor for offspring, using the animal's offspring base price.
    /// </summary>
    public int GetCaravanOffspringPurchasingPrice(AnimalName animal)
    {
        return Mathf.Max(GetOffspringMarketPrice(animal), GetCaravanExportThresholdPrice(animal));
    }

    public int GetAlcoholGlassPrice(ResourceName resource)
    {
        // A resource with no linked stack resource returns 0. Otherwise the stack's market price
        // is converted to a per-glass price.
        ResourceName alcoholStackResource = EconomyManager.instance.GetAlcoholStackResource(resource);

        if (alcoholStackResource == ResourceName.Undefined)
        {
            return 0;
        }
        
        return CalculateAlcoholGlassPrice(GetMarketPrice(alcoholStackResource));
    }

    /// <summary>
    /// The stack price is spread over the stack size, rounded up, plus a fixed profit per glass.
    /// For example, a stack price of 45, a stack size of 10 and a profit of 2 give ceil(4.5) + 2 =
    /// 7.
    /// </summary>
    public int CalculateAlcoholGlassPrice(int alcoholStackResourcePrice)
    {
        int alcoholStackSize = VisitorManager.instance.GetAlcoholStackSize();
        int alcoholProfitPerGlass = VisitorManager.instance.GetAlcoholProfitPerGlass();
        return alcoholProfitPerGlass + Mathf.CeilToInt((float)alcoholStackResourcePrice / alcoholStackSize);
    }

    /// <summary>
    /// The change is measured in glass prices: both stack prices are rounded first, then each is
    /// converted with CalculateAlcoholGlassPrice, and the two results are subtracted.
    /// </summary>
    public int GetAlcoholGlassPriceChange(ResourceName resource)
    {
        ResourceName alcoholStackResource = EconomyManager.instance.GetAlcoholStackResource(resource);

        if (alcoholStackResource == ResourceName.Undefined)
        {
            return 0;
        }
        
        int lastPrice = Mathf.RoundToInt(resourceMarketData[(int)alcoholStackResource].lastPrice);
        int currentPrice = Mathf.RoundToInt(resourceMarketData[(int)alcoholStackResource].currentPrice);
        return CalculateAlcoholGlassPrice(currentPrice) - CalculateAlcoholGlassPrice(lastPrice);
    }
    
    /// <summary>
    /// The difference of rounded prices, not the rounded difference. For example, a last price of
    /// 9.6 and a current price of 10.4 both round to 10, giving 0.
    /// </summary>
    public int GetPriceChange(ResourceName resource)
    {
        int lastPrice = Mathf.RoundToInt(resourceMarketData[(int)resource].lastPrice);
        return Mathf.RoundToInt(resourceMarketData[(int)resource].currentPrice) - lastPrice;
    }
    
    /// <summary>
    /// Uses integer division, so a price of 11 at weight 4 gives 2. A weight of zero returns
    /// int.MaxValue before the division is reached.
    /// </summary>
    public int GetPricePerWeight(ResourceName resource)
    {
        if (EconomyManager.instance.GetResourceWeight(resource) == 0)
        {
            return Int32.MaxValue;
        }
        return Mathf.RoundToInt(resourceMarketData[(int)resource].currentPrice) / EconomyManager.instance.GetResourceWeight(resource);
    }

    //animals
    public float GetSAUPrice()
    {
        // The raw float SAU price, unrounded, for per-unit calculations.
        return standardAnimalUnitMarketData.currentPrice;
    }
    
    public int GetOffspringMarketPrice(AnimalName animalName)
    {
        return Mathf.RoundToInt(normalAnimalMarketData[(int)animalName].currentPrice);
    }
    
    public int GetButcherableBasePrice(AnimalName animalName)
    {
        // Uses the SAU starting price, not the current one, so this value does not move with the
        // market.
        return Mathf.RoundToInt(AnimalManager.instance.GetStandardAnimalUnitStartingPrice() * AnimalManager.instance.GetStandardAnimalUnitRatio(animalName));
    }
    
    public int GetButcherableMarketPrice(AnimalName animalName)
    {
        // The current SAU price times the type's ratio, rounded. For example, an SAU price of 12.4
        // at a ratio of 2 gives 24.8, which rounds to 25.
        return Mathf.RoundToInt(standardAnimalUnitMarketData.currentPrice * AnimalManager.instance.GetStandardAnimalUnitRatio(animalName));
    }

    public int GetButcherableMarketPrice(ActiveAnimal animal)
    {
        // Scaled by the individual animal's butcherable price percentage and rounded up.
        return Mathf.CeilToInt(animal.GetPricePercentageForButcherable() * MarketManager.instance.GetButcherableMarketPrice(animal.animalName));
    }
    
    public int GetNormalAnimalPriceChange(AnimalName animalName)
    {
        int lastPrice = Mathf.RoundToInt(normalAnimalMarketData[(int)animalName].lastPrice);
        return Mathf.RoundToInt(normalAnimalMarketData[(int)animalName].currentPrice) - lastPrice;
    }

    public int GetButcherAnimalPriceChange(AnimalName animalName)
    {
        // Both prices are converted to this animal type's units and rounded before subtracting.
        int lastPrice =Mathf.RoundToInt(standardAnimalUnitMarketData.lastPrice * AnimalManager.instance.GetStandardAnimalUnitRatio(animalName));
        return Mathf.RoundToInt(standardAnimalUnitMarketData.currentPrice * AnimalManager.instance.GetStandardAnimalUnitRatio(animalName)) - lastPrice;
    }
    
    public int GetLocalWarehousePrice(ResourceName resourceName)
    {
        // Local and caravan warehouse prices use the same three getters: market price, import
        // price and export threshold. They differ only in which settings entry supplies the
        // pricing type, discount and custom price.
        MarketActionData data = warehouseResourceLocalMarketData[(int)resourceName];
        return GetWarehousePriceGeneric(data, resourceName, GetMarketPrice, GetResourceImportPrice, GetCaravanExportThresholdPrice);
    }
    
    public WarehouseMarketMode GetLocalWarehouseMarketMode(ResourceName resourceName)
    {
       // Reads the sell mode stored in the local settings entry. The matching pricing-type getter
       // below works the same way.
       return warehouseResourceLocalMarketData[(int) resourceName].sellMarketMode;
    }
 
    public WarehousePricingType GetLocalWarehousePricingType(ResourceName resourceName)
    {
        return warehouseResourceLocalMarketData[(int) resourceName].pricingType;
    }
    
    public int GetCaravanWarehousePrice(ResourceName resourceName)
    {
        MarketActionData data = warehouseResourceCaravanMarketData[(int)resourceName];
        return GetWarehousePriceGeneric(data, resourceName, GetMarketPrice, GetResourceImportPrice, GetCaravanExportThresholdPrice);
    }

    public int GetLocalWarehousePricePerWeight(ResourceName resourceName)
    {
        // Integer division truncates, so a warehouse price of 11 at weight 4 gives 2.
        return GetLocalWarehousePrice(resourceName) / EconomyManager.instance.GetResourceWeight(resourceName);
    }

    /// <summary>
    /// For each animal type with corpses or butcherable animals on sale locally, turns the type's
    /// market price back into a price per SAU, rounded up, and returns the lowest. For example, a
    /// type price of 25 at a ratio of 2 gives ceil(12.5) = 13. With nothing on sale the result
    /// stays int.MaxValue.
    /// </summary>
    public int GetMinimumWarehouseAnimalOrCorpseToSAUPrice()
    {
        int minimum = int.MaxValue;
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            if (GetWarehouseLocalSellAnimalCorpses(animalName).Count > 0)
            {
                int corpseSAUPrice = GetButcherableMarketPrice(animalName);
                float animalSAU = AnimalManager.instance.GetStandardAnimalUnitRatio(animalName);
                // need to do a ceil auto buying because it is the only way to make sure it can buy below animal SAU
                int otherPrice = Mathf.CeilToInt(corpseSAUPrice / animalSAU);
                if (otherPrice < minimum)
                {
                    minimum = otherPrice;
                }
            }
            if (GetWarehouseLocalSellButcherableAnimals(animalName).Count > 0)
            {
                int corpseSAUPrice = GetButcherableMarketPrice(animalName);
                float animalSAU = AnimalManager.instance.GetStandardAnimalUnitRatio(animalName);
                // need to do a ceil auto buying because it is the only way to make sure it can buy below animal SAU
                int otherPrice = Mathf.CeilToInt(corpseSAUPrice / animalSAU);
                if (otherPrice < minimum)
                {
                    minimum = otherPrice;
                }
            }
        }

        return minimum;
    }
    
    /// <summary>
    /// For each meal quality, the estimate is the warehouse price if meals of that quality were
    /// sold through the warehouse today, the warehouse is still selling them and the player has at
    /// least one free. Otherwise, if ingredients are reserved, it is weightPerMeal times price per
    /// weight, and that value is remembered as the fallback. Otherwise the remembered fallback is
    /// used. Only the daily sold counters are reset afterwards.
    /// </summary>
    private void CalculateMealPrice()
    {
        //normal
        if (dailyNormalMealsSold > 0 && GetLocalWarehouseSellAmount(ResourceName.NormalMeal) > 0 && PlayerManager.instance.playerInventory.GetInventory().HasFreeResourceAmount(ResourceName.NormalMeal, 1))
        {
            approximatedNormalMealPrice = GetLocalWarehousePrice(ResourceName.NormalMeal);
        } else if (dailyNormalMealResourceWeight > 0)
        {
            // The division is integer division and happens first. For example, a price total of 90
            // over weight 20 gives 4, not 4.5, which times a weightPerMeal of 3 gives 12.
            approximatedNormalMealPrice = (NPCManager.instance.npcData.weightPerMeal * (dailyNormalMealResorucePrice / dailyNormalMealResourceWeight));
            lastNonWarehouseApproximatedMealPrice = approximatedNormalMealPrice;
        }
        else
        {
            approximatedNormalMealPrice = lastNonWarehouseApproximatedMealPrice;
        }
        dailyNormalMealsSold = 0;
        
        //good
        if (dailyGoodMealsSold > 0 && GetLocalWarehouseSellAmount(ResourceName.GoodMeal) > 0 && PlayerManager.instance.playerInventory.GetInventory().HasFreeResourceAmount(ResourceName.GoodMeal, 1))
        {
            approximatedGoodMealPrice = GetLocalWarehousePrice(ResourceName.GoodMeal);
        } else if (dailyGoodMealResourceWeight > 0)
        {
            approximatedGoodMealPrice = (NPCManager.instance.npcData.weightPerMeal * (dailyGoodMealResorucePrice / dailyGoodMealResourceWeight));
            lastNonWarehouseApproximatedGoodMealPrice = approximatedGoodMealPrice;
        }
        else
        {
            approximatedGoodMealPrice = lastNonWarehouseApproximatedGoodMealPrice;
        }
        dailyGoodMealsSold = 0;
        
        //exc
        if (dailyExcellentMealsSold > 0 && GetLocalWarehouseSellAmount(ResourceName.ExcellentMeal) > 0 && PlayerManager.instance.playerInventory.GetInventory().HasFreeResourceAmount(ResourceName.ExcellentMeal, 1))
        {
            approximatedExcellentMealPrice = GetLocalWarehousePrice(ResourceName.ExcellentMeal);
        } else if (dailyExcellentMealResourceWeight > 0)
        {
            approximatedExcellentMealPrice = (NPCManager.instance.npcData.weightPerMeal * (dailyExcellentMealResorucePrice / dailyExcellentMealResourceWeight));
            lastNonWarehouseApproximatedExcellentMealPrice = approximatedExcellentMealPrice;
        }
        else
        {
            approximatedExcellentMealPrice = lastNonWarehouseApproximatedExcellentMealPrice;
        }
        dailyExcellentMealsSold = 0;
    }

    public int GetApproximatedNormalMealPrice()
    {
        return approximatedNormalMealPrice;
    }
    
    public int GetApproximatedGoodMealPrice()
    {
        return approximatedGoodMealPrice;
    }
    
    public int GetApproximatedExcellentMealPrice()
    {
        return approximatedExcellentMealPrice;
    }
    
    /// <summary>
    /// Adds the reserved amount's weight and its value at today's market price. The Freed methods
    /// subtract at the price current when they run, so if the price has moved in between, the price
    /// total does not go back to where it was.
    /// </summary>
    public void OnResourceReservedForNormalFood(ResourceName resourceName, int amount)
    {
        dailyNormalMealResourceWeight += amount * EconomyManager.instance.GetResourceWeight(resourceName);
        dailyNormalMealResorucePrice += amount * GetMarketPrice(resourceName);
    }

    public void OnResourceReservedForGoodFood(ResourceName resourceName, int amount)
    {
        dailyGoodMealResourceWeight += amount * EconomyManager.instance.GetResourceWeight(resourceName);
        dailyGoodMealResorucePrice += amount * GetMarketPrice(resourceName);
    }
    
    public void OnResourceReservedForExcellentFood(ResourceName resourceName, int amount)
    {
        dailyExcellentMealResourceWeight += amount * EconomyManager.instance.GetResourceWeight(resourceName);
        dailyExcellentMealResorucePrice += amount * GetMarketPrice(resourceName);
    }

    /// <summary>
    /// Reverses a reservation in both totals. See the note on OnResourceReservedForNormalFood about
    /// prices that have moved in between.
    /// </summary>
    public void OnResourceFreedForNormalFood(ResourceName resourceName, int amount)
    {
        dailyNormalMealResourceWeight -= amount * EconomyManager.instance.GetResourceWeight(resourceName);
        dailyNormalMealResorucePrice -= amount * GetMarketPrice(resourceName);
    }
    
    public void OnResourceFreedForGoodFood(ResourceName resourceName, int amount)
    {
        dailyGoodMealResourceWeight -= amount * EconomyManager.instance.GetResourceWeight(resourceName);
        dailyGoodMealResorucePrice -= amount * GetMarketPrice(resourceName);
    }

    public void OnResourceFreedForExcellentFood(ResourceName resourceName, int amount)
    {
        dailyExcellentMealResourceWeight -= amount * EconomyManager.instance.GetResourceWeight(resourceName);
        dailyExcellentMealResorucePrice -= amount * GetMarketPrice(resourceName);
    }

    /// <summary>
    /// The profitability flag is stored on the resource's price model; SetResourceProfitable
    /// overwrites it.
    /// </summary>
    public bool WasResourceProfitable(ResourceName resourceName)
    {
        return resourceMarketData[(int)resourceName].wasProfitable;
    }

    public void SetResourceProfitable(ResourceName resourceName, bool val)
    {
        resourceMarketData[(int)resourceName].wasProfitable = val;
    }

    /// <summary>
    /// Both SAU profitability checks are delegated to AnimalManager's standard animal unit.
    /// </summary>
    public bool IsSAUProfitable()
    {
        return AnimalManager.instance.standardAnimalUnit.IsProductionProfitable();
    }

    public bool IsSAUProfitableViaWarehouse()
    {
        return AnimalManager.instance.standardAnimalUnit.IsProductionProfitableViaWarehouse();
    }

    /// <summary>
    /// The SAU flag is stored on the shared SAU model and is overwritten by SetSAUProfitable.
    /// </summary>
    public bool WasSAUProfitable()
    {
        return standardAnimalUnitMarketData.wasProfitable;
    }

    public void SetSAUProfitable(bool val)
    {
        standardAnimalUnitMarketData.wasProfitable = val;
    }
    
    /// <summary>
    /// The base price times the caravan buy percentage, truncated, with a floor of 1. For example,
    /// 3 × 0.3 = 0.9 truncates to 0 and is raised to 1.
    /// </summary>
    public int GetCaravanExportThresholdPrice(ResourceName resourceName)
    {
        return Mathf.Max(1, (int) (EconomyManager.instance.GetResourceBasePrice(resourceName) * marketData.caravanBuyPricePercentage));
    }
    
    /// <summary>
    /// Never below the base price. For example, a current price of 8.4 against a base of 10 gives
    /// 10, and a current price of 12.6 gives 13.
    /// </summary>
    public int GetResourceImportPrice(ResourceName resourceName)
    {
        return Mathf.Max(Mathf.RoundToInt(resourceMarketData[(int)resourceName].currentPrice), EconomyManager.instance.GetResourceBasePrice(resourceName));
    }
    
    public int GetCaravanExportThresholdPrice(AnimalName animalName)
    {
        // The same threshold calculation as for resources, applied to the offspring base price.
        return Mathf.Max(1, (int) (AnimalManager.instance.GetOffspringBasePrice(animalName) * marketData.caravanBuyPricePercentage));
    }
    
    public int GetOffspringImportPrice(AnimalName animalName)
    {
        // Never below the offspring base price, like the resource import price.
        return Mathf.Max(Mathf.RoundToInt(normalAnimalMarketData[(int)animalName].currentPrice), AnimalManager.instance.GetOffspringBasePrice(animalName));
    }
    
    public int GetOffspringImportPrice(ActiveAnimal animal)
    {
        // The per-type import price scaled by this animal's normal-price percentage, rounded up.
        return Mathf.CeilToInt(animal.GetPricePercentageForNormal() * MarketManager.instance.GetOffspringImportPrice(animal.animalName));
    }
    
    public int GetOffspringMarketPrice(ActiveAnimal animal)
    {
        // The market price for this one animal: the type price times its percentage, rounded up.
        return Mathf.CeilToInt(animal.GetPricePercentageForNormal() * MarketManager.instance.GetOffspringMarketPrice(animal.animalName));
    }
    
    /// <summary>
    /// Works like the export threshold, from the butcherable base price.
    /// GetLocalButcherableWarehousePrice uses it for both the Caravans and the threshold pricing
    /// types.
    /// </summary>
    public int GetButcherableImportPrice(AnimalName animalName)
    {
        return Mathf.Max(1, (int) (GetButcherableBasePrice(animalName) * marketData.caravanBuyPricePercentage));
    }
    
    public float GetCaravanSAUPrice()
    {
        // Never below the SAU starting price.
        return Mathf.Max(standardAnimalUnitMarketData.currentPrice, AnimalManager.instance.GetStandardAnimalUnitStartingPrice());
    }
    
    public int GetCaravanButcherablePurchasingPrice(AnimalName animalName)
    {
        float ratio = AnimalManager.instance.GetStandardAnimalUnitRatio(animalName);
        // Each side is converted to this type's units and rounded before the two are compared.
        return Mathf.Max(Mathf.RoundToInt(standardAnimalUnitMarketData.currentPrice * ratio), Mathf.RoundToInt(AnimalManager.instance.GetStandardAnimalUnitStartingPrice() * ratio));
    }
    
    public static int GetCaravanButcherablePurchasingPrice(ActiveAnimal animal)
    {
        // Static, so it goes through the singleton instance for the per-type price.
        return Mathf.CeilToInt(animal.GetPricePercentageForButcherable() * MarketManager.instance.GetCaravanButcherablePurchasingPrice(animal.animalName));
    }

    public int GetCaravanButcherablePurchasingPrice(Corpse corpse)
    {
        // The corpse's mortalBase is cast to BaseAnimal without a check, and the per-type price is
        // scaled by the corpse's own price percentage.
        BaseAnimal baseAnimal = (BaseAnimal)corpse.mortalBase;
        return Mathf.CeilToInt(corpse.GetPricePercentage() * MarketManager.instance.GetCaravanButcherablePurchasingPrice(baseAnimal.animalName));
    }
    
    public int GetButcherableMarketPrice(Corpse corpse)
    {
        BaseAnimal baseAnimal = (BaseAnimal)corpse.mortalBase;
        return Mathf.CeilToInt(corpse.GetPricePercentage() * MarketManager.instance.GetButcherableMarketPrice(baseAnimal.animalName));
    }

    /// <summary>
    /// Same list handling as OnStoreAddedToMarket, for caravan marketplaces.
    /// </summary>
    public void OnCaravanStoreAddedToMarket(Zone zone, StructureBehavior.StoreBehavior store)
    {
        if (caravanMarketStores.TryGetValue(zone, out List<StructureBehavior.StoreBehavior> list))
        {
            list.Add(store);
        }
        else
        {
            caravanMarketStores.Add(zone, new List<StructureBehavior.StoreBehavior> {store});
        }
    }
    
    /// <summary>
    /// Throws for an unknown zone, and removes the zone key once its list is empty.
    /// </summary>
    public void OnCaravanStoreRemovedFromMarket(Zone zone, StructureBehavior.StoreBehavior store)
    {
        caravanMarketStores[zone].Remove(store);
        if (caravanMarketStores[zone].Count == 0)
        {
            caravanMarketStores.Remove(zone);
        }
    }
    
    /// <summary>
    /// Same list handling for caravan storages.
    /// </summary>
    public void OnCaravanStorageAddedToMarket(Zone zone, StructureBehavior.CaravanStorageBehavior storage)
    {
        if (caravanMarketStorages.TryGetValue(zone, out List<StructureBehavior.CaravanStorageBehavior> list))
        {
            list.Add(storage);
        }
        else
        {
            caravanMarketStorages.Add(zone, new List<StructureBehavior.CaravanStorageBehavior> {storage});
        }
    }
    
    /// <summary>
    /// Throws for an unknown zone and removes the emptied zone key.
    /// </summary>
    public void OnCaravanStorageRemovedFromMarket(Zone zone, StructureBehavior.CaravanStorageBehavior storage)
    {
        caravanMarketStorages[zone].Remove(storage);
        if (caravanMarketStorages[zone].Count == 0)
        {
            caravanMarketStorages.Remove(zone);
        }
    }
    
    /// <summary>
    /// Gathers every unowned caravan store and every unowned caravan storage, then picks the pair
    /// whose grid positions are closest to each other by squared distance. The search checks every
    /// storage against every store. If either list is empty, both results are null, and ties keep
    /// the first pair found.
    /// </summary>
    public (StructureBehavior.StoreBehavior, StructureBehavior.CaravanStorageBehavior) GetClosestFreeStoreAndStorageForCaravan(Vector3Int spawnPoint)
    {
        List<StructureBehavior.StoreBehavior> freeStoreList = new List<StructureBehavior.StoreBehavior>();
        foreach (var caravanMarketStore in caravanMarketStores)
        {
            foreach (var store in caravanMarketStore.Value)
            {
                if (!store.HasOwner())
                {
                    freeStoreList.Add(store);
                }
            }
        }

        List<StructureBehavior.CaravanStorageBehavior> storageList = new List<StructureBehavior.CaravanStorageBehavior>();
        foreach (var caravanMarketStorage in caravanMarketStorages)
        {
            foreach (var storage in caravanMarketStorage.Value)
            {
                if (!storage.HasOwner())
                {
                    storageList.Add(storage);
                }
            }
        }
        
        StructureBehavior.StoreBehavior minStore = null;
        StructureBehavior.CaravanStorageBehavior minStorage = null;
        int minDist = int.MaxValue;
        foreach (var storage in storageList)
        {
            foreach (var store in freeStoreList)
            {
                int dist = (storage.GetStructure().GetPosInGrid() - store.GetStructure().GetPosInGrid()).sqrMagnitude;
                if (dist < minDist)
                {
                    minDist = dist;
                    minStorage = storage;
                    minStore = store;
                }
            }
        }

        return (minStore, minStorage);
    }
    
    /// <summary>
    /// Squared distance gives the same order as true distance without a square root. The strict
    /// comparison keeps the first of any equally close unowned stores, and the result is null if
    /// none is free.
    /// </summary>
    public StructureBehavior.StoreBehavior GetClosestFreeStoreForCaravan(Vector3Int pos)
    {
        StructureBehavior.StoreBehavior minStore = null;
        int minDist = int.MaxValue;
        foreach (var caravanMarketStore in caravanMarketStores)
        {
            foreach (var store in caravanMarketStore.Value)
            {
                int dist = (pos - store.GetStructure().GetPosInGrid()).sqrMagnitude;
                if (!store.HasOwner() && dist < minDist)
                {
                    minDist = dist;
                    minStore = store;
                }
            }
        }

        return minStore;
    }
    
    /// <summary>
    /// Same search for the nearest unowned caravan storage to a position.
    /// </summary>
    public StructureBehavior.CaravanStorageBehavior GetClosestFreeStorageForCaravan(Vector3Int pos)
    {
        StructureBehavior.CaravanStorageBehavior minStorage = null;
        int minDist = int.MaxValue;
        foreach (var caravanMarketStorage in caravanMarketStorages)
        {
            foreach (var storage in caravanMarketStorage.Value)
            {
                int dist = (pos - storage.GetStructure().GetPosInGrid()).sqrMagnitude;
                if (!storage.HasOwner() && dist < minDist)
                {
                    minDist = dist;
                    minStorage = storage;
                }
            }
        }

        return minStorage;
    }

    /// <summary>
    /// The current market price as a fraction of the base price. For example, 12 over 10 gives 1.2.
    /// </summary>
    public float GetBasePricePercentageDifference(ResourceName resourceName)
    {
        int currentPrice = GetMarketPrice(resourceName);
        int basePrice = EconomyManager.instance.GetResourceBasePrice(resourceName);
        return (float) currentPrice / basePrice;
    }
    
    /// <summary>
    /// The signed gap between market and base price, so a price below base gives a negative number.
    /// </summary>
    public int GetBasePriceDifference(ResourceName resourceName)
    {
        int currentPrice = GetMarketPrice(resourceName);
        int basePrice = EconomyManager.instance.GetResourceBasePrice(resourceName);
        return currentPrice - basePrice;
    }
    
    /// <summary>
    /// Same ratio, using the caravan warehouse price instead of the market price.
    /// </summary>
    public float GetCaravanWarehouseBasePricePercentageDifference(ResourceName resourceName)
    {
        int currentPrice = GetCaravanWarehousePrice(resourceName);
        int basePrice = EconomyManager.instance.GetResourceBasePrice(resourceName);
        return (float) currentPrice / basePrice;
    }

    public float GetCaravanPricePercentageDifferenceThreshold()
    {
        return marketData.caravanBuyPricePercentage;
    }

    /// <summary>
    /// Offered means the settings entry's action is Sell. Bought means the entry's IsBuyMode is
    /// true; the animal checks below follow the same split.
    /// </summary>
    public bool IsWarehouseResourceOfferedToCaravan(ResourceName resourceName)
    {
        return warehouseResourceCaravanMarketData[(int)resourceName].marketAction == WarehouseMarketAction.Sell;
    }
    
    public bool IsWarehouseResourceOfferedToLocal(ResourceName resourceName)
    {
        return warehouseResourceLocalMarketData[(int)resourceName].marketAction == WarehouseMarketAction.Sell;
    }
    
    public bool IsWarehouseResourceBoughtFromCaravan(ResourceName resourceName)
    {
        return warehouseResourceCaravanMarketData[(int)resourceName].IsBuyMode();
    }
    
    public bool IsWarehouseResourceBoughtFromLocal(ResourceName resourceName)
    {
        return warehouseResourceLocalMarketData[(int)resourceName].IsBuyMode();
    }
    
    /// <summary>
    /// The resource's market policy must let caravans buy before the price model's allowed amount
    /// is consulted; otherwise the result is 0.
    /// </summary>
    public int GetAllowedCaravanPurchaseAmount(ResourceName resourceName)
    {
        if (!EconomyManager.instance.resourceMarketPolicies[resourceName].caravansAllowedToBuy)
        {
            return 0;
        }
        return resourceMarketData[(int)resourceName].GetAllowedCaravanPurchaseAmount();
    }
    
    public bool IsWarehouseAnimalCorpseTypeOfferedToLocal(AnimalName animalType)
    {
        return warehouseButcherableLocalMarketData[(int)animalType].marketAction == WarehouseMarketAction.Sell;
    }
    
    public bool IsWarehouseAnimalTypeOfferedToCaravan(AnimalName animalType)
    {
        return warehouseOffspringCaravanMarketData[(int)animalType].marketAction == WarehouseMarketAction.Sell;
    }
    
    public bool IsWarehouseAnimalTypeOfferedToLocal(AnimalName animalType)
    {
        return warehouseOffspringLocalMarketData[(int)animalType].marketAction == WarehouseMarketAction.Sell;
    }
    
    public bool IsWarehouseAnimalTypBoughtFromCaravan(AnimalName animalType)
    {
        return warehouseOffspringCaravanMarketData[(int)animalType].IsBuyMode();
    }
    
    public bool IsWarehouseAnimalTypeBoughtFromLocal(AnimalName animalType)
    {
        return warehouseOffspringLocalMarketData[(int)animalType].IsBuyMode();
    }
    
    public bool IsWarehouseAnimalCorpseTypBoughtFromLocal(AnimalName animalType)
    {
        return warehouseButcherableLocalMarketData[(int)animalType].IsBuyMode();
    }
    
    public float GetOffspringBasePricePercentageDifference(AnimalName animalName)
    {
        // Offspring market price as a fraction of the offspring base price.
        int currentPrice = GetOffspringMarketPrice(animalName);
        int basePrice = AnimalManager.instance.GetOffspringBasePrice(animalName);
        return (float) currentPrice / basePrice;
    }

    public int GetNormalAnimalAllowedCaravanPurchaseAmount(AnimalName animalName)
    {
        return normalAnimalMarketData[(int)animalName].GetAllowedCaravanPurchaseAmount();
    }
    
    public float GetWarehouseNormalAnimalBasePricePercentageDifference(AnimalName animalName)
    {
        // Local offspring warehouse price as a fraction of the offspring base price.
        int currentPrice = GetLocalOffspringWarehousePrice(animalName);
        int basePrice = AnimalManager.instance.GetOffspringBasePrice(animalName);
        return (float) currentPrice / basePrice;
    }

    /// <summary>
    /// This and the next method compute the same thing: the current per-type butcherable price over
    /// its base price, both built from the SAU.
    /// </summary>
    public float GetWarehouseButcherableOrCorpseBasePricePercentageDifference(AnimalName animalName)
    {
        int currentPrice = GetButcherableMarketPrice(animalName);
        int basePrice = GetButcherableBasePrice(animalName);
        return (float) currentPrice / basePrice;
    }

    public float GetButcherableOrCorpseBasePricePercentageDifference(AnimalName animalName)
    {
        int currentPrice = GetButcherableMarketPrice(animalName);
        int basePrice = GetButcherableBasePrice(animalName);
        return (float) currentPrice / basePrice;
    }
    
    /// <summary>
    /// Butcherable animals and corpses share the one SAU model, so every animal type gets the same
    /// allowed amount.
    /// </summary>
    public int GetButcherableOrCorpseAllowedCaravanPurchaseAmount(AnimalName animalName)
    {
        return standardAnimalUnitMarketData.GetAllowedCaravanPurchaseAmount();
    }
    
    /// <summary>
    /// True as soon as any animal type has anything in one of the four sell lists. Each list is
    /// empty when its settings entry is not in sell mode.
    /// </summary>
    public bool WarehouseIsSellingButcherableOrCorpseAnimal()
    {
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            if (GetWarehouseLocalSellNormalAnimals(animalName).Count > 0 ||
                GetWarehouseCaravanSellNormalAnimals(animalName).Count > 0 ||
                GetWarehouseLocalSellButcherableAnimals(animalName).Count > 0 ||
                GetWarehouseLocalSellAnimalCorpses(animalName).Count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An animal that has aged into butcher-only range is taken off both offspring sell lists. The
    /// butcherable list is not changed here.
    /// </summary>
    public void ValidateAnimalToSellListsByAgeUpdate(ActiveAnimal activeAnimal)
    {
        //If the animal has aged too much for the normal, remove it from the lists
        if (activeAnimal.WithinAgeOnlyForButchering())
        {
            RemoveNormalAnimalWarehouseLocallySold(activeAnimal.baseAnimal);
            RemoveNormalAnimalWarehouseCaravanSold(activeAnimal.baseAnimal);
        }
    }

    /// <summary>
    /// Adds without checking for duplicates, so adding the same animal twice lists it twice. A
    /// BaseAnimal with no active animal is ignored.
    /// </summary>
    public void SetNormalAnimalWarehouseLocallySold(BaseAnimal baseAnimal)
    {
        if (baseAnimal.activeAnimal != null)
        {
            warehouseLocalSoldOffspringAnimals[baseAnimal.animalName].Add(baseAnimal.activeAnimal);
        }
    }
    
    public void SetNormalAnimalWarehouseCaravanSold(BaseAnimal baseAnimal)
    {
        if (baseAnimal.activeAnimal != null)
        {
            warehouseCaravanSoldOffspringAnimals[baseAnimal.animalName].Add(baseAnimal.activeAnimal);
        }
    }

    /// <summary>
    /// A corpse takes precedence: if the base animal has one, the corpse is listed; otherwise the
    /// live animal goes into the butcherable list.
    /// </summary>
    public void SetButcherableAnimalOrCorpseWarehouseLocallySold(BaseAnimal baseAnimal)
    {
        if (baseAnimal.activeCorpse != null)
        {
            warehouseLocalSoldCorpses[baseAnimal.animalName].Add(baseAnimal.activeCorpse);
        }
        else if (baseAnimal.activeAnimal != null)
        {
            warehouseLocalSoldButcherableAnimals[baseAnimal.animalName].Add(baseAnimal.activeAnimal);
        }
    }

    public void RemoveNormalAnimalWarehouseLocallySold(BaseAnimal baseAnimal)
    {
        if (baseAnimal.activeAnimal != null)
        {
            warehouseLocalSoldOffspringAnimals[baseAnimal.animalName].Remove(baseAnimal.activeAnimal);
        }
    }
    
    public void RemoveNormalAnimalWarehouseCaravanSold(BaseAnimal baseAnimal)
    {
        if (baseAnimal.activeAnimal != null)
        {
            warehouseCaravanSoldOffspringAnimals[baseAnimal.animalName].Remove(baseAnimal.activeAnimal);
        }
    }

    /// <summary>
    /// Follows the same corpse-first choice as SetButcherableAnimalOrCorpseWarehouseLocallySold, so
    /// it removes the same entry that call added.
    /// </summary>
    public void RemoveButcherableAnimalOrCorpseWarehouseLocallySold(BaseAnimal baseAnimal)
    {
        if (baseAnimal.activeCorpse != null)
        {
            warehouseLocalSoldCorpses[baseAnimal.animalName].Remove(baseAnimal.activeCorpse);
        }
        else if (baseAnimal.activeAnimal != null)
        {
            warehouseLocalSoldButcherableAnimals[baseAnimal.animalName].Remove(baseAnimal.activeAnimal);
        }
    }

    /// <summary>
    /// Clears the animal from all three Specific sell lists at once.
    /// </summary>
    public void RemoveWarehouseAllSold(BaseAnimal baseAnimal)
    {
        RemoveNormalAnimalWarehouseLocallySold(baseAnimal);
        RemoveNormalAnimalWarehouseCaravanSold(baseAnimal);
        RemoveButcherableAnimalOrCorpseWarehouseLocallySold(baseAnimal);
    }
    
    
    public int GetCaravanOffspringWarehousePrice(AnimalName animalType)
    {
        MarketActionData data = warehouseOffspringCaravanMarketData[(int)animalType];
        // For offspring, the Caravans pricing type uses the import price and the threshold type
        // uses the offspring export threshold.
        return GetWarehousePriceGeneric(data, animalType, GetOffspringMarketPrice, GetOffspringImportPrice, GetCaravanExportThresholdPrice);
    }
    
    public int GetLocalOffspringWarehousePrice(AnimalName animalType)
    {
        MarketActionData data = warehouseOffspringLocalMarketData[(int)animalType];
        return GetWarehousePriceGeneric(data, animalType, GetOffspringMarketPrice, GetOffspringImportPrice,  GetCaravanExportThresholdPrice);
    }
    
    public int GetLocalButcherableWarehousePrice(AnimalName animalType)
    {
        MarketActionData data = warehouseButcherableLocalMarketData[(int)animalType];
        // For butcherable animals, the Caravans and threshold pricing types both resolve to
        // GetButcherableImportPrice.
        return GetWarehousePriceGeneric(data, animalType, GetButcherableMarketPrice, GetButcherableImportPrice, GetButcherableImportPrice);
    }

    /// <summary>
    /// Turns a settings entry into a unit price. AsMarket, Caravans and CaravanThresholdPrice apply
    /// the discount as a fraction, round, and keep at least 1. For example, a base of 20 with a
    /// discount of 0.25 gives 15. Free gives 0, Custom returns the stored price unclamped, and any
    /// other value throws.
    /// </summary>
    private int GetWarehousePriceGeneric<T>(MarketActionData data, T type, PriceMethod<T> localPriceMethod, PriceMethod<T> caravanPriceMethod, PriceMethod<T> caravanThresholdPriceMethod)
    {
        switch (data.pricingType)
        {
            case WarehousePricingType.AsMarket:
                return Mathf.Max(1, Mathf.RoundToInt(localPriceMethod(type) * (1f - data.discount)));
            case WarehousePricingType.Free:
                return 0;
            case WarehousePricingType.Caravans:
                return Mathf.Max(1, Mathf.RoundToInt(caravanPriceMethod(type) * (1f - data.discount)));
            case WarehousePricingType.CaravanThresholdPrice:
                return Mathf.Max(1, Mathf.RoundToInt(caravanThresholdPriceMethod(type) * (1f - data.discount)));
            case WarehousePricingType.Custom:
                return data.customPrice;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    public float GetLocalButcherableSAUPrice(AnimalName animalType)
    {
        MarketActionData data = warehouseButcherableLocalMarketData[(int)animalType];
        // An SAU-level price for this animal type's butcherable settings. The threshold SAU is the
        // caravan buy percentage times the current SAU price.
        return GetWarehouseSAUGeneric(data, animalType, GetSAUPrice(), GetCaravanSAUPrice(), marketData.caravanBuyPricePercentage * GetSAUPrice());
    }
    
    private float GetWarehouseSAUGeneric(MarketActionData data, AnimalName type, float localSAU, float caravanSAU, float caravanThresholdSAU)
    {
        switch (data.pricingType)
        {
            case WarehousePricingType.AsMarket:
                return Mathf.Max(1, localSAU * (1f - data.discount));
            case WarehousePricingType.Free:
                return 0;
            case WarehousePricingType.Caravans:
                return Mathf.Max(1, caravanSAU * (1f - data.discount));
            case WarehousePricingType.CaravanThresholdPrice:
                return Mathf.Max(1, caravanThresholdSAU * (1f - data.discount));
            case WarehousePricingType.Custom:
                // Custom is turned back into SAU by scaling the local SAU price by custom over
                // market per-type price. For example, an SAU price of 10, a per-type market price
                // of 20 and a custom price of 30 give 15.
                return localSAU * ((float)data.customPrice / GetButcherableMarketPrice(type));
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Called after warehouse goods are sold. Only Specific sell mode tracks a remaining amount.
    /// When it reaches 0 or below, it is clamped to 0, a sold-out notification fires once if
    /// sellUntilStockLimit is positive, and the flag that blocks repeats is set. Removing from an
    /// entry that is not selling is logged.
    /// </summary>
    public void RemoveSoldResourceFromWarehouse(ResourceName resourceName, int amount, bool isCaravanBuyer)
    {
        MarketActionData data = null;
        if (isCaravanBuyer)
        {
            data = warehouseResourceCaravanMarketData[(int) resourceName];
        }
        else
        {
            data = warehouseResourceLocalMarketData[(int)resourceName];
        }
            
        if (data.IsSellMode())
        {
            if (data.sellMarketMode == WarehouseMarketMode.Specific)
            {
                bool notifyOutOfStock = data.sellUntilStockLimit > 0;
                data.specificAmountToSell -= amount;
                if (data.specificAmountToSell <= 0)
                {
                    if (notifyOutOfStock && !outOfStockNotified[resourceName])
                    {
                        ResourceNotificationContextData contextData = new ResourceNotificationContextData();
                        contextData.resource = resourceName;
                        NotificationManager.instance.TriggerNotification(NotificationName.MarketSoldOut, NotificationContextTypeName.Default, contextData);
                        
                        outOfStockNotified[resourceName] = true;
                    }
                    
                    if (data.specificAmountToSell < 0)
                    {
                        Logger.LogAllError("Removed more than asked to sell from warehouse");
                    }
                    data.specificAmountToSell = 0;
                }
            }   
        }
        else
        {
            Logger.LogAllError("Removed non existing to sell from warehouse");
        }
    }
    
    /// <summary>
    /// Returns a new empty list when not selling. In All and Specific modes it returns lists held
    /// elsewhere, the ruler's animal list or the sold dictionary entry, not copies.
    /// </summary>
    public List<ActiveAnimal> GetWarehouseLocalSellNormalAnimals(AnimalName animalName)
    {
        MarketActionData data = warehouseOffspringLocalMarketData[(int)animalName];
        if (!data.IsSellMode())
        {
            return new List<ActiveAnimal>();
        }
        return GetWarehouseSellNormalAnimals(data, animalName, warehouseLocalSoldOffspringAnimals);
    }
    
    public List<ActiveAnimal> GetWarehouseCaravanSellNormalAnimals(AnimalName animalName)
    {
        MarketActionData data = warehouseOffspringCaravanMarketData[(int)animalName];
        if (!data.IsSellMode())
        {
            return new List<ActiveAnimal>();
        }
        return GetWarehouseSellNormalAnimals(data, animalName, warehouseCaravanSoldOffspringAnimals);
    }
    
    public List<ActiveAnimal> GetWarehouseSellNormalAnimals(MarketActionData data, AnimalName animalName, Dictionary<AnimalName, List<ActiveAnimal>> defaultDict)
    {
        // All returns every animal of this type owned by the ruling organization. Limited returns
        // only those above zone limits. Specific returns the list picked by the player.
        switch (data.sellMarketMode)
        {
            case WarehouseMarketMode.All:
                if(PlayerManager.instance.GetActiveRulingOrganization().GetFamilyActiveAnimalsDict().TryGetValue(animalName, out List<ActiveAnimal> animalList))
                {
                    return animalList;
                }
                else
                {
                    return new List<ActiveAnimal>();
                }
            case WarehouseMarketMode.Limited:
                return PlayerManager.instance.GetActiveRulingOrganization().GetRulerNormalAnimalsAboveZoneLimitations(animalName);
            case WarehouseMarketMode.Specific:
                return defaultDict[animalName];
            default:
                return new List<ActiveAnimal>();
        }
    }

    /// <summary>
    /// Butcherable animals for local butchers, with the same empty list when the entry is not
    /// selling.
    /// </summary>
    public List<ActiveAnimal> GetWarehouseLocalSellButcherableAnimals(AnimalName animalName)
    {
        MarketActionData data = warehouseButcherableLocalMarketData[(int)animalName];
        if (!data.IsSellMode())
        {
            return new List<ActiveAnimal>();
        }
        return GetWarehouseSellButcherableAnimals(data, animalName, warehouseLocalSoldButcherableAnimals);
    }

    private List<ActiveAnimal> GetWarehouseSellButcherableAnimals(MarketActionData data, AnimalName animalName, Dictionary<AnimalName, List<ActiveAnimal>> defaultDict)
    {
        // Same three modes as the offspring selection, with Limited drawing on the ruler's
        // butcherable animals above zone limits.
        switch (data.sellMarketMode)
        {
            case WarehouseMarketMode.All:
                if(PlayerManager.instance.GetActiveRulingOrganization().GetFamilyActiveAnimalsDict().TryGetValue(animalName, out List<ActiveAnimal> animalList))
                {
                    return animalList;
                }
                else
                {
                    return new List<ActiveAnimal>();
                }
            case WarehouseMarketMode.Limited:
                return PlayerManager.instance.GetActiveRulingOrganization().GetRulerButcherableAnimalsAboveZoneLimitations(animalName);
            case WarehouseMarketMode.Specific:
                return defaultDict[animalName];
            default:
                return new List<ActiveAnimal>();
        }
    }
    
    /// <summary>
    /// Corpses are sold only to local butchers, through the same butcherable settings entry as live
    /// butcherable animals.
    /// </summary>
    public List<Corpse> GetWarehouseLocalSellAnimalCorpses(AnimalName animalName)
    {
        MarketActionData data = warehouseButcherableLocalMarketData[(int)animalName];
        if (!data.IsSellMode())
        {
            return new List<Corpse>();
        }
        return GetWarehouseSellAnimalCorpses(data, animalName);
    }

    private List<Corpse> GetWarehouseSellAnimalCorpses(MarketActionData data, AnimalName animalName)
    {
        // All and Limited both return every corpse of the type from the ruling organization's
        // dictionary; its indexer throws if the type has no entry. Specific returns the picked
        // list.
        switch (data.sellMarketMode)
        {
            case WarehouseMarketMode.All:
            case WarehouseMarketMode.Limited:
                return PlayerManager.instance.GetActiveRulingOrganization().GetOrganizationCorpsesDict()[animalName];
            case WarehouseMarketMode.Specific:
                return warehouseLocalSoldCorpses[animalName];
            default:
                return new List<Corpse>();
        }
    }
    
    public int GetLocalWarehouseSellAmount(ResourceName resourceName)
    {
        MarketActionData data = warehouseResourceLocalMarketData[(int)resourceName];
        return GetWarehouseSellAmount(data, resourceName);
    }

    public int GetCaravanWarehouseSellAmount(ResourceName resourceName)
    {
        MarketActionData data = warehouseResourceCaravanMarketData[(int)resourceName];
        return GetWarehouseSellAmount(data, resourceName);
    }
    
    /// <summary>
    /// All returns int.MaxValue as an unlimited amount. Limited keeps sellUntilStockLimit in stock:
    /// 50 free with a limit of 20 gives 30, and 10 free gives 0. UntilTaxed sells all free stock,
    /// and Specific returns the remaining set amount.
    /// </summary>
    private int GetWarehouseSellAmount(MarketActionData data, ResourceName resourceName)
    {
        if (!data.IsSellMode())
        {
            return 0;
        }
        switch (data.sellMarketMode)
        {
            case WarehouseMarketMode.All:
                return int.MaxValue;
            case WarehouseMarketMode.Limited:
                int total = PlayerManager.instance.playerInventory.GetInventory().GetFreeResourceAmount(resourceName);
                return Mathf.Max(0, total - data.sellUntilStockLimit);
            case WarehouseMarketMode.UntilTaxed:
                return PlayerManager.instance.playerInventory.GetInventory().GetFreeResourceAmount(resourceName);
            case WarehouseMarketMode.Specific:
                return data.specificAmountToSell;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    public int GetLocalWarehouseBuyAmount(ResourceName resourceName)
    {
        MarketActionData data = warehouseResourceLocalMarketData[(int)resourceName];
        return GetWarehouseBuyAmount(data, resourceName);
    }
    
    public int GetCaravanWarehouseBuyAmount(ResourceName resourceName)
    {
        MarketActionData data = warehouseResourceCaravanMarketData[(int)resourceName];
        return GetWarehouseBuyAmount(data, resourceName);
    }
    
    /// <summary>
    /// Limited buys up to buyUntilStockLimit, counting stock already held and stock already
    /// contracted. For example, a limit of 100 with 60 held and 15 contracted gives 25. UntilTaxed
    /// buys nothing, and All returns int.MaxValue.
    /// </summary>
    private int GetWarehouseBuyAmount(MarketActionData data, ResourceName resourceName)
    {
        if (!data.IsBuyMode())
        {
            return 0;
        }
        switch (data.buyMarketMode)
        {
            case WarehouseMarketMode.All:
                return int.MaxValue;
            case WarehouseMarketMode.Limited:
                int currentAmount = PlayerManager.instance.GetActiveRulingOrganization().GetInventory().GetResourceAmount(resourceName);
                int contractedAmount = PlayerManager.instance.GetActiveRulingOrganization().GetContractedAmountOfResource(resourceName);
                return Mathf.Max(0, data.buyUntilStockLimit - currentAmount - contractedAmount);
            case WarehouseMarketMode.UntilTaxed:
                return 0;
            case WarehouseMarketMode.Specific:
                return data.specificAmountToBuy;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    public (int, int) GetLocalWarehouseOffspringBuyAmount(AnimalName animalName)
    {
        MarketActionData data = warehouseOffspringLocalMarketData[(int)animalName];
        return GetWarehouseBuyOffspringAnimals(data, animalName); 
    }
    
    public (int, int) GetCaravanWarehouseOffspringBuyAmount(AnimalName animalName)
    {
        MarketActionData data = warehouseOffspringCaravanMarketData[(int)animalName];
        return GetWarehouseBuyOffspringAnimals(data, animalName); 
    }
    
    /// <summary>
    /// Returns the pair given by the ruling organization's zone-limit queries. All returns
    /// int.MaxValue for both values, and not buying returns (0, 0).
    /// </summary>
    public (int, int) GetWarehouseBuyOffspringAnimals(MarketActionData data, AnimalName animalName)
    {
        if (!data.IsBuyMode())
        {
            return (0, 0);
        }
        switch (data.buyMarketMode)
        {
            case WarehouseMarketMode.All:
                return (int.MaxValue, int.MaxValue);
            case WarehouseMarketMode.Limited:
                return PlayerManager.instance.GetActiveRulingOrganization().GetRulerRequiredAnimalsToTotalZoneLimitations(animalName);
            case WarehouseMarketMode.Specific:
                return PlayerManager.instance.GetActiveRulingOrganization().GetRulerRequiredAnimalsToZoneLimitations(animalName, data.specificAmountToBuy);
            default:
                return (0, 0);
        }
    }
    
    public int GetLocalWarehouseButcherableBuyAmount(AnimalName animalName)
    {
        MarketActionData data = warehouseButcherableLocalMarketData[(int)animalName];
        return GetWarehouseBuyButcherableAnimals(data, animalName);
    }
    
    /// <summary>
    /// Only All and Specific buy butcherable animals. Every other mode returns 0.
    /// </summary>
    private int GetWarehouseBuyButcherableAnimals(MarketActionData data, AnimalName animalName)
    {
        if (!data.IsBuyMode())
        {
            return 0;
        }

        switch (data.buyMarketMode)
        {
            case WarehouseMarketMode.All:
                return int.MaxValue;
            case WarehouseMarketMode.Specific:
                return data.specificAmountToBuy;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Markets are closed on Sunday service days and on public celebration days.
    /// </summary>
    public bool MarketIsOpenDay()
    {
        return !ClergyManager.instance.IsSundayServiceDay() && !PublicCelebrationManager.instance.IsPublicCelebrationDay();
    }

    /// <summary>
    /// Checks yesterday's Sunday service, together with the same public celebration check used by
    /// MarketIsOpenDay.
    /// </summary>
    public bool WasMarketIsOpenDayYesterday()
    {
        return !ClergyManager.instance.IsSundayServiceDayYesterday() && !PublicCelebrationManager.instance.IsPublicCelebrationDay();
    }

    public bool IsStoreOpened(StructureBehavior.StoreBehavior storefrontBehavior)
    {
        return villageOpenStores.Contains(storefrontBehavior) || caravanOpenStores.Contains(storefrontBehavior) || warehouseOpenStores.Contains(storefrontBehavior);
    }

    /// <summary>
    /// The carry window opens at the earlier of market opening plus the wait and the night
    /// sleepers' carry start, with the wait added once more in the comparison. It closes at the
    /// later of the village and caravan closing hours. For example, opening at 8 with a wait of 1,
    /// a carry start of 6 and closings at 18 and 20 give valid hours 7 through 19.
    /// </summary>
    public bool IsValidVillagerCarryMoneyForPurchaseHour()
    {
        int marketsOpenHour = marketData.marketsOpenHour;
        float villagerPurchaseCarryOpenHour = Mathf.Min(marketsOpenHour + marketData.marketWaitToPurchaseHour, GCarryMeals.GetCarryStartHourForNightSleepers());
        int villagerPurchaseEndFinalHour = Mathf.Max(marketData.marketsCloseHour, marketData.caravanMarketsCloseHour);
        uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        if (hourOfDay < villagerPurchaseCarryOpenHour + marketData.marketWaitToPurchaseHour || hourOfDay >= villagerPurchaseEndFinalHour)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Valid from market opening plus the purchase wait up to, but not including, the later of the
    /// two closing hours. For example, 8 + 1 with closings at 18 and 20 gives 9 through 19.
    /// </summary>
    public bool IsValidVillagerPurchaseHour()
    {
        int marketsOpenHour = marketData.marketsOpenHour;
        int villagerPurchaseEndFinalHour = Mathf.Max(marketData.marketsCloseHour, marketData.caravanMarketsCloseHour);
        int villagerPurchaseOpenHour = marketData.marketWaitToPurchaseHour;
        uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        if (hourOfDay < marketsOpenHour + villagerPurchaseOpenHour || hourOfDay >= villagerPurchaseEndFinalHour)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Caravan purchases use the same opening but end at the village market closing hour, not the
    /// caravan one.
    /// </summary>
    public bool IsValidCaravanPurchaseHour()
    {
        int marketsOpenHour = marketData.marketsOpenHour;
        int marketsCloseHour = marketData.marketsCloseHour;
        int caravanPurchaseOpenHour = marketData.marketWaitToPurchaseHour;
        uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        if (hourOfDay < marketsOpenHour + caravanPurchaseOpenHour || hourOfDay >= marketsCloseHour)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A half-open range of hours: the opening hour counts, the closing hour does not.
    /// </summary>
    public bool IsValidVillageOpeningHours()
    {
        int marketsOpenHour = marketData.marketsOpenHour;
        int marketsCloseHour = marketData.marketsCloseHour;
        uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        return hourOfDay >= marketsOpenHour && hourOfDay < marketsCloseHour;
    }
    
    /// <summary>
    /// Same check against the caravan market's own opening and closing hours.
    /// </summary>
    public bool IsValidCaravanOpeningHours()
    {
        int marketsOpenHour = marketData.caravanMarketsOpenHour;
        int marketsCloseHour = marketData.caravanMarketsCloseHour;
        uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        return hourOfDay >= marketsOpenHour && hourOfDay < marketsCloseHour;
    }

    /// <summary>
    /// Runs the per-organization part of the daily market step for an organization that appears
    /// during the day. Its demand and supply are added to the current last-day totals, but its
    /// world organization's market update is not run here.
    /// </summary>
    public void FamilySpawnMarketUpdate(ActiveOrganization activeOrganization)
    {
        if (activeOrganization.IsControlledOrOwnedByPlayer())
        {
            activeOrganization.OnMarketUpdate(marketData);
            //deal with unsold resources and animals
            Dictionary<ResourceName, int> dayDemanded = activeOrganization.GetDemandedResources();
            Dictionary<ResourceName, int> dayOffered = activeOrganization.GetOfferedResources();
            AccumulateDemandedResources(dayDemanded);
            AccumulateOfferedResources(dayOffered);
        }
            
        if (activeOrganization.baseOrganization.IsCaravanFamily())
        {
            activeOrganization.CaravanMarketUpdate();
        }
    }
    
    /// <summary>
    /// Interrupts any NPC whose plan would buy this resource from the warehouse. If the current
    /// step is a purchase and the first plan step takes from a warehouse collection listing the
    /// resource, that plan is interrupted. Otherwise each purchase step followed by such a
    /// warehouse step is looked for, stopping at Count - 1 so that i + 1 stays in range. Each NPC
    /// is interrupted at most once.
    /// </summary>
    public void InterruptNPCPurchasingResourceFromWarehouse(ResourceName resourceName)
    {
        foreach (ActiveNPC npc in NPCManager.instance.activeNPC)
        {
            List<ActivityPlanStep> plan = npc.AIAgent.CAPlan;
            if (plan != null)
            {
                // handle current plan
                if (npc.AIAgent.CAPlanStep != null && 
                    npc.AIAgent.CAPlanStep.activity is ACPurchaseResources && 
                    plan[0].consumeTarget is WarehouseInventoryCollection &&
                    plan[0].production != null && plan[0].production.ContainsKey(resourceName))
                {
                    npc.AIAgent.InterruptCurrentPlan();
                }
                else // handle queued plans
                {
                    for (int i = 0; i < plan.Count - 1; i++)
                    {
                        if (plan[i].activity is ACPurchaseResources && 
                            plan[i+1].consumeTarget is WarehouseInventoryCollection &&
                            plan[i+1].production != null && plan[i+1].production.ContainsKey(resourceName))
                        {
                            npc.AIAgent.InterruptCurrentPlan();
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The auto buyer is paused while loading, since the data it reads is still being rebuilt.
    /// </summary>
    private void Update()
    {
        if (LoadingManager.instance.IsLoading())
        {
            return;
        }
        warehouseAutoBuyerModule.Update();
    }

    /// <summary>
    /// The specific buy amount goes down by what was bought and never below zero. For example, 5 -
    /// 7 gives 0. This happens in any buy mode, though only Specific mode reads the value.
    /// </summary>
    private void OnAutoPurchasedResourceFromLocal(ResourceName resName, int amount)
    {
        MarketActionData data = warehouseResourceLocalMarketData[(int) resName];
        // The auto buyer buys until automatically the limit is reached, so update specific amount when it is valid buy amount
        if (data.IsBuyMode())
        {
            data.specificAmountToBuy = Mathf.Max(data.specificAmountToBuy - amount, 0);
        }
    }
    
    private void OnAutoPurchasedResourceFromCaravan(ResourceName resName, int amount)
    {
        MarketActionData data = warehouseResourceCaravanMarketData[(int) resName];
        // The auto buyer buys until automatically the limit is reached, so update specific amount when it is valid buy amount
        if (data.IsBuyMode())
        {
            data.specificAmountToBuy = Mathf.Max(data.specificAmountToBuy - amount, 0);
        }
    }
    
    /// <summary>
    /// Each auto-bought animal lowers the offspring specific buy amount by one, clamped at zero.
    /// </summary>
    public void OnAutoPurchasedOffspringAnimalFromLocal(AnimalName animalName)
    {
        MarketActionData data = warehouseOffspringLocalMarketData[(int) animalName];
        // The auto buyer buys until automatically the limit is reached, so update specific amount when it is valid buy amount
        if (data.IsBuyMode())
        {
            data.specificAmountToBuy = Mathf.Max(data.specificAmountToBuy - 1, 0);
        }
    }
    
    public void OnAutoPurchasedOffspringAnimalFromCaravan(AnimalName animalName)
    {
        MarketActionData data = warehouseOffspringCaravanMarketData[(int) animalName];
        // The auto buyer buys until automatically the limit is reached, so update specific amount when it is valid buy amount
        if (data.IsBuyMode())
        {
            data.specificAmountToBuy = Mathf.Max(data.specificAmountToBuy - 1, 0);
        }
    }
    
    /// <summary>
    /// The same one-at-a-time decrement for butcherable animals bought from locals.
    /// </summary>
    public void OnAutoPurchasedButcherableAnimalFromLocal(AnimalName animalName)
    {
        MarketActionData data = warehouseButcherableLocalMarketData[(int) animalName];
        // The auto buyer buys until automatically the limit is reached, so update specific amount when it is valid buy amount
        if (data.IsBuyMode())
        {
            data.specificAmountToBuy = Mathf.Max(data.specificAmountToBuy - 1, 0);
        }
    }
    
    /// <summary>
    /// Buys a resource from another organization's store inventories for the ruler. Each reserved
    /// batch becomes a contract for the ruler and is recorded as a sale. The total reserved is then
    /// paid at the import price for caravans or the market price otherwise, through money
    /// contracts. For example, 7 units at 4 cost 28. If the seller has less stock than asked, only
    /// what was reserved is paid for.
    /// </summary>
    public void RulerBuyResources(ActiveOrganization selectedActiveOrganization, StructureBehavior.StoreBehavior selectedOrganizationStorefront, ResourceName resName, int amount, bool isFromCaravan, bool removeFromAutoSell)
    {
        int buyAmount = 0;
        //Buying from other organizations
        List<IAITargetable> organizationSellTargets = selectedActiveOrganization.inanimateWithStoreInventoryCollection.GetTargets();

        List<IAITargetable> freeTargets = new List<IAITargetable>();
        foreach (IAITargetable organizationSellTarget in organizationSellTargets)
        {
            if (organizationSellTarget.GetInventory().GetFreeResourceAmount(resName) > 0)
            {
                freeTargets.Add(organizationSellTarget);
            }
        }

        Vector3Int organizationFamilyMidpoint = selectedActiveOrganization.GetFamilyMidpoint();
        // Sellers' inventories are tried nearest first, measured from the selling organization's
        // family midpoint.
        freeTargets = AIActivity.SortTargetsByDistance(freeTargets, organizationFamilyMidpoint);
        

        if (selectedOrganizationStorefront != null)
        {
            // The chosen storefront is moved to the front, and is inserted even if it had no free
            // stock. A storefront with no free stock gives a purchase amount of 0 and is then
            // skipped.
            freeTargets.Remove(selectedOrganizationStorefront.GetStructure());
            freeTargets.Insert(0, selectedOrganizationStorefront.GetStructure());
        }
        foreach (IAITargetable iaiTargetable in freeTargets)
        {
            Inventory targetInventory = (Inventory) iaiTargetable.GetInventory();
            int orgPurchaseAmount = Mathf.Min(targetInventory.GetFreeResourceAmount(resName), amount);
            if (orgPurchaseAmount > 0)
            {
                if (selectedActiveOrganization.remainingSellDict.ContainsKey(resName))
                {
                    // Lowers the seller's remaining sell amount. The entry is removed only when it
                    // goes below zero, so an exact sell-out leaves a 0 entry.
                    selectedActiveOrganization.remainingSellDict[resName] -= orgPurchaseAmount;
                    
                    if (selectedActiveOrganization.remainingSellDict[resName] < 0)
                    {
                        selectedActiveOrganization.remainingSellDict.Remove(resName);
                    }
                }
                
                // The reservation is made on behalf of the ruling organization, which receives the
                // contract below.
                ResourceTicket resourceTicket = targetInventory.ReserveResources(new List<ResourceCostTuple>()
                    {new ResourceCostTuple(resName, orgPurchaseAmount)},
                    PlayerManager.instance.GetActiveRulingOrganization());
                GroundResourceContract groundResourceContract = new GroundResourceContract
                {
                    target = iaiTargetable,
                    ticket = resourceTicket
                };
                buyAmount += orgPurchaseAmount;
                amount -= orgPurchaseAmount;
                if (!selectedActiveOrganization.baseOrganization.IsCaravanFamily())
                {
                    //Not hooking up to the caravan contracts, as caravan contracts only matter for the caravans and their counterparty trading families.
                    OnResourcesSold(resourceTicket.reservedResources, selectedActiveOrganization, true);
                }
                else
                {
                    selectedActiveOrganization.OnCaravanSoldAny();
                }
                NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.BuyingResources);
                PlayerManager.instance.GetActiveRulingOrganization().AddContract(groundResourceContract);

                if (amount == 0)
                {
                    break;
                }
            }
        }

        int moneySpent = 0;
        //add an amount of contracts of type money for purchasing from commerce storage
        if (isFromCaravan)
        {
            moneySpent = MarketManager.instance.GetResourceImportPrice(resName) ;
        }
        else
        {
            moneySpent = MarketManager.instance.GetMarketPrice(resName);
        }
        
        // amount is reused to hold the money total: the units actually reserved times the unit
        // price.
        amount = buyAmount * moneySpent;
        RulerCreateMoneyContractsFromPurchasing(selectedActiveOrganization, amount);
        
        PlayerManager.instance.GetActiveRulingOrganization().OnRulerResourcesPurchased(resName, buyAmount);
        // With removeFromAutoSell, the matching warehouse specific buy amount is lowered by the
        // units bought.
        if (removeFromAutoSell)
        {
            if (isFromCaravan)
            {
                OnAutoPurchasedResourceFromCaravan(resName, buyAmount);
            }
            else
            {
                OnAutoPurchasedResourceFromLocal(resName, buyAmount);
            }
        }
    }

    //stripped down version of RulerBuyResources that only purchases money from commerce stockpiles
    public void RulerCreateMoneyContractsFromPurchasing(ActiveOrganization selectedActiveOrganization, int amount)
    {
        //exit early on 0
        if (amount == 0)
        {
            return;
        }
        
        // Reserves money from the ruler's stockpiles for the selling organization, using the
        // stockpiles nearest that organization's family midpoint first. If the stockpiles hold
        // less free money than the amount, only what is free is contracted and the rest is not.
        ResourceName resName = ResourceName.Money;
        
        //add an amount of contracts of type money for purchasing from commerce stockpiles
        List<IAITargetable> playerCommerceStockpileTargets = PlayerManager.instance.GetActiveRulingOrganization().inanimateInventoryCollection.GetTargets();
        List<IAITargetable> freeTargets = new List<IAITargetable>();
        foreach (IAITargetable iaiTargetable in playerCommerceStockpileTargets)
        {
            if (iaiTargetable.GetInventory().GetFreeResourceAmount(resName) > 0)
            {
                freeTargets.Add(iaiTargetable);
            }
        }

        Vector3Int organizationFamilyMidpoint = selectedActiveOrganization.GetFamilyMidpoint();
        freeTargets = AIActivity.SortTargetsByDistance(freeTargets, organizationFamilyMidpoint);
        
        foreach (IAITargetable iaiTargetable in freeTargets)
        {
            Inventory targetInventory = (Inventory) iaiTargetable.GetInventory();
            int playerPurchaseAmount = Mathf.Min(targetInventory.GetFreeResourceAmount(resName), amount);
            if (playerPurchaseAmount > 0)
            {
                ResourceTicket resourceTicket = targetInventory.ReserveResources(new List<ResourceCostTuple>()
                        {new ResourceCostTuple(resName, playerPurchaseAmount)}, selectedActiveOrganization);

                GroundResourceContract groundResourceContract = new GroundResourceContract
                {
                    target = iaiTargetable,
                    ticket = resourceTicket
                };
                amount -= playerPurchaseAmount;
                selectedActiveOrganization.AddContract(groundResourceContract);

                if (amount == 0)
                {
                    break;
                }
            }
        }
        
    }
    
    /// <summary>
    /// Transfers the animal or corpse first, which also records the sale on the market. It then
    /// prices it: offspring versus butcherable for live animals, caravan versus local for all of
    /// them. The seller is paid through money contracts, and a BaseAnimal with neither an animal
    /// nor a corpse costs 0.
    /// </summary>
    public void RulerBuyAnimal(ActiveOrganization selectedActiveOrganization, BaseAnimal baseAnimal, bool isFromCaravan)
    {
        TransferAnimalBetweenFamilies(baseAnimal, selectedActiveOrganization, PlayerManager.instance.GetActiveRulingOrganization(), true);

        int amount = 0;
        if (baseAnimal.activeAnimal != null)
        {
            // The price category depends on IsCurrentlySoldAsOffspring. The sale recorded in
            // TransferAnimalBetweenFamilies uses AvailableForButchering instead.
            if (baseAnimal.activeAnimal.IsCurrentlySoldAsOffspring())
            {
                if (isFromCaravan)
                {
                    amount = GetOffspringImportPrice(baseAnimal.activeAnimal);
                }
                else
                {
                    amount = GetOffspringMarketPrice(baseAnimal.activeAnimal);
                }
            }
            else
            {
                if (isFromCaravan)
                {
                    amount = GetCaravanButcherablePurchasingPrice(baseAnimal.activeAnimal);
                }
                else
                {
                    amount = GetButcherableMarketPrice(baseAnimal.activeAnimal);
                }
            }
        }
        else if (baseAnimal.activeCorpse != null)
        {
            if (isFromCaravan)
            {
                amount = GetCaravanButcherablePurchasingPrice(baseAnimal.activeCorpse);
            }
            else
            {
                amount = GetButcherableMarketPrice(baseAnimal.activeCorpse);
            }
        }

        RulerCreateMoneyContractsFromPurchasing(selectedActiveOrganization, amount);
    }
    
    /// <summary>
    /// Moves a corpse between organizations' non-zone targetables, or a live animal between world
    /// organizations, and registers the achievement for the new owner. The corpse is removed from
    /// its current owner, which is not necessarily fromFamily. With isPurchase, the sale is
    /// recorded under fromFamily. Returns false when the BaseAnimal has neither a corpse nor an
    /// active animal.
    /// </summary>
    public bool TransferAnimalBetweenFamilies(BaseAnimal baseAnimal, ActiveOrganization fromFamily, ActiveOrganization toFamily, bool isPurchase)
    {
        if (baseAnimal.activeCorpse != null)
        {
            Corpse corpse = baseAnimal.activeCorpse;
            corpse.GetOwningActiveOrganization().RemoveNonZoneTargetable(corpse);
            toFamily.AddNonZoneTargetable(corpse);
            
            if (isPurchase)
            {
                instance.OnCorpseAnimalSold(corpse, fromFamily);
            }
            return true;
        }

        if (baseAnimal.activeAnimal != null)
        {
            ActiveAnimal activeAnimal = baseAnimal.activeAnimal;
            activeAnimal.GetWorldOrganization().RemoveAnimalMember(activeAnimal.worldAnimal);
            toFamily.worldOrganization.AddAnimalMember(activeAnimal.worldAnimal);
            
            Achievements.AchievementTrackerManager.TryRegisterAnimalObtained(toFamily, activeAnimal);
            
            if (isPurchase)
            {
                // Animals available for butchering count toward the shared SAU totals; the others
                // count toward their type's offspring model.
                if (activeAnimal.AvailableForButchering())
                {
                    instance.OnButcherAnimalSold(activeAnimal, fromFamily);
                }
                else
                {
                    instance.OnNormalAnimalSold(activeAnimal, fromFamily);
                }
            }
            return true;
        }

        return false;
    }
}
