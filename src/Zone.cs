/*
 * Models one zone: a set of map tiles, every object on them kept as an AI targetable, inventory
 * collections built from its bars, storage and other objects, and an optional tenure that ties it
 * to an owning organization. A behavior object picked from the zone type is told about each object
 * added or removed. For production zones, that behavior's tracker holds the season's taxed and
 * produced amounts. Tax balances move between the organization, the zone and individual storage
 * structures whenever ownership changes or storage enters or leaves the zone. The daily tick
 * accrues tenure gold and, on day 0, closes a seasonal tax record. Loading runs LoadSaveData
 * before BindSaveData, which uses the tenure and records the first step created, and
 * AfterLoadingFinished then hooks listeners and paints the tiles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OdinSerializer;
using UnityEngine.Events;
using UnityEngine.Tilemaps;

/// <summary>
/// Serves as an inventory holder through GetInventory, which exposes the storage collection, and as
/// a database item keyed by the numeric zone ID. Two zones with the same ID compare equal even when
/// they are different objects, so dictionaries and HashSets treat them as one key.
/// </summary>
public class Zone : ISerializable, IHasInventory, IDBItem
{
    /// <summary>
    /// Numeric identity of the zone. Equality, GetHashCode, GetID and removal from the zone
    /// database all read it, so it must not change once the zone is stored anywhere.
    /// </summary>
    private int zoneID;
    private string zoneName;
    private ZoneAsset zoneType;
    /// <summary>
    /// Null while the zone has no owning organization. Most tax routing branches on it: with a
    /// tenure, taxes and targetables go to the owner; without one, they stay in this zone's
    /// unassigned fields.
    /// </summary>
    private ZoneTenure tenure = null;
    private ZoneBehavior zoneBehavior;
    private bool cursorOn;
    private bool highlightBorder;
    private bool selected = false;
    public bool hasBeenAssignedOnce = false;
    /// <summary>
    /// The constructor keeps the caller's list object rather than a copy, and GetZoneTiles returns
    /// it again. Adding or removing tiles here is therefore visible to whoever passed in or fetched
    /// the list.
    /// </summary>
    private List<Vector3Int> zoneTiles;
    /// <summary>
    /// Holds every object on the zone's tiles that AddIAITargetable accepted, and the Contains
    /// check there keeps each entry unique. SetTenure, the tax transfers and OnMarketUpdate all
    /// iterate it.
    /// </summary>
    private List<IAITargetable> targetables;
    /// <summary>
    /// One entry per hour of the day, index 0 being the first hour, filled in the constructor.
    /// </summary>
    private ZoneScheduleType[] schedule;
    private ZoneIconOverlay zoneIconOverlay;
    /// <summary>
    /// The constructor nests these collections: the bar collection is part of the storage
    /// collection, and storage plus workstation make up the full collection. A bar's inventory
    /// therefore appears in all three views.
    /// </summary>
    public InventoryCollection barCollection;
    public InventoryCollection storageCollection;
    public InventoryCollection workstationCollection;
    public InventoryCollection fullCollection;
    /// <summary>
    /// Per-day totals. ClearDailyTrackers folds their net difference into seasonalConsumedResources
    /// and then empties them, and the seasonal total is handed to the season record on day 0.
    /// </summary>
    public Dictionary<ResourceName, int> transactedResources;
    public Dictionary<ResourceName, int> consumedResources;
    public Dictionary<ResourceName, int> seasonalConsumedResources;
    public Vector3Int zonePivot;
    public List<SeasonedTaxData> seasonedTaxData = new List<SeasonedTaxData>();
    public List<StructureBehavior.KnackeryBehavior> knackeryBehaviors;
    public List<StructureBehavior.BedBehavior> bedBehaviors;
    /// <summary>
    /// Taxes, keyed by resource, that belong to this zone while nobody collects them.
    /// TransferTaxesFromZoneToFamily hands them to a new taxable tenant, and OnDayTick clears them
    /// on day 2.
    /// </summary>
    public Dictionary<ResourceName, int> unassignedTaxesToPay;
    public Dictionary<ResourceName, int> unassignedClergyTaxesToPay;
    /// <summary>
    /// Tax gold held by the zone while it has no owner to receive it. It is set on day 2 of a
    /// season or by TransferTaxesFromFamilyToZone, passed on when the zone is assigned, and zeroed
    /// on day 4.
    /// </summary>
    public int unassignedGoldToPickUp;

    /// <summary>
    /// Running totals for the current season, built up by OnDayTick from the tenure's daily salary
    /// or fee. They are rounded up with CeilToInt when the season record is written and then reset
    /// to zero.
    /// </summary>
    public float currentSeasonGoldToBeReceived;
    public float currentSeasonGoldToPay;
    public float currentSeasonClergyGoldToPay;
    /// <summary>
    /// Cached result of OnMarketUpdate, returned by GetWealth until the next market update
    /// recomputes it.
    /// </summary>
    public int lastDayWealth;
    public UnityEvent onTaxedResourcesAdded = new UnityEvent();
    /// <summary>
    /// Set at the end of AfterLoadingFinished. A second call then skips the behavior, tenure and
    /// day-tick setup but still repaints the tiles and the icon.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished;
    public UnityEvent OnTrackerChangedEvent = new UnityEvent();

    public bool ignoreBuilding = false;
    public bool prioritizeStorage = false;

    private HashSet<StructureName> sharedStructureSet;
    private HashSet<DecorationName> sharedDecorationSet;
    public HashSet<NPCProfessionName> requiredProfessionsSet;

    /// <summary>
    /// Count of deteriorating targetables per buildable tier. Every tier is pre-filled with 0 in
    /// the constructor because ++ and -- on the indexer read the key first and would throw on a
    /// missing tier.
    /// </summary>
    public Dictionary<BuildableTierName, int> deterirableByBuildableTierCache;
    /// <summary>
    /// Holds structures whose asset marks them for Preferred vandalism; the normal list also takes
    /// non-mountain walls. Both lists are filled in RegisterTargetableToCachedCollections and
    /// trimmed in RemoveIAITargetable.
    /// </summary>
    public List<IAITargetable> vandalizePreferredTarget = new List<IAITargetable>();
    public List<IAITargetable> vandalizeNormalTarget = new List<IAITargetable>();

    /// <summary>
    /// Number of fishing-net structures currently registered, incremented on register and
    /// decremented on removal instead of being kept as a list.
    /// </summary>
    public int fishingNetCounter = 0;
    public List<StructureBehavior.MineshaftBehavior> mineshafts;
    public List<StructureBehavior.EggBedBehavior> eggBedBehaviors = new List<StructureBehavior.EggBedBehavior>();
    /// <summary>
    /// Holds one flag for every ResourceName value. The constructor adds them all as false before
    /// applying the type's defaults, so lookups by indexer always find a key.
    /// </summary>
    public Dictionary<ResourceName, bool> storagePrioritizedResources;
    public bool restrictProductionStoring = false;

    /// <summary>
    /// Both tiers start at -1 and are overwritten by the zone type's default tiers in the
    /// constructor; saving and loading carry them over.
    /// </summary>
    public int lastFurnitureTier = -1;
    public int lastStorageTier = -1;

    /// <summary>
    /// Builds a zone from its type asset. It creates the map icon, all empty trackers and
    /// collections, the shared-object and profession sets from the asset, a default day schedule,
    /// and the behavior object matching the type. It does not mark map cells or register objects;
    /// InitData or BindSaveData do that.
    /// </summary>
    public Zone(int id, string zoneName, ZoneAsset type, List<Vector3Int> zoneTiles)
    {
        this.zoneID = id;
        // The icon object is parented under the zones tilemap and named from the ID and the type;
        // DeleteZone destroys it.
        GameObject newIcon = GameObject.Instantiate(BuildManager.instance.zoneUIIconPrefab,BuildManager.instance.zonesTilemap.transform);
        newIcon.name = "Zone ID: " + zoneID + " " + type.zoneName;
        this.zoneIconOverlay = newIcon.GetComponent<ZoneIconOverlay>();
        this.zoneName = zoneName;
        this.zoneType = type;
        this.tenure = null;
        this.zoneTiles = zoneTiles;
        this.cursorOn = false;
        this.highlightBorder = false;
        this.selected = false;
        this.targetables = new List<IAITargetable>();
        this.barCollection = new InventoryCollection();
        this.storageCollection = new InventoryCollection();
        this.workstationCollection = new InventoryCollection();
        this.fullCollection = new InventoryCollection();
        this.transactedResources = new Dictionary<ResourceName, int>();
        this.consumedResources = new Dictionary<ResourceName, int>();
        this.knackeryBehaviors = new List<StructureBehavior.KnackeryBehavior>();
        this.bedBehaviors = new List<StructureBehavior.BedBehavior>();
        this.unassignedTaxesToPay = new Dictionary<ResourceName, int>();
        this.unassignedClergyTaxesToPay = new Dictionary<ResourceName, int>();
        this.seasonalConsumedResources = new Dictionary<ResourceName, int>();

        lastFurnitureTier = (int)type.defaultFurnitureTier;
        lastStorageTier = (int)type.defaultStorageTier;

        // Every resource gets a false flag first, and SetDefaultStoragePrioritizedResources then
        // switches on the ones this zone type consumes or lists as extra. Running the defaults
        // first would make the following Add calls throw on keys that were already set.
        storagePrioritizedResources = new Dictionary<ResourceName, bool>();
        foreach (ResourceName resourceName in System.Enum.GetValues(typeof(ResourceName)))
        {
            storagePrioritizedResources.Add(resourceName, false);
        }
        SetDefaultStoragePrioritizedResources();

        sharedStructureSet = new HashSet<StructureName>();
        sharedDecorationSet = new HashSet<DecorationName>();

        // Only objects flagged as shared are collected. Each entry contributes from the first
        // non-null of structure asset, decoration asset or tier collection, in that order. A tier
        // collection adds the structure of every tier it holds.
        foreach (ZoneAsset.BuildableObjectInZone possibleObject in type.buildableObjectsInZone)
        {
            if (possibleObject.isShared)
            {
                if (possibleObject.structureAsset != null)
                {
                    sharedStructureSet.Add(possibleObject.structureAsset.structureName);
                }
                else if (possibleObject.decorationAsset != null)
                {
                    sharedDecorationSet.Add(possibleObject.decorationAsset.decorationName);
                }
                else if (possibleObject.tierCollection != null)
                {
                    foreach (StructureAsset structureAsset in possibleObject.tierCollection.assetForTier)
                    {
                        sharedStructureSet.Add(structureAsset.structureName);
                    }
                }
            }
        }

        // Reads zoneType, which was assigned above from the same asset as the type parameter.
        requiredProfessionsSet = new HashSet<NPCProfessionName>();
        foreach (ProfessionDefinition profession in zoneType.requiredProfessions)
        {
            requiredProfessionsSet.Add(profession.professionName);
        }

        // Pre-filling all tiers with 0 lets RegisterTargetableToCachedCollections and
        // RemoveIAITargetable adjust counts without checking for the key.
        this.deterirableByBuildableTierCache = new Dictionary<BuildableTierName, int>();
        foreach (BuildableTierName possibleTier in System.Enum.GetValues(typeof(BuildableTierName)))
        {
            deterirableByBuildableTierCache.Add(possibleTier, 0);
        }

        storageCollection.AddCollection(barCollection);
        fullCollection.AddCollection(storageCollection);
        fullCollection.AddCollection(workstationCollection);

        // work hours for 6 am - 8 pm
        schedule = new ZoneScheduleType[24];
        // Resulting hours are 0 to 5 Sleep, 6 to 19 Work, 20 and 21 FreeTime, and 22 and 23 Sleep.
        // Each loop's upper bound is exclusive, so hour 20 is the first free hour.
        for (int i = 0; i < 6; i++)
        {
            schedule[i] = ZoneScheduleType.Sleep;
        }
        for (int i = 6; i < 20; i++)
        {
            schedule[i] = ZoneScheduleType.Work;
        }
        for (int i = 20; i < 22; i++)
        {
            schedule[i] = ZoneScheduleType.FreeTime;
        }
        for (int i = 22; i < 24; i++)
        {
            schedule[i] = ZoneScheduleType.Sleep;
        }
        // Chooses the behavior object from the zone type, and each behavior receives this zone. A
        // type without a case gets null, but Serialize, GetZoneGoals and AddIAITargetable reach
        // into zoneBehavior without a null check, so those methods expect a type that has a case.
        switch (type.zoneName)
        {
            case ZoneName.Apothecary:
                zoneBehavior = new ZoneBehaviors.ApothecaryBehavior(this);
                break;
            case ZoneName.Cellar:
                zoneBehavior = new ZoneBehaviors.CellarBehavior(this);
                break;
            case ZoneName.Graveyard:
                zoneBehavior = new ZoneBehaviors.GraveyardBehavior(this);
                break;
            case ZoneName.Shrine:
                zoneBehavior = new ZoneBehaviors.ShrineBehavior(this);
                break;
            case ZoneName.Hospital:
                zoneBehavior = new ZoneBehaviors.HospitalBehavior(this);
                break;
            case ZoneName.Church:
                zoneBehavior = new ZoneBehaviors.ChurchBehavior(this);
                break;
            case ZoneName.Library:
                zoneBehavior = new ZoneBehaviors.LibraryBehavior(this);
                break;
            case ZoneName.Scribery:
                zoneBehavior = new ZoneBehaviors.ScriberyBehavior(this);
                break;
            case ZoneName.ArtistsWorkshop:
                zoneBehavior = new ZoneBehaviors.ArtistsWorkshopBehavior(this);
                break;
            case ZoneName.Barracks:
                zoneBehavior = new ZoneBehaviors.BarracksBehavior(this);
                break;
            case ZoneName.CityHall:
                zoneBehavior = new ZoneBehaviors.CityHallBehavior(this);
                break;
            case ZoneName.Manor:
                zoneBehavior = new ZoneBehaviors.ManorBehavior(this);
                break;
            case ZoneName.Jail:
                zoneBehavior = new ZoneBehaviors.JailBehavior(this);
                break;
            case ZoneName.JewelersWorkshop:
                zoneBehavior = new ZoneBehaviors.JewelersWorkshopBehavior(this);
                break;
            case ZoneName.Stables:
                zoneBehavior = new ZoneBehaviors.StablesBehavior(this);
                break;
            case ZoneName.OBSOLETE2:
                zoneBehavior = new ZoneBehaviors.TreasuryBehavior(this);
                break;
            case ZoneName.Warehouse:
                zoneBehavior = new ZoneBehaviors.WarehouseBehavior(this);
                break;
            case ZoneName.Bakery:
                zoneBehavior = new ZoneBehaviors.BakeryBehavior(this);
                break;
            case ZoneName.Blacksmithery:
                zoneBehavior = new ZoneBehaviors.BlacksmitheryBehavior(this);
                break;
            case ZoneName.BowmakersWorkshop:
                zoneBehavior = new ZoneBehaviors.BowmakersWorkshopBehavior(this);
                break;
            case ZoneName.Brewery:
                zoneBehavior = new ZoneBehaviors.BreweryBehavior(this);
                break;
            case ZoneName.Butchery:
                zoneBehavior = new ZoneBehaviors.ButcheryBehavior(this);
                break;
            case ZoneName.Carpentry:
                zoneBehavior = new ZoneBehaviors.CarpentryBehavior(this);
                break;
            case ZoneName.Farmland:
                zoneBehavior = new ZoneBehaviors.FarmlandBehavior(this);
                break;
            case ZoneName.FishingPool:
                zoneBehavior = new ZoneBehaviors.FishingPoolBehavior(this);
                break;
            case ZoneName.Furnace:
                zoneBehavior = new ZoneBehaviors.FurnaceBehavior(this);
                break;
            case ZoneName.GlassMill:
                zoneBehavior = new ZoneBehaviors.GlassMillBehavior(this);
                break;
            case ZoneName.Household:
                zoneBehavior = new ZoneBehaviors.HouseholdBehavior(this);
                break;
            case ZoneName.Villa:
                zoneBehavior = new ZoneBehaviors.VillaBehavior(this);
                break;
            case ZoneName.Inn:
                zoneBehavior = new ZoneBehaviors.InnBehavior(this);
                break;
            case ZoneName.LeatherworkersWorkshop:
                zoneBehavior = new ZoneBehaviors.LeatherworkersWorkshopBehavior(this);
                break;
            case ZoneName.RoyalForest:
                zoneBehavior = new ZoneBehaviors.RoyalForestBehavior(this);
                break;
            case ZoneName.Masonry:
                zoneBehavior = new ZoneBehaviors.MasonryBehavior(this);
                break;
            case ZoneName.MiningField:
                zoneBehavior = new ZoneBehaviors.MiningFieldBehavior(this);
                break;
            case ZoneName.PaperMill:
                zoneBehavior = new ZoneBehaviors.PaperMillBehavior(this);
                break;
            case ZoneName.RopeMill:
                zoneBehavior = new ZoneBehaviors.RopeMillBehavior(this);
                break;
            case ZoneName.TailorsWorkshop:
                zoneBehavior = new ZoneBehaviors.TailorsWorkshopBehavior(this);
                break;
            case ZoneName.Tannery:
                zoneBehavior = new ZoneBehaviors.TanneryBehavior(this);
                break;
            case ZoneName.Windmill:
                zoneBehavior = new ZoneBehaviors.WindmillBehavior(this);
                break;
            case ZoneName.AlchemistsWorkshop:
                zoneBehavior = new ZoneBehaviors.AlchemistWorkshopBehavior(this);
                break;
            case ZoneName.ExecutionSite:
                zoneBehavior = new ZoneBehaviors.ExecutionSiteBehavior(this);
                break;
            case ZoneName.Marketplace:
                zoneBehavior = new ZoneBehaviors.MarketplaceBehavior(this);
                break;
            case ZoneName.CaravanMarketplace:
                zoneBehavior = new ZoneBehaviors.CaravanMarketplaceBehavior(this);
                break;
            case ZoneName.HuntingArea:
                zoneBehavior = new ZoneBehaviors.HuntingAreaBehavior(this);
                break;
            case ZoneName.PublicArea:
                zoneBehavior = new ZoneBehaviors.PublicBehavior(this);
                break;
            case ZoneName.Chapel:
                zoneBehavior = new ZoneBehaviors.ChapelBehavior(this);
                break;
            case ZoneName.Theatre:
                zoneBehavior = new ZoneBehaviors.TheatreBehavior(this);
                break;
            case ZoneName.Apiary:
                zoneBehavior = new ZoneBehaviors.ApiaryBehavior(this);
                break;
            case ZoneName.Quarters:
                zoneBehavior = new ZoneBehaviors.QuartersBehavior(this);
                break;
            case ZoneName.Mint:
                zoneBehavior = new ZoneBehaviors.MintBehavior(this);
                break;
            case ZoneName.BuildersGuild:
                zoneBehavior = new ZoneBehaviors.BuildersGuildBehavior(this);
                break;
            case ZoneName.Kitchen:
                zoneBehavior = new ZoneBehaviors.KitchenBehavior(this);
                break;
            case ZoneName.Cottage:
                zoneBehavior = new ZoneBehaviors.CottageBehavior(this);
                break;
            default:
                zoneBehavior = null;
                break;

        }
        // These lines replace the lists that the field initializers already created, so the zone
        // starts with empty vandalism, egg-bed and mineshaft lists.
        vandalizePreferredTarget = new List<IAITargetable>();
        vandalizeNormalTarget = new List<IAITargetable>();
        eggBedBehaviors = new List<StructureBehavior.EggBedBehavior>();
        mineshafts = new List<StructureBehavior.MineshaftBehavior>();

        // Zones whose type can be entered freely are listed globally; DeleteZone removes them
        // again under the same check.
        if (zoneType.CanEnterFreely())
        {
            WorldManager.instance.zonesWithPublicStructures.Add(this);
        }
    }

    /// <summary>
    /// Zones compare by ID. The casts to object make the null tests use reference comparison
    /// instead of calling this operator again, which would recurse without end.
    /// </summary>
    public static bool operator ==(Zone a, Zone b)
    {
        if ((object)a == null && (object)b == null)
        {
            return true;
        }
        if ((object)a == null || (object)b == null)
        {
            return false;
        }
        return a.zoneID == b.zoneID;
    }

    /// <summary>
    /// Defined through == so that both operators always agree.
    /// </summary>
    public static bool operator !=(Zone a, Zone b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Null and non-Zone arguments return false; otherwise the ID comparison in == decides.
    /// </summary>
    public override bool Equals(object b)
    {
        if (b == null)
        {
            return false;
        }
        Zone zone = b as Zone;
        return zone != null && this == zone;
    }

    /// <summary>
    /// Returning the ID keeps the hash consistent with Equals, since equal zones share an ID.
    /// </summary>
    public override int GetHashCode()
    {
        return zoneID;
    }

    /// <summary>
    /// Writes the zone's own fields and asks the behavior, the tenure and each seasonal record to
    /// serialize themselves. Resource dictionaries are flattened into two parallel lists, the
    /// resource enum value as int and the amount, which LoadSaveData reads back pairwise by index.
    /// </summary>
    public ISerializableItem Serialize()
    {
        ZoneSaveData zoneSaveData = new ZoneSaveData();
        zoneSaveData.zoneID = zoneID;
        zoneSaveData.zoneRPName = zoneName;
        zoneSaveData.zoneType = (int)zoneType.zoneName;
        zoneSaveData.lastFurnitureTier = lastFurnitureTier;
        zoneSaveData.lastStorageTier = lastStorageTier;
        zoneSaveData.restrictProductionStoring = restrictProductionStoring;

        // The behavior is serialized unconditionally, so this relies on the zone type having
        // received a behavior in the constructor switch.
        zoneSaveData.behaviorSaveData = (ZoneBehaviorSaveData)zoneBehavior.Serialize();
        if (tenure == null)
        {
            zoneSaveData.tenureSaveData = null;
        }
        else
        {
            zoneSaveData.tenureSaveData = (ZoneTenureSaveData)tenure.Serialize();
        }

        // Tile values are copied into a new array owned by the save data.
        zoneSaveData.zoneTiles = new Vector3Int[zoneTiles.Count];
        for (int i = 0; i < zoneTiles.Count; i++)
        {
            zoneSaveData.zoneTiles[i] = new Vector3Int(zoneTiles[i].x, zoneTiles[i].y, zoneTiles[i].z);
        }

        // Targetables are stored by their string ID and resolved again in BindSaveData. An empty
        // list is saved as null, which BindSaveData skips.
        if (targetables.Count > 0)
        {
            zoneSaveData.targetables = new string[targetables.Count];
            for (int i = 0; i < targetables.Count; i++)
            {
                zoneSaveData.targetables[i] = targetables[i].GetID();
            }
        }
        else
        {
            zoneSaveData.targetables = null;
        }

        zoneSaveData.lastDayWealth = this.lastDayWealth;
        zoneSaveData.zonePivot = zonePivot;

        zoneSaveData.consumedIDs = new List<int>();
        zoneSaveData.consumedAmounts = new List<int>();
        foreach (KeyValuePair<ResourceName, int> resourcePair in consumedResources)
        {
            zoneSaveData.consumedIDs.Add((int)resourcePair.Key);
            zoneSaveData.consumedAmounts.Add(resourcePair.Value);
        }

        zoneSaveData.transactedIDs = new List<int>();
        zoneSaveData.transactedAmounts = new List<int>();
        foreach (KeyValuePair<ResourceName, int> resourcePair in this.transactedResources)
        {
            zoneSaveData.transactedIDs.Add((int)resourcePair.Key);
            zoneSaveData.transactedAmounts.Add(resourcePair.Value);
        }

        zoneSaveData.unassignedTaxesToPayIDs = new List<int>();
        zoneSaveData.unassignedTaxesToPayAmounts = new List<int>();
        foreach (var entry in unassignedTaxesToPay)
        {
            zoneSaveData.unassignedTaxesToPayIDs.Add((int)entry.Key);
            zoneSaveData.unassignedTaxesToPayAmounts.Add(entry.Value);
        }
        // The clergy dictionary is null-checked; when it is absent, the clergy ID and amount lists
        // stay unset and LoadSaveData skips them.
        if(unassignedClergyTaxesToPay != null)
        {
            zoneSaveData.unassignedClergyTaxesToPayIDs = new List<int>();
            zoneSaveData.unassignedClergyTaxesToPayAmounts = new List<int>();
            foreach (var entry in unassignedClergyTaxesToPay)
            {
                zoneSaveData.unassignedClergyTaxesToPayIDs.Add((int)entry.Key);
                zoneSaveData.unassignedClergyTaxesToPayAmounts.Add(entry.Value);
            }
        }
        

        // Records are saved in list order, and BindSaveData later pairs them with the loaded
        // records by index.
        zoneSaveData.seasonedTaxDataData = new List<SeasonedTaxDataSaveData>();
        foreach (SeasonedTaxData entry in seasonedTaxData)
        {
            zoneSaveData.seasonedTaxDataData.Add((SeasonedTaxDataSaveData)entry.Serialize());
        }
        zoneSaveData.unassignedGoldToPickUp = unassignedGoldToPickUp;
        zoneSaveData.currentSeasonGoldToBeReceived = currentSeasonGoldToBeReceived;
        zoneSaveData.currentSeasonGoldToPay = currentSeasonGoldToPay;
        zoneSaveData.currentSeasonClergyGoldToPay = currentSeasonClergyGoldToPay;

        zoneSaveData.seasonalConsumedResourcesIDs = new List<int>();
        zoneSaveData.seasonalConsumedResourcesAmounts = new List<int>();

        foreach (var consumption in seasonalConsumedResources)
        {
            zoneSaveData.seasonalConsumedResourcesIDs.Add((int)consumption.Key);
            zoneSaveData.seasonalConsumedResourcesAmounts.Add(consumption.Value);
        }
        zoneSaveData.ignoreBuilding = ignoreBuilding;
        zoneSaveData.hasBeenAssignedOnce = hasBeenAssignedOnce;
        zoneSaveData.prioritizeStorage = prioritizeStorage;

        // A flag is saved for every key, including false ones, so loading restores the exact
        // choices rather than only the enabled ones.
        zoneSaveData.prioritizedStorageResourceName = new List<int>();
        zoneSaveData.prioritizedStorageResourceValue = new List<bool>();
        foreach (KeyValuePair<ResourceName, bool> entry in storagePrioritizedResources)
        {
            zoneSaveData.prioritizedStorageResourceName.Add((int)entry.Key);
            zoneSaveData.prioritizedStorageResourceValue.Add(entry.Value);
        }
        return zoneSaveData;
    }

    /// <summary>
    /// First load phase. It restores plain values and builds the tenure and seasonal records
    /// without resolving references to other objects, which BindSaveData does afterwards. It calls
    /// Add on dictionaries, so it expects the fresh, empty ones the constructor created; a key
    /// already present would throw.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ZoneSaveData zoneSaveData = (ZoneSaveData)saveData;

        // MoveNext is called once, so only the part of the behavior's loader up to its first yield
        // runs here, synchronously. The tenure and the seasonal records below are loaded the same
        // way.
        zoneBehavior.LoadSaveData(zoneSaveData.behaviorSaveData).MoveNext();
        lastFurnitureTier = zoneSaveData.lastFurnitureTier;
        lastStorageTier = zoneSaveData.lastStorageTier;
        restrictProductionStoring = zoneSaveData.restrictProductionStoring;

        // A tenure object exists after loading only when one was saved, and BindSaveData relies on
        // this when it binds the tenure data.
        if (zoneSaveData.tenureSaveData != null)
        {
            tenure = new ZoneTenure();
            tenure.LoadSaveData(zoneSaveData.tenureSaveData).MoveNext();
        }

        lastDayWealth = zoneSaveData.lastDayWealth;
        zonePivot = zoneSaveData.zonePivot;
        // IDs and amounts are read by the same index, so the two saved lists must have matching
        // lengths.
        for (int i = 0; i < zoneSaveData.consumedIDs.Count; i++)
        {
            consumedResources.Add((ResourceName)zoneSaveData.consumedIDs[i], zoneSaveData.consumedAmounts[i]);
        }

        for (int i = 0; i < zoneSaveData.transactedIDs.Count; i++)
        {
            transactedResources.Add((ResourceName)zoneSaveData.transactedIDs[i], zoneSaveData.transactedAmounts[i]);
        }

        for (int i = 0; i < zoneSaveData.unassignedTaxesToPayIDs.Count; i++)
        {
            unassignedTaxesToPay.Add((ResourceName)zoneSaveData.unassignedTaxesToPayIDs[i], zoneSaveData.unassignedTaxesToPayAmounts[i]);
        }

        // A missing clergy list is skipped, leaving the clergy dictionary empty.
        if(zoneSaveData.unassignedClergyTaxesToPayIDs != null)
        {
            for (int i = 0; i < zoneSaveData.unassignedClergyTaxesToPayIDs.Count; i++)
            {
                unassignedClergyTaxesToPay.Add((ResourceName)zoneSaveData.unassignedClergyTaxesToPayIDs[i], zoneSaveData.unassignedClergyTaxesToPayAmounts[i]);
            }
        }
        

        // Each record is created with its year and season first and then loaded. BindSaveData
        // later binds the records by the same index, so their order must match the saved list.
        for (int i = 0; i < zoneSaveData.seasonedTaxDataData.Count; i++)
        {
            SeasonedTaxData seasonedTaxDatum = new SeasonedTaxData(zoneSaveData.seasonedTaxDataData[i].year, (SeasonName)zoneSaveData.seasonedTaxDataData[i].season);
            seasonedTaxDatum.LoadSaveData(zoneSaveData.seasonedTaxDataData[i]).MoveNext();
            seasonedTaxData.Add(seasonedTaxDatum);
        }

        unassignedGoldToPickUp = zoneSaveData.unassignedGoldToPickUp;
        currentSeasonGoldToBeReceived = zoneSaveData.currentSeasonGoldToBeReceived;
        currentSeasonGoldToPay = zoneSaveData.currentSeasonGoldToPay;
        currentSeasonClergyGoldToPay = zoneSaveData.currentSeasonClergyGoldToPay;

        // A missing seasonal consumption list leaves the dictionary empty.
        if (zoneSaveData.seasonalConsumedResourcesIDs != null)
        {
            for (int i = 0; i < zoneSaveData.seasonalConsumedResourcesIDs.Count; i++)
            {
                seasonalConsumedResources.Add((ResourceName)zoneSaveData.seasonalConsumedResourcesIDs[i], zoneSaveData.seasonalConsumedResourcesAmounts[i]);
            }
        }

        ignoreBuilding = zoneSaveData.ignoreBuilding;
        hasBeenAssignedOnce = zoneSaveData.hasBeenAssignedOnce;
        prioritizeStorage = zoneSaveData.prioritizeStorage;
        // Uses the indexer, so saved flags override the constructor defaults, while resources
        // missing from the save keep those defaults.
        if (zoneSaveData.prioritizedStorageResourceName != null && zoneSaveData.prioritizedStorageResourceValue != null)
        {
            for (int i = 0; i < zoneSaveData.prioritizedStorageResourceName.Count; i++)
            {
                storagePrioritizedResources[(ResourceName)zoneSaveData.prioritizedStorageResourceName[i]] = zoneSaveData.prioritizedStorageResourceValue[i];
            }
        }
        // A single yield makes this a one-step iterator for callers that drive it with MoveNext.
        yield return 0;
    }

    /// <summary>
    /// A Villa whose behavior has an invited organization shows that organization on the icon
    /// instead of the passed owner. Every other zone shows the passed owner, which may be null.
    /// </summary>
    public void SetZoneIconOwner(WorldOrganization owner)
    {
        ZoneBehaviors.VillaBehavior villaBehavior = this.zoneBehavior as ZoneBehaviors.VillaBehavior;
        if (villaBehavior != null && villaBehavior.invitedOrganization != null)
        {
            zoneIconOverlay.SetOwner(villaBehavior.invitedOrganization);
        }
        else
        {
            zoneIconOverlay.SetOwner(owner);
        }
        
    }

    /// <summary>
    /// Second load phase. It binds the behavior and the tenure, writes this zone into the map cells
    /// of its tiles, and resolves saved targetable IDs. It needs LoadSaveData to have run first,
    /// because the tenure and the seasonal records it binds were created there.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        ZoneSaveData zoneSaveData = (ZoneSaveData)saveData;

        zoneBehavior.BindSaveData(zoneSaveData.behaviorSaveData).MoveNext();

        if (zoneSaveData.tenureSaveData != null)
        {
            tenure.BindSaveData(zoneSaveData.tenureSaveData).MoveNext();
        }
        for (int i = 0; i < zoneTiles.Count; i++)
        {
            Vector3Int tile = zoneTiles[i];
            // Map cells must point at this zone before lookups by position, such as the zone
            // checks in RefreshRendering, can find it.
            WorldManager.instance.mapData[tile.x, tile.y].zone = this;
        }

        if (zoneSaveData.targetables != null)
        {
            for (int i = 0; i < zoneSaveData.targetables.Length; i++)
            {
                // IDs that no longer resolve come back null and are dropped without notice.
                IAITargetable targetable = Utils.GetTargetableByID(zoneSaveData.targetables[i]);
                if (targetable != null)
                {
                    // A location targetable is swapped for the ground targetable stored in the map
                    // cell at its position, so the list holds the map's own instance.
                    if (targetable is LocationTargetable)
                    {
                        Vector3Int pos = targetable.GetPosInGrid();
                        targetable = WorldManager.instance.mapData[pos.x, pos.y].groundTargetable;
                    }
                        

                    // Only the cached collections and counters are rebuilt here. Unlike
                    // AddIAITargetable, this path fires no events, makes no tax transfers and does
                    // not notify the behavior or the owner.
                    RegisterTargetableToCachedCollections(targetable);
                    targetables.Add(targetable);
                }
            }
        }
        for (int i = 0; i < zoneSaveData.seasonedTaxDataData.Count; i++)
        {
            // Pairs each loaded record with its save entry by index, matching the order
            // LoadSaveData appended them in.
            seasonedTaxData[i].BindSaveData(zoneSaveData.seasonedTaxDataData[i]).MoveNext();
        }
        // Links this zone's storage and bar collections into the owner's aggregated inventory
        // collections.
        if (tenure != null)
        {
            tenure.GetOwner().storageInventoryCollection.AddCollection(this.storageCollection);
            tenure.GetOwner().barInventoryCollection.AddCollection(this.barCollection);
        }
        

        yield return 0;
    }

    /// <summary>
    /// Sets up a newly created zone. It places the pivot at the center of the tile bounds, gives
    /// restricted zone types a fixed tenure, and registers every object on its tiles. The tenure is
    /// set before the objects are registered, so SetTenure finds an empty targetable list, and each
    /// later AddIAITargetable call already sees the owner and adds the object to that family.
    /// </summary>
    public void InitData()
    {
        var bounds = GetBounds();
        Vector3 worldCenter = CalculateCenterPoint(bounds.minBounds, bounds.maxBounds);

        SetZonePivot(worldCenter);

        // Player-restricted zones go to the active ruling organization and clergy-restricted ones
        // to the active clergy family. Each gets a non-reassignable, tax-exempt frankalmoinage
        // with no fee, salary or socage share. If no such organization is active, the zone stays
        // unowned.
        if (this.zoneType.isPlayerRestrictedZone)
        {
            ActiveOrganization activeRulingOrg = PlayerManager.instance.GetActiveRulingOrganization();
            if (activeRulingOrg != null)
            {
                SetTenure(new ZoneTenure(new ZoneTenureSaveData
                {
                    dailyFee = 0f,
                    dailySalary = 0f,
                    exemptTaxation = true,
                    socagePercentage = 0f,
                    tenureType = (int)ZoneTenure.TenureType.frankalmoinage,
                    ownerFamilyID = activeRulingOrg.GetNumID(),
                    reassignable = false,
                }, activeRulingOrg));
            }
        }else if(this.zoneType.isClergyRestrictedZone)
        {
            ActiveOrganization activeClergyFamily = ClergyManager.instance.GetActiveClergyFamily();
            if (activeClergyFamily != null)
            {
                SetTenure(new ZoneTenure(new ZoneTenureSaveData
                {
                    dailyFee = 0f,
                    dailySalary = 0f,
                    exemptTaxation = true,
                    socagePercentage = 0f,
                    tenureType = (int)ZoneTenure.TenureType.frankalmoinage,
                    ownerFamilyID = activeClergyFamily.GetNumID(),
                    reassignable = false,
                }, activeClergyFamily));
            }
        }

        // For each tile, the ground targetable is added first, then the structure, floor, wall and
        // roof, then their blueprints, and finally every decoration slot with its blueprint.
        // AddIAITargetable itself ignores objects already listed, and structures or blueprints
        // that are not owned by this zone.
        for (int i = 0; i < zoneTiles.Count; i++)
        {
            Vector3Int tile = zoneTiles[i];
            WorldManager.instance.mapData[tile.x, tile.y].zone = this;
            AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].groundTargetable);

            if (WorldManager.instance.mapData[tile.x, tile.y].structure != null)
            {
                AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].structure);
            }
            if(WorldManager.instance.mapData[tile.x, tile.y].floor != null)
            {
                AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].floor);
            }

            if (WorldManager.instance.mapData[tile.x, tile.y].wall != null)
            {
                AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].wall);
            }
            if(WorldManager.instance.mapData[tile.x, tile.y].roof != null)
            {
                AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].roof);
            }
            
            if(WorldManager.instance.mapData[tile.x, tile.y].structureBlueprint != null)
            {
                AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].structureBlueprint);
            }
            if (WorldManager.instance.mapData[tile.x, tile.y].floorBlueprint != null)
            {
                AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].floorBlueprint);
            }

            if (WorldManager.instance.mapData[tile.x, tile.y].wallBlueprint != null)
            {
                AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].wallBlueprint);
            }
            if (WorldManager.instance.mapData[tile.x, tile.y].roofBlueprint != null)
            {
                AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].roofBlueprint);
            }

            for (int z = 0; z < WorldManager.instance.mapData[tile.x, tile.y].decoration.Length; z++)
            {
                if (WorldManager.instance.mapData[tile.x, tile.y].decoration[z] != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].decoration[z]);
                }
                if (WorldManager.instance.mapData[tile.x, tile.y].decorationBlueprint[z] != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tile.x, tile.y].decorationBlueprint[z]);
                }
            }
        }


        // World listeners are notified once for the whole tile list after registration.
        WorldManager.instance.InvokeWorldHasChanged(zoneTiles, "Zone created");
    }

    /// <summary>
    /// Final load step. The guarded part runs once: it finishes the behavior and the tenure, sets
    /// the icon owner and subscribes to the day tick. The rest, which paints the tiles, subscribes
    /// to the production tracker, binds the icon and refreshes rendering, runs on every call.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (!hasExecutedAfterLoadingFinished)
        {
            zoneBehavior.AfterLoadingFinished().MoveNext();
            if (tenure != null)
            {
                tenure.AfterLoadingFinished().MoveNext();
                SetZoneIconOwner(tenure.GetOwner().worldOrganization);
            }
            else
            {
                SetZoneIconOwner(null);
            }
            GameManager.instance.onDayTick.AddListener(OnDayTick);
        }

        for (int i = 0; i < zoneTiles.Count; i++)
        {
            Vector3Int tile = zoneTiles[i];

            // Each tile gets the type's tile on the zones tilemap, plus the shared border tile
            // tinted with the type's border color.
            BuildManager.instance.zonesTilemap.SetTile(tile, zoneType.zoneTile);
            BuildManager.instance.zonesBorderTilemap.SetTile(tile, BuildManager.instance.zoneBorderTile);
            BuildManager.instance.zonesBorderTilemap.SetColor(tile, zoneType.borderColor);
        }
        ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (producerZone != null) {
            producerZone.GetProductionTracker().OnChangedEvent.AddListener(OnTrackerChanged);
        }
        zoneIconOverlay.SetZone(this);
        RefreshRendering();
        hasExecutedAfterLoadingFinished = true;
        yield break;
    }

    /// <summary>
    /// Relays production tracker changes to the listeners of this zone's own event.
    /// </summary>
    void OnTrackerChanged()
    {
        OnTrackerChangedEvent.Invoke();
    }

    public bool HasExecutedAfterLoadingFinished()
    {
        return hasExecutedAfterLoadingFinished;
    }

    public List<IAITargetable> GetTargetables()
    {
        return targetables;
    }

    public int GetNumID()
    {
        return zoneID;
    }

    public void OnPrepareDestroyDBItem()
    {
    }

    public void OnDestroyDBItem()
    {
    }

    /// <summary>
    /// Builds a string ID from a fixed prefix and the numeric ID, so zone 12 gives "Z_12".
    /// RefreshRendering compares zones by this string.
    /// </summary>
    public string GetID()
    {
        return "Z_" + this.zoneID;
    }

    public ZoneAsset GetZoneAsset()
    {
        return zoneType;
    }

    public string GetZoneName()
    {
        return zoneName;
    }

    public ZoneTenure GetZoneTenure()
    {
        return tenure;
    }
    /// <summary>
    /// Null when the zone is unowned.
    /// </summary>
    public ActiveOrganization GetZoneOwner()
    {
        return tenure == null ? null : tenure.GetOwner();
    }

    public int GetZoneTilesCount()
    {
        return zoneTiles.Count;
    }

    /// <summary>
    /// Delegates to the behavior, so it needs a zone type that has one.
    /// </summary>
    public List<AIGoal> GetZoneGoals()
    {
        return zoneBehavior.GetZoneGoals();
    }

    public bool IsSelected()
    {
        return selected;
    }

    public bool IsOwned()
    {
        return tenure != null;
    }

    /// <summary>
    /// Looks up the glow component on the icon on each call, so the icon object must carry one.
    /// </summary>
    public void ToggleGlowActivated(bool val)
    {
        this.zoneIconOverlay.GetComponent<UITutorialElementGlow>().ToggleActivated(val);
    }
    #region Zone Tenure/Ownership

    /// <summary>
    /// Changes ownership. Keeping the same owner only swaps the tenure object and reports an
    /// update, with no transfers. Otherwise the old owner gives back valuables and tax balances and
    /// loses the zone. A new owner, if any, then receives the zone, the held taxes and the objects;
    /// passing null leaves the zone unowned. Tutorial tips for the resulting tenure type and a
    /// world-change notice follow.
    /// </summary>
    public void SetTenure(ZoneTenure newTenure)
    {
        if (tenure != null)
        {
            ActiveOrganization oldTenant = tenure.GetOwner();
            if(newTenure != null)
            {
                // With the same owner, the new terms replace the old ones, and the early return
                // skips both the release and the acquisition below. Tax balances and family lists
                // are left untouched.
                if (oldTenant == newTenure.GetOwner())
                {
                    this.tenure = newTenure;
                    BuildManager.instance.zoneTenureUpdatedEvent.Invoke(this, GetZoneOwner());
                    return;
                }
            }

            // These calls run while the old tenant still holds the zone, so valuables are reserved
            // for it and taxes move back into the zone before RemoveZone detaches it.
            TransferLightValuables(oldTenant);
            TransferTaxesFromFamilyToZone(oldTenant);

            oldTenant.RemoveZone(this);

            BuildManager.instance.familyLostTenureEvent.Invoke(this, oldTenant);
        }

        if (newTenure != null)
        {
            // The tenure is stored before TransferTaxesFromZoneToFamily runs, because that method
            // reads the new tenure's exemption and owner.
            this.tenure = newTenure;
            ActiveOrganization newTenant = newTenure.GetOwner();
            newTenant.AddZone(this);
            SetZoneIconOwner(newTenant.worldOrganization);

            TransferTaxesFromZoneToFamily(newTenure);

            // Owned objects leave the world's unowned lists: blueprints leave the public module,
            // and objects marked for removal or awaiting repair are dropped from the global lists.
            foreach (IAITargetable target in targetables)
            {
                if(target is Blueprint)
                {
                    Blueprint blueprint = target as Blueprint;
                    blueprint.TryRemoveFromPublicModule();
                }
                if(target is IBuildableObject)
                {
                    IBuildableObject buildableObject = target as IBuildableObject;
                    if (buildableObject.IsMarkedForRemoval() && WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(buildableObject))
                    {
                        WorldManager.instance.unownedObjectsMarkedToBeRemoved.Remove(buildableObject);
                    }
                }
                if(target is IDeteriorable)
                {
                    IDeteriorable deteriorable = target as IDeteriorable;
                    if(WorldManager.instance.unownedObjectsForRepair.Contains(deteriorable))
                    {
                        WorldManager.instance.unownedObjectsForRepair.Remove(deteriorable);
                    }
                }
            }

            // A ruling organization's tenure is made tax-exempt only after the held taxes were
            // offered to it. TransferTaxesFromZoneToFamily therefore ran with the exemption value
            // the tenure had before this line.
            if(newTenant.IsRulingOrganization())
            {
                newTenure.ExemptFromTaxation(true);
            }


            
            BuildManager.instance.zoneTenureAssignedEvent.Invoke(this, newTenant);
        }
        else
        {
            // Releasing ownership mirrors the branch above. Blueprints return to the public
            // module, and objects that are marked for removal or that deteriorate are added to the
            // global unowned lists if not already there.
            foreach (IAITargetable target in targetables)
            {
                if(target is Blueprint)
                {
                    Blueprint blueprint = target as Blueprint;
                    blueprint.TryAddToPublicModule();
                }
                if(target is IBuildableObject)
                {
                    IBuildableObject buildableObject = target as IBuildableObject;
                    if (buildableObject.IsMarkedForRemoval() && !WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(buildableObject))
                    {
                        WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(buildableObject);
                    }
                }
                if(target is IDeteriorable)
                {
                    IDeteriorable deteriorable = target as IDeteriorable;
                    if(deteriorable.Deteriorates() && !WorldManager.instance.unownedObjectsForRepair.Contains(deteriorable))
                    {
                        WorldManager.instance.unownedObjectsForRepair.Add(deteriorable);
                    }
                }
            }

            // The icon is cleared and the tenure nulled after the loop, and the removal event is
            // raised with a null owner.
            SetZoneIconOwner(null);
            tenure = null;
            BuildManager.instance.zoneTenureRemovedEvent.Invoke(this, null);
        }
        // Each tenure type triggers its own tutorial tip. These checks run only when a tenure
        // remains after the change.
        if(tenure != null)
        {
            if(tenure.GetTenureType() == ZoneTenure.TenureType.stewardry)
            {
                NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.StewardryType);

            }
        }

        if (tenure != null)
        {
            if (tenure.GetTenureType() == (int)ZoneTenure.TenureType.socage)
            {
                NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.SocageType);

            }
        }
        if (tenure != null)
        {
            if (tenure.GetTenureType() == ZoneTenure.TenureType.feefarm)
            {
                NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.FeeFarmType);

            }
        }

        if (tenure != null)
        {
            if (tenure.GetTenureType() == ZoneTenure.TenureType.frankalmoinage)
            {
                NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.FrankalmoigneType);

            }
        }

        // Not reached on the same-owner path, which returns earlier.
        WorldManager.instance.InvokeWorldHasChanged(zoneTiles, "Zone assigned");
    }

    /// <summary>
    /// Swaps the behavior object without touching listeners or the old behavior's parent zone.
    /// </summary>
    public void SetZoneBehavior(ZoneBehavior behavior)
    {
        this.zoneBehavior = behavior;
    }

    public ZoneBehavior GetZoneBehaviour()
    {
        return zoneBehavior;
    }

    /// <summary>
    /// True when the behavior implements any of the four listed zone interfaces; a null behavior
    /// gives false.
    /// </summary>
    public bool IsTrackingPriorities()
    {
        return zoneBehavior is ZoneBehaviors.IResourceProductionZone || zoneBehavior is ZoneBehaviors.ISoilPlantingZone || zoneBehavior is ZoneBehaviors.ITreePlantingZone || zoneBehavior is ZoneBehaviors.IAnimalZone;
    }
    #endregion

    /// <summary>
    /// Renames the zone, refreshes the icon through SetZone, and raises the tenure-updated event
    /// with the current owner.
    /// </summary>
    public void SetName(string name)
    {
        zoneName = name;
        zoneIconOverlay.SetZone(this);
        BuildManager.instance.zoneTenureUpdatedEvent.Invoke(this, GetZoneOwner());
    }

    /// <summary>
    /// Puts a targetable into the zone's derived caches. For a structure, a non-celebration bar
    /// goes into the bar collection; then at most one of storage, knackery, bed, fishing net, egg
    /// bed or mineshaft applies, chosen by the first matching behavior. Every non-structure goes to
    /// the workstation collection, and any deteriorating object bumps the count of its tier.
    /// RemoveIAITargetable undoes each of these steps.
    /// </summary>
    private void RegisterTargetableToCachedCollections(IAITargetable target)
    {
        if (target is Structure)
        {
            Structure structure = target as Structure;
            // This bar test is separate from the chain below, so a bar structure is still checked
            // against the storage and other behaviors.
            if (structure.GetStructureBehavior() is BarStorageStructureBehavior && !(structure.GetStructureBehavior() as BarStorageStructureBehavior).IsCelebrationBar())
            {
                barCollection.AddTargetable(target);
            }

            if (structure.GetStructureBehavior() is StructureBehavior.GroundStorageBehavior || structure.GetStructureBehavior() is StructureBehavior.StandardStorageBehavior)
            {
                storageCollection.AddTargetable(target);
            }
            else if(structure.GetStructureBehavior() is StructureBehavior.KnackeryBehavior)
            {
                this.knackeryBehaviors.Add(structure.GetStructureBehavior() as StructureBehavior.KnackeryBehavior);
            }
            else if (structure.GetStructureBehavior() is StructureBehavior.BedBehavior)
            {
                StructureBehavior.BedBehavior bedBehavior = structure.GetStructureBehavior() as StructureBehavior.BedBehavior;
                this.bedBehaviors.Add(bedBehavior);
            }
            else if (structure.GetStructureBehavior() is StructureBehavior.FishingNetBehavior)
            {
                fishingNetCounter++;
            }
            else if(structure.GetStructureBehavior() is StructureBehavior.EggBedBehavior)
            {
                eggBedBehaviors.Add(structure.GetStructureBehavior() as StructureBehavior.EggBedBehavior);
            }
            else if(structure.GetStructureBehavior() is StructureBehavior.MineshaftBehavior)
            {
                mineshafts.Add(structure.GetStructureBehavior() as StructureBehavior.MineshaftBehavior);
            }

            // The structure asset's vandalism type sorts it into the normal or the preferred list;
            // any other type adds it to neither.
            VandalismType vandalismType = structure.GetStructureAsset().vandalismType;
            if (vandalismType == VandalismType.Normal)
            {
                vandalizeNormalTarget.Add(structure);
            }
            else if (vandalismType == VandalismType.Preferred)
            {
                vandalizePreferredTarget.Add(structure);
            }
        }
        else
        {
            // Walls and every other non-structure land in the workstation collection. Only walls
            // that are not mountains also become normal vandalism targets.
            if (target is Wall)
            {
                Wall wall = target as Wall;
                if (!wall.wallAsset.isMountain)
                {
                    workstationCollection.AddTargetable(target);
                    vandalizeNormalTarget.Add(wall);
                }
                else
                {
                    workstationCollection.AddTargetable(target);
                }


            }
            else
            {
                workstationCollection.AddTargetable(target);
            }
        }
        IDeteriorable deteriorable = target as IDeteriorable;
        if (deteriorable != null)
        {
            if (deteriorable.Deteriorates())
            {
                // Indexed by the tier of the object's buildable asset; the pre-filled dictionary
                // guarantees the key exists.
                deterirableByBuildableTierCache[deteriorable.GetBuildableObjectAsset().GetBuildableTier()]++;
            }
        }

    }

    /// <summary>
    /// Adds one object to the zone if it belongs here. Structures and blueprints not owned by this
    /// zone are asked to remove themselves from overlapping zones and are not added. A new object
    /// is cached, has carried-over taxes credited when it is storage, triggers add events and joins
    /// the list. It is then passed to the behavior and to the owner.
    /// </summary>
    public void AddIAITargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && !structure.IsOwnedByZone(this))
        {
            structure.RemoveFromOverlappingZones();
            return;
        }
        Blueprint blueprint = targetable as Blueprint;
        if(blueprint != null && !blueprint.IsOwnedByZone(this))
        {
            blueprint.RemoveFromOverlappingZones();
            return;
        }
        IBuildableObject buildableObject = targetable as IBuildableObject;
        // With an owner present, an object marked for removal leaves the global unowned list,
        // matching what SetTenure does for objects already in the zone.
        if(buildableObject != null && buildableObject.IsMarkedForRemoval() && tenure != null)
        {
            WorldManager.instance.unownedObjectsMarkedToBeRemoved.Remove(buildableObject);
        }

        // Duplicate adds are ignored, so calling this for an object already listed changes nothing
        // beyond the unowned-list step above.
        if (!targetables.Contains(targetable))
        {
            RegisterTargetableToCachedCollections(targetable);
            Structure targetableStructure = targetable as Structure;
            if (targetableStructure != null)
            {
                // Storage and non-celebration bars carry tax amounts that
                // TransferTaxesFromZoneToStructure stored on them; those amounts are credited
                // here. The owner, if any, also gets a donation buff from the structure's current
                // contents. Register runs first, so the structure is already in the bar or storage
                // collection when the taxes arrive.
                if (targetableStructure.GetStructureBehavior() is BarStorageStructureBehavior && !(targetableStructure.GetStructureBehavior() as BarStorageStructureBehavior).IsCelebrationBar())
                {
                    TransferTaxesFromStructureToZone(targetableStructure);
                    if (tenure != null)
                    {
                        tenure.GetOwner().AddDonationBuff(targetableStructure.GetInventory().GetExistingResourceContentAsList());
                    }
                }
                if (targetableStructure.GetStructureBehavior() is StructureBehavior.GroundStorageBehavior || targetableStructure.GetStructureBehavior() is StructureBehavior.StandardStorageBehavior)
                {
                    TransferTaxesFromStructureToZone(targetableStructure);
                    if (tenure != null)
                    {
                        tenure.GetOwner().AddDonationBuff(targetableStructure.GetInventory().GetExistingResourceContentAsList());
                    }
                }
            }
            // Add events fire before the object is appended to targetables, so a listener reading
            // GetTargetables will not yet see it.
            if(targetable is Structure)
            {
                BuildManager.instance.structureAddedToZoneEvent.Invoke(targetable as Structure, this);
            }
            if (targetable is Wall)
            {
                BuildManager.instance.wallAddedToZoneEvent.Invoke(targetable as Wall, this);
            }
            if (targetable is Roof)
            {
                BuildManager.instance.roofAddedToZoneEvent.Invoke(targetable as Roof, this);
            }
            targetables.Add(targetable);
            // Needs a non-null behavior, and runs after the object is already in the list.
            zoneBehavior.TargetableAddedToZone(targetable);
            if (tenure != null)
            {
                tenure.GetOwner().AddAITargetableToFamily(targetable, this);
            }
            // A blueprint inside a zone leaves the public module and raises its own event.
            Blueprint targetableBlueprint = targetable as Blueprint;
            if (targetableBlueprint != null)
            {
                BlueprintManager.instance.blueprintAddedToZoneEvent.Invoke(targetableBlueprint, this);
                targetableBlueprint.TryRemoveFromPublicModule();
            }
        }


    }

    /// <summary>
    /// Removes one object from the zone. Structures and blueprints that still report this zone as
    /// their owner are kept. For listed objects, the caches, collections, events, owner records and
    /// tier count are unwound, and storage takes its share of taxes with it. Afterwards, structures
    /// and blueprints try to join whichever zone now owns them.
    /// </summary>
    public void RemoveIAITargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        // An object this zone still owns stays; this is the inverse of the ownership test in
        // AddIAITargetable.
        if(structure != null && structure.IsOwnedByZone(this))
        {
            return;
        }
        Blueprint blueprint = targetable as Blueprint;
        if (blueprint != null && blueprint.IsOwnedByZone(this))
        {
            return;
        }

        IBuildableObject buildableObject = targetable as IBuildableObject;
        // Any departing object that is marked for removal is put on the global unowned removal
        // list if it is missing from it.
        if (buildableObject != null && buildableObject.IsMarkedForRemoval() && !WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(buildableObject))
        {
            WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(buildableObject);
        }

        if (targetables.Contains(targetable))
        {
            Structure targetableStructure = targetable as Structure;
            if (targetableStructure != null)
            {
                // The bar or storage entry is first removed from its collection. The zone's share
                // of taxes on its contents is then stored on the structure, and the owner gets a
                // seizure buff from those contents, mirroring the donation buff on add.
                if (targetableStructure.GetStructureBehavior() is BarStorageStructureBehavior && !(targetableStructure.GetStructureBehavior() as BarStorageStructureBehavior).IsCelebrationBar())
                {
                    barCollection.RemoveTargetable(targetable);
                    TransferTaxesFromZoneToStructure(targetableStructure);
                    if (tenure != null)
                    {
                        tenure.GetOwner().AddSeizureBuff(targetableStructure.GetInventory().GetExistingResourceContentAsList());
                    }
                }
                if (targetableStructure.GetStructureBehavior() is StructureBehavior.GroundStorageBehavior || targetableStructure.GetStructureBehavior() is StructureBehavior.StandardStorageBehavior)
                {
                    storageCollection.RemoveTargetable(targetable);
                    TransferTaxesFromZoneToStructure(targetableStructure);
                    if (tenure != null)
                    {
                        tenure.GetOwner().AddSeizureBuff(targetableStructure.GetInventory().GetExistingResourceContentAsList());
                    }
                }
                else if (targetableStructure.GetStructureBehavior() is StructureBehavior.KnackeryBehavior)
                {
                    this.knackeryBehaviors.Remove(targetableStructure.GetStructureBehavior() as StructureBehavior.KnackeryBehavior);
                }
                else if (targetableStructure.GetStructureBehavior() is StructureBehavior.BedBehavior)
                {
                    StructureBehavior.BedBehavior bedBehavior = targetableStructure.GetStructureBehavior() as StructureBehavior.BedBehavior;
                    this.bedBehaviors.Remove(bedBehavior);
                }
                else if (targetableStructure.GetStructureBehavior() is StructureBehavior.FishingNetBehavior)
                {
                    fishingNetCounter--;
                }
                else if (targetableStructure.GetStructureBehavior() is StructureBehavior.EggBedBehavior)
                {
                    this.eggBedBehaviors.Remove(targetableStructure.GetStructureBehavior() as StructureBehavior.EggBedBehavior);
                }
                else if (targetableStructure.GetStructureBehavior() is StructureBehavior.MineshaftBehavior)
                {
                    this.mineshafts.Remove(targetableStructure.GetStructureBehavior() as StructureBehavior.MineshaftBehavior);
                }
            }
            else
            {
                // Everything that is not a structure was put in the workstation collection on
                // register, so it is taken out there.
                this.workstationCollection.RemoveTargetable(targetable);
            }

            // Vandalism lists are cleaned for both structures and walls; removing an item a List
            // does not hold has no effect.
            Structure targetableStructureCasted = targetable as Structure;
            if (targetableStructureCasted != null)
            {
                VandalismType vandalismType = targetableStructureCasted.GetStructureAsset().vandalismType;
                if (vandalismType == VandalismType.Normal)
                {
                    vandalizeNormalTarget.Remove(targetableStructureCasted);
                }
                else if (vandalismType == VandalismType.Preferred)
                {
                    vandalizePreferredTarget.Remove(targetableStructureCasted);
                }
            }else
            {
                Wall targetableWall = targetable as Wall;
                if (targetableWall != null)
                {
                    vandalizeNormalTarget.Remove(targetableWall);
                }
            }

            if (targetable is Structure)
            {
                BuildManager.instance.structureRemovedFromZoneEvent.Invoke(targetable as Structure, this);
            }
            else if (targetable is Wall)
            {
                BuildManager.instance.WallRemovedFromZoneEvent.Invoke(targetable as Wall, this);
            }
            else if (targetable is Roof)
            {
                BuildManager.instance.roofRemovedFromZoneEvent.Invoke(targetable as Roof, this);
            }
            // The object is dropped from the list only now, after the events, so listeners still
            // see it there.
            targetables.Remove(targetable);
            zoneBehavior.TargetableRemovedFromZone(targetable);
            if (tenure != null)
            {
                tenure.GetOwner().RemoveAITargetableFromFamily(targetable, this);
            }
            IDeteriorable deteriorable = targetable as IDeteriorable;
            if(deteriorable != null)
            {
                if (deteriorable.Deteriorates())
                {
                    // Decrements the same tier slot that registration incremented, keeping the
                    // count for objects that deteriorate.
                    deterirableByBuildableTierCache[deteriorable.GetBuildableObjectAsset().GetBuildableTier()]--;
                }
            }
        }
        // Runs even when the object was not listed, letting a structure or blueprint on a released
        // tile look for the zone that should own it.
        Structure structureWithFallbackOwner = targetable as Structure;
        if (structureWithFallbackOwner != null)
        {
            structureWithFallbackOwner.TryAssignToOwningZone();
        }
        Blueprint blueprintWithFallback = targetable as Blueprint;
        if(blueprintWithFallback != null)
        {
            BlueprintManager.instance.blueprintRemovedFromZoneEvent.Invoke(blueprintWithFallback, this);
            blueprintWithFallback.TryAssignToOwningZone();
        }
    }

    #region Tax Management Functions

    /// <summary>
    /// When a tenant loses the zone, this reserves for it the kept resources stored in the zone's
    /// storage, which includes the bars, and records each reservation as a ground resource contract
    /// on the organization. An organization without members gets nothing.
    /// </summary>
    private void TransferLightValuables(ActiveOrganization activeOrganization)
    {
        //without members there is no space for resources
        if(activeOrganization.worldOrganization.GetMembers().Count == 0)
        {
            return;
        }

        // The organization's taxed amounts for the season are subtracted from its free space, so
        // room already set aside for taxes is not used.
        Dictionary<ResourceName, int> totalTaxedAmounts = activeOrganization.GetCurrentSeasonTotalTaxedCollection();
        IInventoryView destinationInventory = activeOrganization.inanimateInventoryCollection.GetInventory();
        List<ResourceName> keptResources = GameManager.instance.gameSettings.GetKeptResourcesAsKeyList();
        foreach (var target in storageCollection.GetTargets())
        {
            List<ResourceCostTuple> resourcesToReserve = new List<ResourceCostTuple>();
            Inventory targetInventory = (Inventory)target.GetInventory();
            foreach (var entry in targetInventory.GetExistingResourceContent())
            {
                if (keptResources.Contains(entry.Key))
                {
                    int targetFreeResource = entry.Value.GetFreeAmount();
                    int destinationFreeResource = destinationInventory.GetFreeResourceAmount(entry.Key);
                    int totalTaxedAmount;
                    totalTaxedAmounts.TryGetValue(entry.Key, out totalTaxedAmount);
                    // The amount reserved per resource is the smaller of what the storage has free
                    // and the destination's free amount minus the taxed amount. For example, 10
                    // free in storage, 8 free at the destination and 3 taxed gives min(10, 5) = 5.
                    // A result of 0 or below reserves nothing.
                    int availableAmount = Mathf.Min(targetFreeResource, destinationFreeResource - totalTaxedAmount);
                    if (availableAmount > 0)
                    {
                        resourcesToReserve.Add(new ResourceCostTuple(entry.Key, availableAmount));
                    }
                }
            }
            // Creates one ticket and one contract per storage target that had something to
            // reserve.
            if (resourcesToReserve.Count > 0)
            {
                ResourceTicket ticket = targetInventory.ReserveResources(resourcesToReserve, activeOrganization);

                GroundResourceContract contract = new GroundResourceContract()
                {
                    target = target,
                    ticket = ticket
                };

                activeOrganization.AddContract(contract);


            }
        }


    }

    /// <summary>
    /// When a tenant loses the zone, this works out how much of the current season's land and
    /// clergy taxes is held in the zone's storage and bars. It takes those amounts off the
    /// organization and books them into the zone's production tracker. It also moves tax gold the
    /// organization had to collect back to the zone.
    /// </summary>
    private void TransferTaxesFromFamilyToZone(ActiveOrganization activeOrganization)
    {
        Dictionary<ResourceName, int> taxesToPay = activeOrganization.GetCurrentTaxesToPay();
        List<ResourceCostTuple> taxesFromTaxedZone = activeOrganization.GetZoneLandTaxes();
        Dictionary<ResourceName, int> resourcesToMoveToZoneTaxToPay = new Dictionary<ResourceName, int>();
        Dictionary<ResourceName, int> resourcesToMoveForCurrentSeason = new Dictionary<ResourceName, int>();

        Dictionary<ResourceName, int> taxAccumulation = new Dictionary<ResourceName, int>();
        // Turns the organization's zone tax list into a per-resource dictionary so TryGetValue can
        // look up a total.
        Utils.AccumulateResourcesToDict(taxAccumulation, taxesFromTaxedZone);

        Dictionary<ResourceName, int> clergyTaxesToPay = activeOrganization.GetCurrentClergyTaxesToPay();
        List<ResourceCostTuple> clergyTaxesFromTaxedZone = activeOrganization.GetZoneClergyTaxes();
        Dictionary<ResourceName, int> resourcesToMoveToZoneClergyTaxToPay = new Dictionary<ResourceName, int>();
        Dictionary<ResourceName, int> resourcesToMoveForCurrentSeasonClergyTax = new Dictionary<ResourceName, int>();

        Dictionary<ResourceName, int> clergyTaxAccumulation = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(clergyTaxAccumulation, clergyTaxesFromTaxedZone);

        foreach (IAITargetable target in targetables)
        {
            if (target is Structure structure)
            {
                // Only standard or ground storage and non-celebration bars are counted; every
                // other structure, and every non-structure, is skipped.
                if (!(structure.GetStructureBehavior() is StructureBehavior.StandardStorageBehavior) && !(structure.GetStructureBehavior() is StructureBehavior.GroundStorageBehavior))
                {
                    if (!(structure.GetStructureBehavior() as BarStorageStructureBehavior is { } bar && !bar.IsCelebrationBar()))
                    {
                        continue;
                    }
                }

                foreach (var entry in structure.GetInventory().GetExistingResourceContent())
                {
                    int amount = entry.Value.GetAmount();
                    if (amount > 0)
                    {
                        int temp = amount;
                        //resources that we really have
                        int resourceValue;
                        taxesToPay.TryGetValue(entry.Key, out resourceValue);
                        int alreadyHas;
                        resourcesToMoveToZoneTaxToPay.TryGetValue(entry.Key, out alreadyHas);
                        int resourcesToMove = 0;
                        if (resourcesToMove > 0)
                        {
                            if (resourcesToMoveToZoneTaxToPay.ContainsKey(entry.Key))
                            {
                                resourcesToMoveToZoneTaxToPay[entry.Key] += resourcesToMove;
                            }
                            else
                            {
                                resourcesToMoveToZoneTaxToPay.Add(entry.Key, resourcesToMove);
                            }
                        }
                        temp -= resourcesToMove;
                        int resourceValueClergy;
                        clergyTaxesToPay.TryGetValue(entry.Key, out resourceValueClergy);
                        int alreadyHasClergy;
                        resourcesToMoveToZoneClergyTaxToPay.TryGetValue(entry.Key, out alreadyHasClergy);
                        int resourcesToMoveClergy = 0;
                        if (resourcesToMoveClergy > 0)
                        {
                            if (resourcesToMoveToZoneClergyTaxToPay.ContainsKey(entry.Key))
                            {
                                resourcesToMoveToZoneClergyTaxToPay[entry.Key] += resourcesToMoveClergy;
                            }
                            else
                            {
                                resourcesToMoveToZoneClergyTaxToPay.Add(entry.Key, resourcesToMoveClergy);
                            }
                        }
                        temp -= resourcesToMoveClergy;
                        int resourceValueCurrent;
                        taxAccumulation.TryGetValue(entry.Key, out resourceValueCurrent);
                        int otherAlreadyHas;
                        resourcesToMoveForCurrentSeason.TryGetValue(entry.Key, out otherAlreadyHas);
                        // Land tax for the season is claimed first from what remains, limited by
                        // the total still unclaimed for that resource across earlier structures.
                        // For example, 10 held here and a land total of 6, of which 2 were claimed
                        // from a previous structure, gives min(4, 10) = 4 and leaves 6.
                        int otherResorucesToMove = Mathf.Min(resourceValueCurrent - otherAlreadyHas, temp);
                        if (otherResorucesToMove > 0)
                        {
                            if (resourcesToMoveForCurrentSeason.ContainsKey(entry.Key))
                            {
                                resourcesToMoveForCurrentSeason[entry.Key] += otherResorucesToMove;
                            }
                            else
                            {
                                resourcesToMoveForCurrentSeason.Add(entry.Key, otherResorucesToMove);
                            }
                        }
                        temp -= otherResorucesToMove;
                        int resourceValueCurrentClergy;
                        clergyTaxAccumulation.TryGetValue(entry.Key, out resourceValueCurrentClergy);
                        int otherAlreadyHasClergy;
                        resourcesToMoveForCurrentSeasonClergyTax.TryGetValue(entry.Key, out otherAlreadyHasClergy);
                        // Clergy tax is then claimed from the rest in the same way. Continuing the
                        // example, a clergy total of 3 gives min(3, 6) = 3, leaving 3 units that
                        // count as neither tax.
                        int otherResorucesToMoveClergy = Mathf.Min(resourceValueCurrentClergy - otherAlreadyHasClergy, temp);
                        if (otherResorucesToMoveClergy > 0)
                        {
                            if (resourcesToMoveForCurrentSeasonClergyTax.ContainsKey(entry.Key))
                            {
                                resourcesToMoveForCurrentSeasonClergyTax[entry.Key] += otherResorucesToMoveClergy;
                            }
                            else
                            {
                                resourcesToMoveForCurrentSeasonClergyTax.Add(entry.Key, otherResorucesToMoveClergy);
                            }
                        }
                        temp -= otherResorucesToMoveClergy;
                    }
                }
            }
        }

        // Removals on the organization are tagged with the zone's pivot position.
        activeOrganization.RemoveResourcesFromCurrentPaidTaxes(resourcesToMoveToZoneTaxToPay, zonePivot);
        activeOrganization.RemoveResourcesFromCurrentSeasonTaxesAll(resourcesToMoveForCurrentSeason, zonePivot);
        activeOrganization.RemoveResourcesFromCurrentPaidClergyTaxes(resourcesToMoveToZoneClergyTaxToPay, zonePivot);
        activeOrganization.RemoveResourcesFromCurrentSeasonClergyTaxesAll(resourcesToMoveForCurrentSeasonClergyTax, zonePivot);


        // Only a production zone books these amounts into its tracker and its unassigned balances.
        ZoneBehaviors.IResourceProductionZone zoneBehavior = this.zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (zoneBehavior != null)
        {
            ZoneBehaviors.ZoneResourceProductionTracker tracker = zoneBehavior.GetProductionTracker();
            OnResourcesAddedToCurrentPaidTaxes(resourcesToMoveToZoneTaxToPay);
            OnResourcesAddedToCurrentSeasonTaxes(resourcesToMoveForCurrentSeason, tracker);
            OnResourcesAddedToCurrentPaidClergyTaxes(resourcesToMoveToZoneClergyTaxToPay);
            OnResourcesAddedToCurrentSeasonClergyTaxes(resourcesToMoveForCurrentSeasonClergyTax, tracker);
        }

        // If the organization has tax gold to collect and the zone has a season record, the
        // smaller of the latest record's gold to be received and that amount goes to the zone as
        // unassigned gold. For example, a record of 40 and an organization total of 25 gives 25.
        // The assignment replaces any earlier unassigned gold instead of adding to it.
        int goldTaxesToPay = activeOrganization.GetCurrentTaxeReturnsToCollect();
        if(goldTaxesToPay > 0 && seasonedTaxData.Count > 0)
        {
            int minReturnedTaxReceive = Mathf.Min(seasonedTaxData[seasonedTaxData.Count - 1].goldToBeReceived, goldTaxesToPay);
            if (minReturnedTaxReceive > 0)
            {
                this.unassignedGoldToPickUp = minReturnedTaxReceive;
                activeOrganization.RemoveGoldToPickup(minReturnedTaxReceive);
            }
        }
    }

    /// <summary>
    /// Passes the taxes and gold the zone held while unowned to a new tenant and clears them. For
    /// an exempt tenure nothing moves, and the balances stay on the zone.
    /// </summary>
    private void TransferTaxesFromZoneToFamily(ZoneTenure newZoneTenure)
    {
        ActiveOrganization activeOrganization = newZoneTenure.GetOwner();
        if (!newZoneTenure.IsExemptFromTaxation())
        {
            activeOrganization.OnResourcesAddedToCurrentPaidTaxes(unassignedTaxesToPay);
            activeOrganization.OnResourcesAddedToCurrentPaidClergyTaxes(unassignedClergyTaxesToPay);
            unassignedTaxesToPay.Clear();
            unassignedClergyTaxesToPay.Clear();
            activeOrganization.AddGoldToPickup(unassignedGoldToPickUp);
            unassignedGoldToPickUp = 0;
        }
        
    }

    /// <summary>
    /// Credits the tax amounts a storage structure brought with it. Only production zones handle
    /// this, and the structure's carried fields are cleared at the end of that branch.
    /// </summary>
    private void TransferTaxesFromStructureToZone(Structure structure)
    {
        ZoneBehaviors.IResourceProductionZone resourceBehavior = this.zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (resourceBehavior != null)
        {
            Dictionary<ResourceName, int> taxesToPay = structure.GetTempFrameMovedTaxedResourcesToPay();
            Dictionary<ResourceName, int> clergyTaxesToPay = structure.GetTempFrameMovedClergyTaxedResourcesToPay();
            ZoneBehaviors.ZoneResourceProductionTracker tracker = resourceBehavior.GetProductionTracker();
            if (taxesToPay != null && clergyTaxesToPay != null)
            {
                // Paid taxes go to a taxable owner, stay in the zone's unassigned balances when
                // there is no owner, and are not booked anywhere when the owner is exempt. The
                // AddResourceTaxes calls below still update the latest season record, and any
                // owner, in every one of these cases.
                if (tenure != null)
                {
                    ActiveOrganization activeOrganization = tenure.GetOwner();
                    if (!tenure.IsExemptFromTaxation())
                    {
                        activeOrganization.OnResourcesAddedToCurrentPaidTaxes(taxesToPay);
                        activeOrganization.OnResourcesAddedToCurrentPaidClergyTaxes(clergyTaxesToPay);
                    }
                }
                else
                {
                    OnResourcesAddedToCurrentPaidTaxes(taxesToPay);
                    OnResourcesAddedToCurrentPaidClergyTaxes(clergyTaxesToPay);
                }
                foreach (KeyValuePair<ResourceName, int> kvp in taxesToPay)
                {
                    AddResourceTaxes(kvp.Key, kvp.Value);
                }
                foreach (KeyValuePair<ResourceName, int> kvp in clergyTaxesToPay)
                {
                    AddResourceClergyTaxes(kvp.Key, kvp.Value);
                }
            }

            // Season-tax amounts go into this zone's production tracker, and only when both
            // dictionaries are present.
            Dictionary<ResourceName, int> taxesToTransfer = structure.GetTempFrameMovedTaxesForCurrentSeason();
            Dictionary<ResourceName, int> clergyTaxesToTransfer = structure.GetTempFrameMovedClergyTaxesForCurrentSeason();

            if (taxesToTransfer != null && clergyTaxesToTransfer != null)
            {
                OnResourcesAddedToCurrentSeasonTaxes(taxesToTransfer, tracker);
                OnResourcesAddedToCurrentSeasonClergyTaxes(clergyTaxesToTransfer, tracker);
            }

            structure.ClearMovedTaxedFields();
        }
    }

    /// <summary>
    /// Called when a storage structure leaves the zone. It computes how much of the structure's
    /// contents counts as this season's land and clergy taxes, and removes that amount from the
    /// owner or from the zone's tracker. It then stores the amounts on the structure with
    /// SetTempTransferResources.
    /// </summary>
    private void TransferTaxesFromZoneToStructure(Structure structure)
    {
        IInventoryView inventoryView = structure.GetInventory();
        Dictionary<ResourceName, int> currentTaxesToPay = new Dictionary<ResourceName, int>();
        Dictionary<ResourceName, int> currentSeasonTaxes = new Dictionary<ResourceName, int>();
        Dictionary<ResourceName, int> currentClergyTaxesToPay = new Dictionary<ResourceName, int>();
        Dictionary<ResourceName, int> currentClergySeasonTaxes = new Dictionary<ResourceName, int>();

        // With an owner, the limits come from the owner's per-zone tax lists; without one, they
        // come from this zone's production tracker. In both cases each resource fills land tax
        // first and clergy tax from what remains. For example, 8 held with a land limit of 5 and a
        // clergy limit of 6 gives 5 land and min(6, 3) = 3 clergy.
        if (tenure != null)
        {
            ActiveOrganization activeOrganization = tenure.GetOwner();
            Dictionary<ResourceName, int> taxedResources = activeOrganization.GetCurrentTaxesToPay();
            List<ResourceCostTuple> resourcesFromTaxedZone = activeOrganization.GetZoneLandTaxes();
            Dictionary<ResourceName, int> taxAccumulation = new Dictionary<ResourceName, int>();
            Dictionary<ResourceName, int> taxedClergyResources = activeOrganization.GetCurrentClergyTaxesToPay();
            List<ResourceCostTuple> clergyResourcesFromTaxedZone = activeOrganization.GetZoneClergyTaxes();
            Dictionary<ResourceName, int> clergyTaxAccumulation = new Dictionary<ResourceName, int>();

            Utils.AccumulateResourcesToDict(taxAccumulation, resourcesFromTaxedZone);
            Utils.AccumulateResourcesToDict(clergyTaxAccumulation, clergyResourcesFromTaxedZone);
            foreach (var entry in inventoryView.GetExistingResourceContent())
            {
                int amount = entry.Value.GetAmount();
                if (amount > 0)
                {
                    int temp = amount;
                    //resources that we really have
                    int resourceValue;
                    taxAccumulation.TryGetValue(entry.Key, out resourceValue);
                    // Each structure is capped against the full totals on its own; amounts claimed
                    // by other structures are not subtracted here.
                    int resourcesToMove = Mathf.Min(resourceValue, temp);
                    if (resourcesToMove > 0)
                    {
                        currentSeasonTaxes.Add(entry.Key, resourcesToMove);
                    }
                    temp -= resourcesToMove;
                    int resourceValueClergy;
                    clergyTaxAccumulation.TryGetValue(entry.Key, out resourceValueClergy);
                    int resourcesToMoveClergy = Mathf.Min(resourceValueClergy, temp);
                    if (resourcesToMoveClergy > 0)
                    {
                        currentClergySeasonTaxes.Add(entry.Key, resourcesToMoveClergy);
                    }
                    temp -= resourcesToMoveClergy;
                }
            }
            // Removals on the owner are tagged with the structure's own grid position rather than
            // the zone pivot.
            activeOrganization.RemoveResourcesFromCurrentSeasonTaxesAll(currentSeasonTaxes, structure.GetPosInGrid());
            activeOrganization.RemoveResourcesFromCurrentSeasonClergyTaxesAll(currentClergySeasonTaxes, structure.GetPosInGrid());
        }
        else
        {
            ZoneBehaviors.IResourceProductionZone producerBehavior = this.GetZoneBehaviour() as ZoneBehaviors.IResourceProductionZone;
            if (producerBehavior != null)
            {
                ZoneBehaviors.ZoneResourceProductionTracker tracker = producerBehavior.GetProductionTracker();
                Dictionary<ResourceName, int> landTaxedAmount = tracker.GetLandTaxedResourceDict();
                Dictionary<ResourceName, int> clergyTaxedAmount = tracker.GetClergyTaxedResourceDict();
                foreach (var entry in inventoryView.GetExistingResourceContent())
                {
                    int amount = entry.Value.GetAmount();
                    if (amount > 0)
                    {
                        int temp = amount;
                        int resourceValue;
                        landTaxedAmount.TryGetValue(entry.Key, out resourceValue);
                        int resourcesToMove = Mathf.Min(resourceValue, temp);
                        if (resourcesToMove > 0)
                        {
                            currentSeasonTaxes.Add(entry.Key, resourcesToMove);
                        }
                        temp -= resourcesToMove;
                        int clergyResourceValue;
                        clergyTaxedAmount.TryGetValue(entry.Key, out clergyResourceValue);
                        int clergyResourcesToMove = Mathf.Min(clergyResourceValue, temp);
                        if (clergyResourcesToMove > 0)
                        {
                            currentClergySeasonTaxes.Add(entry.Key, clergyResourcesToMove);
                        }
                    }
                }

                RemoveResourcesFromCurrentPaidTaxes(currentTaxesToPay);
                RemoveResourcesFromCurrentSeasonTaxes(currentSeasonTaxes, tracker);
                RemoveResourcesFromCurrentPaidClergyTaxes(currentClergyTaxesToPay);
                RemoveResourcesFromCurrentSeasonClergyTaxes(currentClergySeasonTaxes, tracker);
            }
        }

        // Also runs when the zone has neither an owner nor a production tracker, in which case
        // empty dictionaries are stored on the structure.
        structure.SetTempTransferResources(currentTaxesToPay, currentSeasonTaxes, currentClergyTaxesToPay, currentClergySeasonTaxes);
    }

    /// <summary>
    /// Subtracts amounts from the held taxes and mirrors each removal in the latest season record
    /// and the owner. A key is removed only when its result drops below zero: 5 minus 5 leaves a 0
    /// entry, while 5 minus 7 removes it. The indexer needs the key to exist already.
    /// </summary>
    private void RemoveResourcesFromCurrentPaidTaxes(Dictionary<ResourceName, int> taxesToRemoveFromToPay)
    {
        foreach (KeyValuePair<ResourceName, int> taxesToRemove in taxesToRemoveFromToPay)
        {
            unassignedTaxesToPay[taxesToRemove.Key] -= taxesToRemove.Value; 
            if(unassignedTaxesToPay[taxesToRemove.Key] < 0)
            {
                unassignedTaxesToPay.Remove(taxesToRemove.Key);
            }
            RemoveResourceTaxes(taxesToRemove.Key, taxesToRemove.Value);
        }
    }

    /// <summary>
    /// Clergy counterpart of the method above, with the same rules for zero and negative results.
    /// </summary>
    private void RemoveResourcesFromCurrentPaidClergyTaxes(Dictionary<ResourceName, int> taxesToRemoveFromToPay)
    {
        foreach (KeyValuePair<ResourceName, int> taxesToRemove in taxesToRemoveFromToPay)
        {
            unassignedClergyTaxesToPay[taxesToRemove.Key] -= taxesToRemove.Value;
            if (unassignedClergyTaxesToPay[taxesToRemove.Key] < 0)
            {
                unassignedClergyTaxesToPay.Remove(taxesToRemove.Key);
            }
            RemoveResourceClergyTaxes(taxesToRemove.Key, taxesToRemove.Value);
        }
    }

    private void RemoveResourcesFromCurrentSeasonTaxes(Dictionary<ResourceName, int> taxesToRemoveFromThisSeason, ZoneBehaviors.ZoneResourceProductionTracker tracker)
    {
        foreach (KeyValuePair<ResourceName, int> taxesToRemove in taxesToRemoveFromThisSeason)
        {
            tracker.RemoveTaxedAmount(taxesToRemove.Key, taxesToRemove.Value);
        }
    }

    private void RemoveResourcesFromCurrentSeasonClergyTaxes(Dictionary<ResourceName, int> taxesToRemoveFromThisSeason, ZoneBehaviors.ZoneResourceProductionTracker tracker)
    {
        foreach (KeyValuePair<ResourceName, int> taxesToRemove in taxesToRemoveFromThisSeason)
        {
            tracker.RemoveClergyTaxedAmount(taxesToRemove.Key, taxesToRemove.Value);
        }
    }

    /// <summary>
    /// Adds each amount to the held taxes, creating the entry when it is absent.
    /// </summary>
    private void OnResourcesAddedToCurrentPaidTaxes(Dictionary<ResourceName, int> taxesToAddToPay)
    {
        foreach (KeyValuePair<ResourceName, int> taxesToAdd in taxesToAddToPay)
        {
            if (unassignedTaxesToPay.ContainsKey(taxesToAdd.Key))
            {
                unassignedTaxesToPay[taxesToAdd.Key] += taxesToAdd.Value;
            }
            else
            {
                unassignedTaxesToPay.Add(taxesToAdd.Key, taxesToAdd.Value);
            }
            
        }
    }

    private void OnResourcesAddedToCurrentPaidClergyTaxes(Dictionary<ResourceName, int> taxesToAddToPay)
    {
        foreach (KeyValuePair<ResourceName, int> taxesToAdd in taxesToAddToPay)
        {
            if (unassignedClergyTaxesToPay.ContainsKey(taxesToAdd.Key))
            {
                unassignedClergyTaxesToPay[taxesToAdd.Key] += taxesToAdd.Value;
            }
            else
            {
                unassignedClergyTaxesToPay.Add(taxesToAdd.Key, taxesToAdd.Value);
            }
        }
    }

    /// <summary>
    /// Forwards each amount to the tracker's season tax totals.
    /// </summary>
    private void OnResourcesAddedToCurrentSeasonTaxes(Dictionary<ResourceName, int> taxesToAddToThisSeason, ZoneBehaviors.ZoneResourceProductionTracker tracker)
    {
        foreach (KeyValuePair<ResourceName, int> taxesToAdd in taxesToAddToThisSeason)
        {
            tracker.AddTaxedAmount(taxesToAdd.Key, taxesToAdd.Value);
        }
    }

    private void OnResourcesAddedToCurrentSeasonClergyTaxes(Dictionary<ResourceName, int> taxesToAddToThisSeason, ZoneBehaviors.ZoneResourceProductionTracker tracker)
    {
        foreach (KeyValuePair<ResourceName, int> taxesToAdd in taxesToAddToThisSeason)
        {
            tracker.AddClergyTaxedAmount(taxesToAdd.Key, taxesToAdd.Value);
        }
    }
    #endregion 

    /// <summary>
    /// Extends the zone. Tiles already in it are skipped; each new tile is marked on the map,
    /// painted, and has its objects registered in the same order as InitData. The icon position and
    /// world listeners are refreshed once at the end.
    /// </summary>
    public void AddZoneTiles(List<Vector3Int> tilesToAdd)
    {
        for (int i = 0; i < tilesToAdd.Count; i++)
        {
            if (!this.zoneTiles.Contains(tilesToAdd[i]))
            {
                this.zoneTiles.Add(tilesToAdd[i]);
                WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].zone = this;
                BuildManager.instance.zonesTilemap.SetTile(tilesToAdd[i], zoneType.zoneTile);

                BuildManager.instance.zonesBorderTilemap.SetTile(tilesToAdd[i], BuildManager.instance.zoneBorderTile);
                BuildManager.instance.zonesBorderTilemap.SetColor(tilesToAdd[i], zoneType.borderColor);

                AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].groundTargetable);

                if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].structure != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].structure);
                }
                if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].floor != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].floor);
                }
                if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].wall != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].wall);
                }
                if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].roof != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].roof);
                }

                if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].structureBlueprint != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].structureBlueprint);
                }
                if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].floorBlueprint != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].floorBlueprint);
                }
                if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].wallBlueprint != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].wallBlueprint);
                }
                if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].roofBlueprint != null)
                {
                    AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].roofBlueprint);
                }

                for (int j = 0; j < WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].decoration.Length; j++)
                {
                    if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].decoration[j] != null)
                    {
                        AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].decoration[j]);
                    }
                    if (WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].decorationBlueprint[j] != null)
                    {
                        AddIAITargetable(WorldManager.instance.mapData[tilesToAdd[i].x, tilesToAdd[i].y].decorationBlueprint[j]);
                    }
                }
            }
        }


        RefreshRendering();
        // The whole input list is reported, including tiles that were already part of the zone.
        WorldManager.instance.InvokeWorldHasChanged(tilesToAdd, "Zone tiles added");
    }

    /// <summary>
    /// Removes only the tiles that belong to the zone; if none remain afterwards, the zone deletes
    /// itself.
    /// </summary>
    public void RemoveZoneTiles(List<Vector3Int> tilesToRemove)
    {
        for (int i = 0; i < tilesToRemove.Count; i++)
        {
            if (zoneTiles.Contains(tilesToRemove[i]))
            {
                RemoveZoneTile(tilesToRemove[i]);
            }
        }
        RefreshRendering();
        // DeleteZone runs after RefreshRendering, which handles the empty tile list by zeroing the
        // pivot. It also runs before the world-change notice, so listeners are notified after the
        // zone has left the database.
        if (zoneTiles.Count == 0)
        {
            //remove zone
            DeleteZone();
        }
        WorldManager.instance.InvokeWorldHasChanged(tilesToRemove, "Zone tiles removed");
    }


    /// <summary>
    /// Splits the tiles into connected groups with an iterative depth-first search and returns one
    /// list per group. Neighbors are the tiles offset by the first four entries of
    /// Dictionaries.directions, and tiles reachable from each other through those offsets share a
    /// list. An empty zone gives an empty result. List lookups make the search quadratic in the
    /// tile count.
    /// </summary>
    public List<List<Vector3Int>> DFSSplitSearch()
    {
        Vector3Int currTile;
        List<Vector3Int> zoneTileStack = new List<Vector3Int>();
        List<List<Vector3Int>> motherZoneTileStack = new List<List<Vector3Int>>();
        List<Vector3Int> uncheckedZoneTiles = new List<Vector3Int>();
        foreach (Vector3Int zoneTile in zoneTiles)
        {
            uncheckedZoneTiles.Add(new Vector3Int(zoneTile.x, zoneTile.y, zoneTile.z));
        }
        // Each outer pass seeds the stack with the first unchecked tile and collects everything
        // reachable from it into one route.
        while (uncheckedZoneTiles.Count != 0)
        {
            List<Vector3Int> route = new List<Vector3Int>();
            zoneTileStack.Add(uncheckedZoneTiles[0]);
            while (zoneTileStack.Count != 0)
            {
                currTile = zoneTileStack[zoneTileStack.Count - 1];
                zoneTileStack.RemoveAt(zoneTileStack.Count - 1);
                // A tile can be pushed several times by different neighbors; the route check makes
                // the later pops do nothing.
                if (!route.Contains(currTile))
                {
                    route.Add(currTile);
                    uncheckedZoneTiles.Remove(currTile);
                    if (uncheckedZoneTiles.Count != 0)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Neighbors are built with z set to 0, so they match only tiles stored
                            // with z 0.
                            Vector3Int next = new Vector3Int(currTile.x + Dictionaries.directions[i, 0], currTile.y + Dictionaries.directions[i, 1], 0);
                            if (uncheckedZoneTiles.Contains(next))
                            {
                                zoneTileStack.Add(next);
                            }
                        }
                    }
                }
            }
            motherZoneTileStack.Add(route);
        }
        return motherZoneTileStack;
    }

    /// <summary>
    /// Returns the minimum and maximum tile coordinates. An empty zone returns int.MaxValue for the
    /// minimum and int.MinValue for the maximum, and RefreshRendering checks the count first so it
    /// never uses them.
    /// </summary>
    public (Vector2Int minBounds, Vector2Int maxBounds) GetBounds()
    {

        Vector2Int minBounds = new Vector2Int(int.MaxValue, int.MaxValue);
        Vector2Int maxBounds = new Vector2Int(int.MinValue, int.MinValue);
        for (int i = 0; i < zoneTiles.Count; i++)
        {
            if (zoneTiles[i].x < minBounds.x)
            {
                minBounds.x = zoneTiles[i].x;
            }
            if (zoneTiles[i].x > maxBounds.x)
            {
                maxBounds.x = zoneTiles[i].x;
            }
            if (zoneTiles[i].y < minBounds.y)
            {
                minBounds.y = zoneTiles[i].y;
            }
            if (zoneTiles[i].y > maxBounds.y)
            {
                maxBounds.y = zoneTiles[i].y;
            }
        }
        return (minBounds, maxBounds);
    }
    /// <summary>
    /// Finds the world-space center of the bounds, shifted by half a tile so the point sits at tile
    /// centers rather than corners. For example, min (2,3) and max (5,3) give x = 2 + 1.5 + 0.5 =
    /// 4.0 and y = 3 + 0 + 0.5 = 3.5. The z component is set to the same value as y.
    /// </summary>
    private Vector3 CalculateCenterPoint(Vector2Int minBounds, Vector2Int maxBounds)
    {
        return new Vector3(minBounds.x + (maxBounds.x - minBounds.x) / 2f + 0.5f, minBounds.y + (maxBounds.y - minBounds.y) / 2f + 0.5f, minBounds.y + (maxBounds.y - minBounds.y) / 2f + 0.5f);
    }

    /// <summary>
    /// Converts the world center to the cell that contains it.
    /// </summary>
    private void SetZonePivot(Vector3 worldCenter)
    {
        zonePivot = WorldManager.instance.WorldToCell(worldCenter);
    }
    /// <summary>
    /// Recomputes the pivot and places the icon at the center of the bounds when that point lies on
    /// this zone, otherwise at the zone tile nearest to it. It then reapplies the highlight colors
    /// and refreshes every tile.
    /// </summary>
    public void RefreshRendering()
    {
        if (zoneTiles.Count > 0)
        {
            var bounds = GetBounds();
            Vector2Int minBounds = bounds.minBounds;
            Vector2Int maxBounds = bounds.maxBounds;

            Vector3 worldCenter = CalculateCenterPoint(minBounds, maxBounds);
            SetZonePivot(worldCenter);

            bool isCenterPointInTheArea = true;

            // The four lookups cover every cell touching the center point. For x = 4.0 the offsets
            // give cells 3 and 4, while for x = 3.5 both give cell 3, since 3.999 truncates to 3.
            // Every such cell must belong to this zone for the center to count as inside.
            if (WorldManager.instance.mapData[(int)(worldCenter.x - 0.5f), (int)(worldCenter.y - 0.5f)].zone == null)
            {
                isCenterPointInTheArea = false;
            }
            else if (WorldManager.instance.mapData[(int)(worldCenter.x - 0.5f), (int)(worldCenter.y - 0.5f)].zone.GetID() != GetID())
            {
                isCenterPointInTheArea = false;
            }


            if (WorldManager.instance.mapData[(int)(worldCenter.x + 0.499f), (int)(worldCenter.y - 0.5f)].zone == null)
            {
                isCenterPointInTheArea = false;
            }
            else if (WorldManager.instance.mapData[(int)(worldCenter.x + 0.499f), (int)(worldCenter.y - 0.5f)].zone.GetID() != GetID())
            {
                isCenterPointInTheArea = false;
            }


            if (WorldManager.instance.mapData[(int)(worldCenter.x - 0.5f), (int)(worldCenter.y + 0.499f)].zone == null)
            {
                isCenterPointInTheArea = false;
            }
            else if (WorldManager.instance.mapData[(int)(worldCenter.x - 0.5f), (int)(worldCenter.y + 0.499f)].zone.GetID() != GetID())
            {
                isCenterPointInTheArea = false;
            }


            if (WorldManager.instance.mapData[(int)(worldCenter.x + 0.499f), (int)(worldCenter.y + 0.499f)].zone == null)
            {
                isCenterPointInTheArea = false;
            }
            else if (WorldManager.instance.mapData[(int)(worldCenter.x + 0.499f), (int)(worldCenter.y + 0.499f)].zone.GetID() != GetID())
            {
                isCenterPointInTheArea = false;
            }

            if (isCenterPointInTheArea)
            {
                zoneIconOverlay.transform.position = new Vector3(worldCenter.x, worldCenter.y, worldCenter.z);
            }
            else
            {
                // Fallback for shapes such as an L or a ring, whose bounds center falls outside
                // the zone. The tile with the smallest distance to the center wins, ties go to the
                // earlier tile because the comparison is strict, and the icon is placed at that
                // tile's center.
                Vector3Int centerPoint = zoneTiles[0];
                float distance = Vector3.Distance(worldCenter, zoneTiles[0]);
                //Find closes position with the centerpoint
                for (int i = 1; i < zoneTiles.Count; i++)
                {
                    float tempDst = Vector3.Distance(worldCenter, zoneTiles[i]);
                    if (tempDst < distance)
                    {
                        distance = tempDst;
                        centerPoint = zoneTiles[i];
                    }
                }
                zoneIconOverlay.transform.position = new Vector3(centerPoint.x + 0.5f, centerPoint.y + 0.5f, centerPoint.y + 0.5f);
            }
        }
        else
        {
            // An empty zone gets a zero pivot, and the icon is not moved.
            zonePivot = Vector3Int.zero;
        }

        ToggleHighlighted();
        for (int i = 0; i < zoneTiles.Count; i++)
        {
            BuildManager.instance.zonesTilemap.RefreshTile(new Vector3Int(zoneTiles[i].x, zoneTiles[i].y, 0));
        }
    }
    /// <summary>
    /// Stores both flags before repainting, and also refreshes the icon's edit button.
    /// </summary>
    public void ToggleSelected(bool selected, bool highlightBorder = false)
    {
        this.selected = selected;
        this.highlightBorder = highlightBorder;
        ToggleHighlighted();
        zoneIconOverlay.RefreshZoneEditButton();
    }
    public void ToggleCursorOn(bool value = true)
    {
        this.cursorOn = value;
        ToggleHighlighted();
    }
    /// <summary>
    /// Uses three looks. Idle tiles get 25% alpha with the type's border; hovered or selected tiles
    /// get 60% alpha with the type's border; hovered or selected tiles with highlightBorder get 50%
    /// alpha with a white border. The tile color comes from the type's tile asset with only the
    /// alpha changed.
    /// </summary>
    public void ToggleHighlighted()
    {

        if (!cursorOn && !selected)
        {
            Color color = zoneType.zoneTile.color;
            Color borderColor = zoneType.borderColor;
            color.a = 0.25f;
            for (int i = 0; i < zoneTiles.Count; i++)
            {
                BuildManager.instance.zonesTilemap.SetColor(new Vector3Int(zoneTiles[i].x, zoneTiles[i].y, 0), color);
                BuildManager.instance.zonesBorderTilemap.SetColor(new Vector3Int(zoneTiles[i].x, zoneTiles[i].y, 0), borderColor);
            }

        }
        else if ((cursorOn || selected) && !highlightBorder)
        {
            Color color = zoneType.zoneTile.color;
            Color borderColor = zoneType.borderColor;
            color.a = 0.6f;
            for (int i = 0; i < zoneTiles.Count; i++)
            {
                BuildManager.instance.zonesTilemap.SetColor(new Vector3Int(zoneTiles[i].x, zoneTiles[i].y, 0), color);
                BuildManager.instance.zonesBorderTilemap.SetColor(new Vector3Int(zoneTiles[i].x, zoneTiles[i].y, 0), borderColor);
            }

        }
        else if ((cursorOn || selected) && highlightBorder)
        {
            Color color = zoneType.zoneTile.color;
            Color borderColor = Color.white;
            color.a = 0.5f;
            for (int i = 0; i < zoneTiles.Count; i++)
            {
                BuildManager.instance.zonesTilemap.SetColor(new Vector3Int(zoneTiles[i].x, zoneTiles[i].y, 0), color);
                BuildManager.instance.zonesBorderTilemap.SetColor(new Vector3Int(zoneTiles[i].x, zoneTiles[i].y, 0), borderColor);
            }
        }
    }

    /// <summary>
    /// Appends the other zone's tiles and targetables to this one and points their map cells here.
    /// Cached collections, counters and events, and the other zone itself, are left as they are,
    /// and the method returns true on every call.
    /// </summary>
    public bool MergeRooms(Zone roomToMerge)
    {
        zoneTiles.AddRange(roomToMerge.zoneTiles);
        targetables.AddRange(roomToMerge.targetables);

        foreach (Vector3Int tile in roomToMerge.zoneTiles)
        {
            WorldManager.instance.mapData[tile.x, tile.y].zone = this;
        }

        return true;
    }

    /// <summary>
    /// Deletes the whole zone through the same per-tile removal that RemoveZoneTiles uses.
    /// </summary>
    public void RemoveAllZoneTiles()
    {
        // The copy is taken first because RemoveZoneTile shrinks zoneTiles, and it is used only
        // for the final world-change notice. The loop runs backwards so that each index stays
        // valid as entries are removed.
        List<Vector3Int> tilesToRemove = new List<Vector3Int>(zoneTiles);
        for (int i = zoneTiles.Count - 1; i >= 0; i--)
        {
            RemoveZoneTile(zoneTiles[i]);

        }
        RefreshRendering();
        DeleteZone();
        WorldManager.instance.InvokeWorldHasChanged(tilesToRemove, "Zone deleted");
    }

    /// <summary>
    /// Clears one tile: it unmarks the map cell, resets the tile and its border, and removes every
    /// object on it in the same order InitData adds them. Ownership checks inside
    /// RemoveIAITargetable decide which of those objects actually leave.
    /// </summary>
    private void RemoveZoneTile(Vector3Int zoneTile)
    {
        WorldManager.instance.mapData[zoneTile.x, zoneTile.y].zone = null;
        BuildManager.instance.zonesTilemap.SetTile(zoneTile, BuildManager.instance.defaultZoneTile);
        BuildManager.instance.zonesBorderTilemap.SetTile(zoneTile, null);
        zoneTiles.Remove(zoneTile);

        RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].groundTargetable);

        if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].structure != null)
        {
            RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].structure);
        }
        if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].floor != null)
        {
            RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].floor);
        }
        if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].wall != null)
        {
            RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].wall);
        }
        if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].roof != null)
        {
            RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].roof);
        }

        if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].structureBlueprint != null)
        {
            RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].structureBlueprint);
        }
        if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].floorBlueprint != null)
        {
            RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].floorBlueprint);
        }
        if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].wallBlueprint != null)
        {
            RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].wallBlueprint);
        }
        if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].roofBlueprint != null)
        {
            RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].roofBlueprint);
        }

        for (int i = 0; i < WorldManager.instance.mapData[zoneTile.x, zoneTile.y].decoration.Length; i++)
        {
            if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].decoration[i] != null)
            {
                RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].decoration[i]);
            }
            if (WorldManager.instance.mapData[zoneTile.x, zoneTile.y].decorationBlueprint[i] != null)
            {
                RemoveIAITargetable(WorldManager.instance.mapData[zoneTile.x, zoneTile.y].decorationBlueprint[i]);
            }
        }
    }

    /// <summary>
    /// Tears the zone down. It destroys the icon, unsubscribes from the day tick and the tracker,
    /// notifies listeners and the behavior, drops ownership, detaches the goals and the behavior,
    /// and removes the zone from the database.
    /// </summary>
    private void DeleteZone()
    {
        Object.Destroy(this.zoneIconOverlay.gameObject);

        GameManager.instance.onDayTick.RemoveListener(OnDayTick);
        BuildManager.instance.zoneRemovedEvent.Invoke(this);
        // The tenure is read before SetTenure(null) below clears it, so the tip fires only for
        // zones that were owned.
        if (GetZoneTenure() != null)
        {
            NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.ZoneRemoved);
        }
        ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (producerZone != null)
        {
            producerZone.GetProductionTracker().OnChangedEvent.RemoveListener(OnTrackerChanged);
        }
        zoneBehavior.OnZoneDeleted();

        if (zoneType.CanEnterFreely())
        {
            WorldManager.instance.zonesWithPublicStructures.Remove(this);
        }
        // Releasing the tenure here moves tax balances back through the normal SetTenure path
        // before the zone disappears.
        SetTenure(null);
        foreach (AIGoal aIGoal in zoneBehavior.GetZoneGoals())
        {
            aIGoal.SetZone(null);
        }
        zoneBehavior.SetParentZone(null);

        BuildManager.instance.zoneDB.RemoveFromDB(zoneID);

        TutorialSequenceManager.instance.TestBuildSequences();
        // Shows the missing-warehouse message when no warehouse zone remains after this removal.
        UIManager.instance.ToggleNoWarehouseMessage(BuildManager.instance.zoneDB.GetZonesByType(ZoneName.Warehouse).Count == 0);
    }

    public List<Vector3Int> GetZoneTiles()
    {
        return zoneTiles;
    }

    /// <summary>
    /// Returns the storage collection, which includes the bars but not the workstations.
    /// </summary>
    public IInventoryView GetInventory()
    {
        return storageCollection.GetInventory();
    }

    public Sprite GetInventoryIcon()
    {
        return zoneType.menuIcon;
    }

    public string GetInventoryOwnerName()
    {
        return zoneName;
    }

    /// <summary>
    /// Adds into today's consumption, which ClearDailyTrackers empties each day.
    /// </summary>
    public void OnResourcesConsumed(Dictionary<ResourceName, int> reservedResources)
    {
        Utils.AccumulateResourcesToDict(consumedResources, reservedResources);
    }

    public void OnResourcesTransacted(Dictionary<ResourceName, int> transactionAmount)
    {
        Utils.AccumulateResourcesToDict(transactedResources, transactionAmount);
    }

    /// <summary>
    /// Lists consumedResources as they currently stand, that is, what was consumed since the last
    /// daily clear.
    /// </summary>
    public List<ResourceCostTuple> GetYesterdayConsumption()
    {
        List<ResourceCostTuple> resourcesConsumedToday = new List<ResourceCostTuple>();
        foreach (System.Collections.Generic.KeyValuePair<ResourceName, int> kvp in consumedResources)
        {
            resourcesConsumedToday.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }
        return resourcesConsumedToday;
    }

    /// <summary>
    /// The production readers delegate to the production tracker and return an empty list for
    /// non-production zones.
    /// </summary>
    public List<ResourceCostTuple> GetYesterdayZoneNonTaxedProduction()
    {
        ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (producerZone != null)
        {
            return Utils.ToListWithZeroCheck(producerZone.GetProductionTracker().GetUntaxedDailyProducedResources());
        }
        return new List<ResourceCostTuple>();
    }

    public List<ResourceCostTuple> GetYesterdayZoneProduction()
    {
        ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (producerZone != null)
        {
            return Utils.ToListWithZeroCheck(producerZone.GetProductionTracker().GetDailyProducedResources());
        }
        return new List<ResourceCostTuple>();
    }

    public List<ResourceCostTuple> GetYesterdayZoneProductionStockMultiplied()
    {
        ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (producerZone != null)
        {
            return Utils.ToListWithZeroCheck(producerZone.GetProductionTracker().GetDailyProducedResources());
        }
        return new List<ResourceCostTuple>();
    }

    public List<ResourceCostTuple> GetYesterdayTransaction()
    {
        List<ResourceCostTuple> resourceTransactedToday = new List<ResourceCostTuple>();
        foreach (System.Collections.Generic.KeyValuePair<ResourceName, int> kvp in transactedResources)
        {
            resourceTransactedToday.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }
        return resourceTransactedToday;
    }

    /// <summary>
    /// Moves today's net consumption into the seasonal totals, then clears the daily dictionaries
    /// and the tracker's daily data. For example, 10 wheat consumed and 4 transacted adds 6, while
    /// 3 consumed and 5 transacted adds nothing. Transactions of resources that were never consumed
    /// are ignored.
    /// </summary>
    public void ClearDailyTrackers()
    {
        foreach (KeyValuePair<ResourceName,int> entry in consumedResources)
        {
            int consumedAmount = entry.Value;
            int transactedAmount;
            transactedResources.TryGetValue(entry.Key, out transactedAmount);
            int amount = consumedAmount - transactedAmount;
            if (amount > 0)
            {
                if (seasonalConsumedResources.ContainsKey(entry.Key))
                {
                    seasonalConsumedResources[entry.Key] += amount;
                }
                else
                {
                    seasonalConsumedResources.Add(entry.Key, amount);
                }
            }
        }
        transactedResources.Clear();
        consumedResources.Clear();
        ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (producerZone != null)
        {
            producerZone.GetProductionTracker().ClearDailyTrackers();
        }
    }

    /// <summary>
    /// Returns the tracker's taxed resources for production zones and an empty list otherwise;
    /// OnMarketUpdate subtracts their value.
    /// </summary>
    public List<ResourceCostTuple> GetZoneLandTaxedResources()
    {
        ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (producerZone != null)
        {
            return producerZone.GetProductionTracker().GetTaxedResources();
        }
        return new List<ResourceCostTuple>();
    }

    public List<ResourceCostTuple> GetZoneClergyTaxedResources()
    {
        ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (producerZone != null)
        {
            return producerZone.GetProductionTracker().GetClergyTaxedResources();
        }
        return new List<ResourceCostTuple>();
    }

    public List<ResourceCostTuple> GetZoneProducedResources()
    {
        ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
        if (producerZone != null)
        {
            return producerZone.GetProductionTracker().GetProducedResources();
        }
        return new List<ResourceCostTuple>();
    }

    /// <summary>
    /// Season consumption so far: the stored seasonal totals plus today's net amount. Today's
    /// entries are appended rather than merged, so one resource may appear twice.
    /// </summary>
    public List<ResourceCostTuple> GetZoneConsumedResources()
    {
        if (zoneBehavior is ZoneBehaviors.IResourceProductionZone)
        {
            List<ResourceCostTuple> resourcesConsumedThisSeason = Utils.ToList(seasonalConsumedResources);
            foreach (KeyValuePair<ResourceName, int> entry in consumedResources)
            {
                int consumedAmount = entry.Value;
                int transactedAmount;
                transactedResources.TryGetValue(entry.Key, out transactedAmount);
                int amount = consumedAmount - transactedAmount;
                if (amount > 0)
                {
                    resourcesConsumedThisSeason.Add(new ResourceCostTuple(entry.Key, amount));
                }
            }
            return resourcesConsumedThisSeason;
        }
        return new List<ResourceCostTuple>();
    }

    /// <summary>
    /// Zone value for the last day. It sums the wealth value of all targetables and subtracts the
    /// market value of taxed resources still in the tracker and of held land and clergy taxes. It
    /// then adds held gold and gold to be received and subtracts gold and clergy gold to pay,
    /// rounding each season float up. For example, targetables worth 500, 10 taxed units at price 3
    /// and 2.2 to be received give 500 - 30 + 3 = 473.
    /// </summary>
    public void OnMarketUpdate()
    {

        lastDayWealth = 0;
        foreach (IAITargetable target in targetables)
        {
            lastDayWealth += target.GetWealthValue();
        }
        foreach (ResourceCostTuple tuple in GetZoneLandTaxedResources())
        {
            lastDayWealth -= MarketManager.instance.GetMarketPrice(tuple.first) * tuple.second;
        }
        foreach (KeyValuePair<ResourceName, int> kvp in unassignedTaxesToPay)
        {
            lastDayWealth -= MarketManager.instance.GetMarketPrice(kvp.Key) * kvp.Value;
        }
        foreach (KeyValuePair<ResourceName, int> kvp in unassignedClergyTaxesToPay)
        {
            lastDayWealth -= MarketManager.instance.GetMarketPrice(kvp.Key) * kvp.Value;
        }
        lastDayWealth += unassignedGoldToPickUp;
        lastDayWealth += Mathf.CeilToInt(currentSeasonGoldToBeReceived);
        lastDayWealth -= Mathf.CeilToInt(currentSeasonGoldToPay);
        lastDayWealth -= Mathf.CeilToInt(currentSeasonClergyGoldToPay);
    }

    public int GetWealth()
    {
        return lastDayWealth;
    }

    /// <summary>
    /// Seasonal records are appended on day 0, so the last entry is the most recent.
    /// </summary>
    public SeasonedTaxData GetLatestSeasonedTaxData()
    {
        if (seasonedTaxData.Count == 0)
        {
            return null;
        }
        return seasonedTaxData[seasonedTaxData.Count - 1];
    }

    /// <summary>
    /// Linear search by year and season; returns null if none matches.
    /// </summary>
    public SeasonedTaxData GetSeasonedTaxData(uint year, SeasonName seasonName)
    {
        for (int i = 0; i < seasonedTaxData.Count; i++)
        {
            if (seasonedTaxData[i].year == year && seasonedTaxData[i].season == seasonName)
            {
                return seasonedTaxData[i];
            }
        }
        return null;
    }

    public int GetLatestSeasonTaxedRemainingAmount(ResourceName resourceName)
    {
        SeasonedTaxData seasonedTaxData = GetLatestSeasonedTaxData();
        if(seasonedTaxData == null)
        {
            return 0;
        }
        return seasonedTaxData.GetTaxedRemainingAmount(resourceName);
    }

    public int GetLatestSeasonClergyTaxedRemainingAmount(ResourceName resourceName)
    {
        SeasonedTaxData seasonedTaxData = GetLatestSeasonedTaxData();
        if (seasonedTaxData == null)
        {
            return 0;
        }
        return seasonedTaxData.GetClergyTaxedRemainingAmount(resourceName);
    }

    /// <summary>
    /// Dereferences the lookup result directly, so the year and season must have a record; the
    /// Latest variants return 0 instead.
    /// </summary>
    public int GetSeasonTaxedRemainingAmount(ResourceName resourceName, uint year, SeasonName seasonName)
    {

        return GetSeasonedTaxData(year, seasonName).GetTaxedRemainingAmount(resourceName);
    }

    public int GetLatestSeasonGoldReceiveRemainingAmount()
    {
        if(GetLatestSeasonedTaxData() == null)
        {
            return 0;
        }
        return GetLatestSeasonedTaxData().GetGoldReceiveRemainingAmount();
    }

    public int GetSeasonGoldReceiveRemainingAmount(uint year, SeasonName seasonName)
    {

        return GetSeasonedTaxData(year, seasonName).GetGoldReceiveRemainingAmount();
    }

    public void MarkResourceTaxed(ResourceName resourceName, int amount)
    {
        SeasonedTaxData seasonedTaxData = GetLatestSeasonedTaxData();
        if(seasonedTaxData == null)
        {
            return;
        }
        seasonedTaxData.MarkResourceTaxed(resourceName, amount);
    }

    public void MarkResourceClergyTaxed(ResourceName resourceName, int amount)
    {
        SeasonedTaxData seasonedTaxData = GetLatestSeasonedTaxData();
        if (seasonedTaxData == null)
        {
            return;
        }
        seasonedTaxData.MarkResourceClergyTaxed(resourceName, amount);
    }

    /// <summary>
    /// Marks the gold on the latest record and on the owner. It returns early when there is no
    /// record, but otherwise expects a tenure to exist.
    /// </summary>
    public void MarkGoldAsReceived(int amount)
    {
        if(GetLatestSeasonedTaxData() == null)
        {
            return;
        }
        GetLatestSeasonedTaxData().MarkGoldAsReceived(amount);
        this.tenure.GetOwner().MarkGoldAsReceived(amount);
    }

    /// <summary>
    /// These four methods change the latest season record and the owner, when present, by the same
    /// amount; either one may be missing independently.
    /// </summary>
    public void RemoveResourceTaxes(ResourceName resourceName, int amount)
    {
        if(GetLatestSeasonedTaxData() != null)
        {
            GetLatestSeasonedTaxData().RemoveResourceTaxes(resourceName, amount);
        }
        if (this.tenure != null)
        {
            this.tenure.GetOwner().RemoveResourceTaxes(resourceName, amount);
        }
    }

    public void RemoveResourceClergyTaxes(ResourceName resourceName, int amount)
    {
        if (GetLatestSeasonedTaxData() != null)
        {
            GetLatestSeasonedTaxData().RemoveResourceClergyTaxes(resourceName, amount);
        }
        if (this.tenure != null)
        {
            this.tenure.GetOwner().RemoveResourceClergyTaxes(resourceName, amount);
        }
    }

    public void AddResourceTaxes(ResourceName resourceName, int amount)
    {
        if(GetLatestSeasonedTaxData() != null)
        {
            GetLatestSeasonedTaxData().AddResourceTaxes(resourceName, amount);
        }
        if (this.tenure != null)
        {
            this.tenure.GetOwner().AddResourceTaxes(resourceName, amount);
        }
    }

    public void AddResourceClergyTaxes(ResourceName resourceName, int amount)
    {
        if (GetLatestSeasonedTaxData() != null)
        {
            GetLatestSeasonedTaxData().AddResourceClergyTaxes(resourceName, amount);
        }
        if (this.tenure != null)
        {
            this.tenure.GetOwner().AddResourceClergyTaxes(resourceName, amount);
        }
    }

    /// <summary>
    /// Clears the daily trackers, accrues tenure gold for taxable owners, and runs the season steps
    /// on days 0, 2 and 4.
    /// </summary>
    void OnDayTick(uint day, uint deltaDays)
    {
        ClearDailyTrackers();
        if(tenure != null && !tenure.IsExemptFromTaxation())
        {
            ZoneTenure.TenureType type = tenure.GetTenureType();
            // Under stewardry, the daily salary first pays down any gold owed, and the rest is
            // owed to the tenant. For example, a salary of 5 with 3 owed leaves 0 owed and adds 2
            // to be received.
            if (type == ZoneTenure.TenureType.stewardry)
            {
                float dailyGold = tenure.GetSewardryDailySalary();
                if(currentSeasonGoldToPay > 0)
                {
                    float extraCharge = Mathf.Min(dailyGold, currentSeasonGoldToPay);
                    currentSeasonGoldToPay -= extraCharge;
                    dailyGold -= extraCharge;
                }
                currentSeasonGoldToBeReceived += dailyGold;
            }else if(type == ZoneTenure.TenureType.feefarm)
            {
                // Under a fee farm, while any gold is owed, the daily fee is first offset against
                // gold to be received, and the rest is added to the gold owed. For example, a fee
                // of 4 with 1 to be received and some gold owed leaves 0 to be received and adds 3
                // owed. With nothing owed, the full fee is added. The clergy fee is added in full
                // each day.
                float dailyGold = tenure.GetFeefarmDailyFee();
                if(currentSeasonGoldToPay > 0)
                {
                    float tempGold = Mathf.Min(dailyGold, currentSeasonGoldToBeReceived);
                    currentSeasonGoldToBeReceived -= tempGold;
                    dailyGold -= tempGold;
                }
                currentSeasonGoldToPay += dailyGold;
                float clergyPortion = tenure.GetFeefarmClergyFee();
                currentSeasonClergyGoldToPay += clergyPortion;
            }
        }
        
        // Day 0 closes the previous season into a new record, then resets the season gold totals.
        if (day == 0)
        {
            // The record is labeled with the season before the current one, because it summarizes
            // the season that just ended.
            SeasonedTaxData newSeasonedTaxData = new SeasonedTaxData(Utils.GetPreviousSeasonTuple(WorldTime.GetWorldYearNumber(GameManager.instance.GetWorldTime()), GameManager.instance.GetCurrentSeasonName()));
            ZoneBehaviors.IResourceProductionZone producerZone = zoneBehavior as ZoneBehaviors.IResourceProductionZone;
            if (producerZone != null)
            {
                ZoneBehaviors.ZoneResourceProductionTracker tracker = producerZone.GetProductionTracker();
                // Tax amounts are copied only for taxable owned zones, with the received and
                // malicious counters starting at 0; production is copied for every production
                // zone.
                if(tenure != null &&  !tenure.IsExemptFromTaxation())
                {
                    foreach (ResourceCostTuple kvp in tracker.GetTaxedResources())
                    {
                        newSeasonedTaxData.landTaxedAmount.Add(kvp.first, kvp.second);
                        newSeasonedTaxData.landTaxedReceived.Add(kvp.first, 0);
                        newSeasonedTaxData.maliciousAmount.Add(kvp.first, 0);
                    }
                    foreach (ResourceCostTuple kvp in tracker.GetClergyTaxedResources())
                    {
                        newSeasonedTaxData.clergyTaxedAmount.Add(kvp.first, kvp.second);
                        newSeasonedTaxData.clergyTaxedReceived.Add(kvp.first, 0);
                    }
                }
                
                foreach (ResourceCostTuple kvp in tracker.GetProducedResources())
                {
                    newSeasonedTaxData.resourcesProduced.Add(kvp.first, kvp.second);
                }
                // The record takes the seasonal consumption dictionary object itself, and the
                // field then gets a new one, so later consumption does not change the record.
                newSeasonedTaxData.resourcesConsumed = seasonalConsumedResources;
                tracker.ClearTaxTrackers();
                seasonalConsumedResources = new Dictionary<ResourceName, int>();
            }
            // Gold totals enter the record as Money entries, rounded up, so 12.1 owed is recorded
            // as 13.
            if (tenure != null && !tenure.IsExemptFromTaxation())
            {
                newSeasonedTaxData.landTaxedAmount.Add(ResourceName.Money, Mathf.CeilToInt(currentSeasonGoldToPay));
                newSeasonedTaxData.landTaxedReceived.Add(ResourceName.Money, 0);
                newSeasonedTaxData.maliciousAmount.Add(ResourceName.Money, 0);
                newSeasonedTaxData.goldToBeReceived = Mathf.CeilToInt(currentSeasonGoldToBeReceived);

                newSeasonedTaxData.clergyTaxedAmount.Add(ResourceName.Money, Mathf.CeilToInt(currentSeasonClergyGoldToPay));
                newSeasonedTaxData.clergyTaxedReceived.Add(ResourceName.Money, 0);
            }
            // The three totals are reset for every zone, whether or not they were written into a
            // record.
            currentSeasonGoldToPay = 0f;
            currentSeasonClergyGoldToPay = 0f;
            currentSeasonGoldToBeReceived = 0f;
            seasonedTaxData.Add(newSeasonedTaxData);
        }else if(day == 2)//dont return things on day 0
        {
            if(seasonedTaxData.Count > 0)
            {
                int moneyToReceive = seasonedTaxData[seasonedTaxData.Count - 1].goldToBeReceived;
                if(moneyToReceive > 0)
                {
                    if(tenure != null)
                    {
                        if(!tenure.IsExemptFromTaxation())
                        {
                            tenure.GetOwner().AddGoldToPickup(moneyToReceive);
                        }
                    }
                    else
                    {
                        unassignedGoldToPickUp = moneyToReceive;
                    }
                    
                }
            }
            unassignedTaxesToPay.Clear();
            unassignedClergyTaxesToPay.Clear();

        }
        else if(day == 4)
        {
            // Day 4 drops any unassigned gold that was not collected.
            unassignedGoldToPickUp = 0;
        }
    }

    public HashSet<StructureName> GetSharedStructuresSet()
    {
        return sharedStructureSet;
    }

    public HashSet<DecorationName> GetSharedDecorationSet()
    {
        return sharedDecorationSet;
    }

    /// <summary>
    /// Sets each resource's flag to whether the list contains it, so resources left out become
    /// false; duplicates in the list have no extra effect.
    /// </summary>
    public void OverwriteStoragePrioritizedResources(List<ResourceName> zoneStoragePriorities)
    {
        HashSet<ResourceName> set = new HashSet<ResourceName>(zoneStoragePriorities);
        foreach (ResourceName resourceName in System.Enum.GetValues(typeof(ResourceName)))
        {
            storagePrioritizedResources[resourceName]= set.Contains(resourceName);
        }
    }

    /// <summary>
    /// Turns on priority for every resource the zone type consumes, plus its extra list. A
    /// consumption entry of CookingIngredient expands to every resource in every ingredient
    /// category instead of flagging itself.
    /// </summary>
    private void SetDefaultStoragePrioritizedResources()
    {
        foreach (ResourceDefinition resource in zoneType.resourceConsumption)
        {
            if (resource.resourceName == ResourceName.CookingIngredient)
            {
                foreach (CookingIngredient ingredient in System.Enum.GetValues(typeof(CookingIngredient)))
                {
                    foreach (ResourceName resourceName in EconomyManager.instance.GetResourceNamesOfIngredientCategory(ingredient))
                    {
                        storagePrioritizedResources[resourceName] = true;
                    }
                }
            }
            else
            {
                storagePrioritizedResources[resource.resourceName] = true;
            }
        }

        foreach (ResourceDefinition resourceDefinition in zoneType.extraStoragePrioritizedResources)
        {
            storagePrioritizedResources[resourceDefinition.resourceName] = true;
        }
    }

}
