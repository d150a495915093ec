/*
 * Holds the live state of one organization: its members, animals, owned zones, contracts,
 * inventories, market and tax bookkeeping, and the AI goals it pursues. The constructor allocates
 * every collection, fills the per-animal and per-tier dictionaries with one entry for each enum
 * value, links the inventory collections into nested aggregates, and subscribes to money spending
 * on the top aggregate. Several properties read through baseOrganization and worldOrganization, so
 * both must be assigned before Init, which builds the goal list from the organization's type and
 * owner, then sets up stock data and the AI orchestrator. Equality and hashing use only the id.
 */
using System;
using System.Collections.Generic;
using Debuffs;
using OdinSerializer;
using StructureBehavior;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, IDebuffModuleOwner<FamilyDebuffType>
{
    /// <summary>
    /// The equality operators, Equals and GetHashCode use only this value, so two distinct
    /// instances with the same id count as the same organization, including as a key in
    /// dictionaries keyed by ActiveOrganization.
    /// </summary>
    public int id;

    /// <summary>
    /// organizationType, familyProfession and organizationName read through this reference on each
    /// access, so it must be set before any of them, or Init, is used.
    /// </summary>
    public BaseOrganization baseOrganization;
    /// <summary>
    /// organizationOwner, familyMembers and headOfOrganization read through this reference each
    /// time they are accessed, so it must be set before they, or Init, are used.
    /// </summary>
    public WorldOrganization worldOrganization;
    
    public OrganizationType organizationType { get { return baseOrganization.GetOrganizationType(); } }

    public OrganizationOwner organizationOwner { get { return worldOrganization.GetOrganizationOwner(); } }

    /// <summary>
    /// GetNotificationPosition uses the first entry of this list when the organization has no head.
    /// </summary>
    private List<ActiveNPC> activeFamilyMembers;
    private Dictionary<AnimalName, List<ActiveAnimal>> activeAnimalMemberDict;

    public List<WorldNPC> familyMembers
    {
        get
        {
            return worldOrganization.GetMembers();
        }
    }

    /// <summary>
    /// IsInnFamily scans this list, and it returns false while the list is empty.
    /// </summary>
    private List<Zone> allOwnedZones;
    private Dictionary<ZoneName, List<Zone>> allOwnedZonesAsDict;

    public List<IAITargetable> nonZoneTargetables;

    public int forestFeedersCount;

    public Dictionary<AnimalName, List<Corpse>> animalCorpsesDict;
    public List<Corpse> npcCorpses;

    public NPCProfessionName familyProfession { get { return baseOrganization.GetAssociatedProfession(); } }

    /// <summary>
    /// Can be null; GetNotificationPosition and GetSelectableFromTarget both check for null before
    /// using it.
    /// </summary>
    public WorldNPC headOfOrganization
    {
        get
        {
            return worldOrganization.GetHeadOfOrganization();
        }
    }

    public List<AIGoal> familyGoals;

    private uint lastLowOnMoneyNotificationTimestamp = 0;

    private bool hasMoneyToSpendInInn = true;

    public Dictionary<ResourceName, int> totalyReceivedDonations;
    public Dictionary<ResourceName, int> totalyReceivedSeizures;

    private bool hasExecutedAfterLoadingFinished = false;

    public bool spawned;
    public uint adoptionDeliveryPassedHours;

    public uint lastTrashpileNotificationTimestamp;

    public string organizationName { get{ return baseOrganization.GetOrganizationName(); } }

    public int maxAllowedMoneyCarryAmount;

    /// <summary>
    /// Created in the constructor with this organization as its owner and returned as is by
    /// GetDebuffModule.
    /// </summary>
    public DebuffModule<FamilyDebuffType> debuffModule;

    public int leaveVillageTimer;
    public bool decidedToLeaveVillage;
    public bool requestToStayInvestigated;

    public Vector3Int entryPosition;

    public SeasonName supplySeason;
    public int supplyDay;
    public int supplyPassiveIncome;

    private List<GroundResourceContract> tempContractList = new List<GroundResourceContract>();
    private List<DeliveryContract> tempDeliveryContractList = new List<DeliveryContract>();
    private List<CollectionContract> tempCollectionContractList = new List<CollectionContract>();

    CriminalActName lastFamilyTargetedCriminalAct;
    BaseNPC lastFamilyTargetedCriminal;
    uint lastFamilyTargetCriminalActTimestamp;

    private List<IBuildableObject> objectsMarkedToBeRemoved;

    public Dictionary<BuildableTierName, AvailableBlueprintsModule> nonBuildableUnrequestedBlueprints;
    public Dictionary<BuildableTierName, AvailableBlueprintsModule> nonBuildableRequestedBlueprints;
    public Dictionary<BuildableTierName, AvailableBlueprintsModule> buildableBlueprints;
    private Dictionary<ActiveOrganization, int> tomorrowAccumulatedServiceFees;
    private Dictionary<ActiveOrganization, int> currentServiceFees;
    private Dictionary<Blueprint, int> allocatedServiceFees;

    /// <summary>
    /// The constructor nests the collections. inanimate holds trash and storage; all holds
    /// inanimate, npc and store; inanimateWithStore holds inanimate and store. A storage collection
    /// is therefore reached through inanimate, all and inanimateWithStore, while the bar collection
    /// is added to none of them.
    /// </summary>
    public FamilyInventoryCollection allInventoryCollection;
    public FamilyInventoryCollection inanimateInventoryCollection;
    public FamilyInventoryCollection inanimateWithStoreInventoryCollection;
    public FamilyInventoryCollection npcInventoryCollection;
    public FamilyInventoryCollection trashInventoryCollection;
    public FamilyInventoryCollection storageInventoryCollection;
    public FamilyInventoryCollection barInventoryCollection;
    public FamilyInventoryCollection storeInventoryCollection;

    public bool mealTargetsAreAutomated;
    public int excellentMealsTarget;
    public int goodMealsTarget;
    public int normalMealsTarget;
    public int simpleMealsTarget;
    public bool allowSupplementingMeals;

    public Dictionary<IAITargetable, GroundResourceContract> availableContracts;  // targetable is refund owner
    public Dictionary<ActiveOrganization, DeliveryContract> deliveryContracts;
    public Dictionary<ActiveOrganization, CollectionContract> collectionContracts;

    public OrganizationContractCreatedEvent organizationDeliveryContractsCreated;
    public OrganizationContractRemovedEvent organizationDeliveryContractsRemoved;

    public OnResourceChangeDictEvent contractAddedEvent;
    public OnResourceChangeDictEvent contractRemovedEvent;
    public OnResourceChangeDictEvent agentTicketAddedEvent;
    public OnResourceChangeDictEvent agentTicketRemovedEvent;

    public OnActiveOrganizationChange OnAllFamilyMembersRemoved;
    public OnActiveOrganizationChange OnCaravanStateChanged;
    
    public OnActiveOrganizationChange OnServiceFeeUpdated;
    public OnActiveOrganizationChange OnServiceDebtUpdated;

    private int tempLastSundayServiceAttendence;
    private List<float> previousSundayServiceAttendence = new List<float>();

    public CaravanFamilyState caravanFamilyState;
    private StoreBehavior caravanStore;
    private CaravanStorageBehavior caravanStorage;
    private int caravanDaysStayed;
    private int caravanDaysPurchasing;

    private OrganizationIntelligenceReport lastOrganizationIntelligenceReport;
    private int totalAvoidedCrimes;

    public List<ResourceCostTuple> buyPotionsList;
    public List<ResourceCostTuple> buyCommodityList;
    public List<ResourceCostTuple> buyMaterialsList;
    public List<ResourceCostTuple> buyDrinksList;

    public List<ConditionedPurchaseEquipment> buyEquipmentList = new List<ConditionedPurchaseEquipment>();

    public ConditionedPurchaseFood buyFoodInfo = new ConditionedPurchaseFood();
    public ConditionedPurchaseAnimalFood buyAnimalFoodInfo = new ConditionedPurchaseAnimalFood();

    public Dictionary<AnimalName, int> buyNormalAnimalMaleInfoBase;
    public Dictionary<AnimalName, int> buyNormalAnimalMaleInfo;
    public Dictionary<AnimalName, int> buyNormalAnimalFemaleInfoBase;
    public Dictionary<AnimalName, int> buyNormalAnimalFemaleInfo;

    public float buyButcherableAnimalOrCorpseSAUInfo;
    public float buyButcherableAnimalOrCorpseSAUInfoBase;

    public Dictionary<ResourceName, int> lastDayRemainingBuyDict;
    public Dictionary<ResourceName, int> remainingSellDict;
    public Dictionary<ResourceName, int> plannedPurchaseFromSellDict;

    public Dictionary<AnimalName, List<ActiveAnimal>> normalAnimalSellDict;
    public Dictionary<AnimalName, List<ActiveAnimal>> butcherAnimalSellDict;
    public Dictionary<AnimalName, List<Corpse>> corpseAnimalSellDict;

    public Dictionary<AnimalName, int> fixedCurrentDayNormalAnimalSellDict;
    public Dictionary<AnimalName, int> fixedCurrentDayButcherAnimalSellDict;
    public Dictionary<AnimalName, int> fixedCurrentDayCorpseAnimalSellDict;

    public Dictionary<ResourceName, int> allowedTaxedResourcesToSell;
    public Dictionary<ResourceName, int> remainingCurrentDaySellDict;
    public Dictionary<ResourceName, int> remainingLastDaySellDict;
    public Dictionary<ResourceName, int> fixedCurrentDaySellDict;
    public Dictionary<ResourceName, int> fixedLastDaySellDict;
    public Dictionary<ResourceName, int> currentDayPurchasedDict;
    public Dictionary<ResourceName, int> currentDayPurchasedAdhocDict;
    public Dictionary<ResourceName, int> lastDayPurchasedDict;
    public Dictionary<ResourceName, int> lastDayPurchasedAdhocDict;
    public Dictionary<ResourceName, int> currentDaySpentPerResourceDict;
    public Dictionary<ResourceName, int> lastDaySpentPerResourceDict;

    public Dictionary<ResourceName, int> nonZoneGoalTransactedResources;
    public Dictionary<ResourceName, int> nonZoneGoalConsumedResources;
    public Dictionary<ResourceName, int> nonZoneGoalSeasonalConsumedResources;
    public Dictionary<ResourceName, int> nonZoneGoalProducedResources;
    public Dictionary<ResourceName, int> nonZoneGoalSeasonalProducedResources;

    public bool openedStoreLastDay;
    private bool soldAnyLastDay = true;

    public UnityEvent onMarketUpdated = new UnityEvent();

    private Dictionary<(ZoneName, ResourceName, ResourceName), float> familyZoneProducedResourceDemand;

    private float butcheryStandardAnimalUnityDemand;

    /// <summary>
    /// A struct, so each element of familyStockData is a copy: changing a field on a value read
    /// from the list does not change the list until the modified value is written back.
    /// </summary>
    public struct FamilyStockData
    {
        public ZoneName producingZone;
        public ResourceName producedResource;
        public ResourceName sellResource;

        public int stockAmount;
        public int sellAmount;

        public float resourceModifier;
        public float utilityModifier;
        public float itemModifier;
        public float combinedModifier;

        public float finalPrice;

        public float currentMaxAmount;
        public float soldAmount;
    }

    /// <summary>
    /// Filled by InitFamilyStockData, which Init calls after the goals are rebuilt.
    /// </summary>
    public List<FamilyStockData> familyStockData;

    public FamilyStockData corpseStockData;

    public uint lastSellTimestamp;

    private uint lastRelativeStatusWorldTime;
    private float lastRelativeStatus;

    public Dictionary<ResourceName, int> taxesToPayThisSeason;
    public Dictionary<ResourceName, int> clergyTaxesToPayThisSeason;
    public int taxReturnsThisSeason;

    private List<SeasonedTaxData> seasonedTaxData;

    private Dictionary<(uint, SeasonName), SeasonFinanceData> seasonedFinanceData;
    private SeasonFinanceData currentSeasonFinanceData;

    private int totalLastDayMoney;
    private int totalLastLastDayMoney;

    private List<Corpse> loadedTargetableAnimalCorpsesToAdd = new List<Corpse>();
    private List<Corpse> loadedSellAnimalCorpsesToAdd = new List<Corpse>();

    public UnityEvent OnAnimalSellDictChanged = new UnityEvent();
    public UnityEvent OnAnimalCorpseSellDictChanged = new UnityEvent();
    public UnityEvent onTaxedResourcesAdded;
    public UnityEvent OnTrackerChangedEvent;

    public ActiveAnimalEvent onActiveAnimalAddedToOrganization;
    public ActiveAnimalEvent onActiveAnimalRemovedFromOrganization;
    public ActiveAnimalEvent onActiveAnimalHourUpdated;

    public CorpseEvent onAnimalCorpseAddedToOrganization;
    public CorpseEvent onAnimalCorpseRemovedFromOrganization;

    public OnActiveNPCChange onActiveMemberAdded = new OnActiveNPCChange();
    public OnActiveNPCChange onActiveMemberRemoved = new OnActiveNPCChange();
    public OnActiveNPCChange onActiveMemberFainted = new OnActiveNPCChange();
    public OnActiveNPCChange onActiveMemberUnfainted = new OnActiveNPCChange();

    /// <summary>
    /// Constructed with this organization in the constructor, but set up only when Init calls its
    /// Init.
    /// </summary>
    public OrganizationAIOrchestrator OrganizationAIOrchestrator;

    public List<LoadingSiteBehavior> loadingSites;

    /// <summary>
    /// Only allocates state. Nothing here reads baseOrganization or worldOrganization, so it can
    /// run before they are assigned, but Init cannot.
    /// </summary>
    public ActiveOrganization()
    {
        activeFamilyMembers = new List<ActiveNPC>();
        allOwnedZones = new List<Zone>();
        allOwnedZonesAsDict = new Dictionary<ZoneName, List<Zone>>();
        activeAnimalMemberDict = new Dictionary<AnimalName, List<ActiveAnimal>>();
        objectsMarkedToBeRemoved = new List<IBuildableObject>();
        nonZoneTargetables = new List<IAITargetable>();
        buyPotionsList = new List<ResourceCostTuple>();
        buyCommodityList = new List<ResourceCostTuple>();
        buyMaterialsList = new List<ResourceCostTuple>();
        buyDrinksList = new List<ResourceCostTuple>();
        remainingCurrentDaySellDict = new Dictionary<ResourceName, int>();
        allowedTaxedResourcesToSell = new Dictionary<ResourceName, int>();
        remainingSellDict = new Dictionary<ResourceName, int>();
        availableContracts = new Dictionary<IAITargetable, GroundResourceContract>();
        deliveryContracts = new Dictionary<ActiveOrganization, DeliveryContract>();
        collectionContracts = new Dictionary<ActiveOrganization, CollectionContract>();
        buyEquipmentList = new List<ConditionedPurchaseEquipment>();
        buyFoodInfo = new ConditionedPurchaseFood();
        buyAnimalFoodInfo = new ConditionedPurchaseAnimalFood();
        onMarketUpdated = new UnityEvent();
        contractAddedEvent = new OnResourceChangeDictEvent();
        contractRemovedEvent = new OnResourceChangeDictEvent();
        agentTicketAddedEvent = new OnResourceChangeDictEvent();
        agentTicketRemovedEvent = new OnResourceChangeDictEvent();
        seasonedFinanceData = new Dictionary<(uint, SeasonName), SeasonFinanceData>();
        currentSeasonFinanceData = new SeasonFinanceData();
        OnAnimalCorpseSellDictChanged = new UnityEvent();
        OnAnimalSellDictChanged = new UnityEvent();
        animalCorpsesDict = new Dictionary<AnimalName, List<Corpse>>();
        buyNormalAnimalMaleInfo = new Dictionary<AnimalName, int>();
        buyNormalAnimalMaleInfoBase = new Dictionary<AnimalName, int>();
        buyNormalAnimalFemaleInfo = new Dictionary<AnimalName, int>();
        buyNormalAnimalFemaleInfoBase = new Dictionary<AnimalName, int>();
        normalAnimalSellDict = new Dictionary<AnimalName, List<ActiveAnimal>>();
        butcherAnimalSellDict = new Dictionary<AnimalName, List<ActiveAnimal>>();
        corpseAnimalSellDict = new Dictionary<AnimalName, List<Corpse>>();
        fixedCurrentDayNormalAnimalSellDict = new Dictionary<AnimalName, int>();
        fixedCurrentDayButcherAnimalSellDict = new Dictionary<AnimalName, int>();
        fixedCurrentDayCorpseAnimalSellDict = new Dictionary<AnimalName, int>();
        totalyReceivedDonations = new Dictionary<ResourceName, int>();
        totalyReceivedSeizures = new Dictionary<ResourceName, int>();
        onTaxedResourcesAdded = new UnityEvent();
        lastDayRemainingBuyDict = new Dictionary<ResourceName, int>();
        onActiveMemberAdded = new OnActiveNPCChange();
        onActiveMemberRemoved = new OnActiveNPCChange();
        onActiveMemberFainted = new OnActiveNPCChange();
        onActiveMemberUnfainted = new OnActiveNPCChange();
        OrganizationAIOrchestrator = new OrganizationAIOrchestrator(this);
        plannedPurchaseFromSellDict = new Dictionary<ResourceName, int>();
        organizationDeliveryContractsCreated = new OrganizationContractCreatedEvent();
        organizationDeliveryContractsRemoved = new OrganizationContractRemovedEvent();

        // Gives every AnimalName a key in each per-animal dictionary, with an empty list or a zero
        // count, so later lookups by animal find an entry without first checking for the key.
        // Dictionary.Add throws on a duplicate key, which is why this runs once, on freshly
        // created dictionaries.
        foreach(AnimalName animal in System.Enum.GetValues(typeof(AnimalName)))
        {
            animalCorpsesDict.Add(animal, new List<Corpse>());
            buyNormalAnimalMaleInfo.Add(animal, 0);
            buyNormalAnimalMaleInfoBase.Add(animal, 0);
            buyNormalAnimalFemaleInfo.Add(animal, 0);
            buyNormalAnimalFemaleInfoBase.Add(animal, 0);
            normalAnimalSellDict.Add(animal, new List<ActiveAnimal>());
            butcherAnimalSellDict.Add(animal, new List<ActiveAnimal>());
            corpseAnimalSellDict.Add(animal, new List<Corpse>());
        }

        fixedCurrentDaySellDict = new Dictionary<ResourceName, int>();
        fixedLastDaySellDict = new Dictionary<ResourceName, int>();
        remainingLastDaySellDict = new Dictionary<ResourceName, int>();
        lastDayPurchasedDict = new Dictionary<ResourceName, int>();
        currentDayPurchasedDict = new Dictionary<ResourceName, int>();
        currentDayPurchasedAdhocDict = new Dictionary<ResourceName, int>();
        lastDayPurchasedAdhocDict = new Dictionary<ResourceName, int>();
        currentDaySpentPerResourceDict = new Dictionary<ResourceName, int>();
        lastDaySpentPerResourceDict = new Dictionary<ResourceName, int>();
        OnTrackerChangedEvent = new UnityEvent();

        onActiveAnimalAddedToOrganization = new ActiveAnimalEvent();
        onActiveAnimalRemovedFromOrganization = new ActiveAnimalEvent();
        onActiveAnimalHourUpdated = new ActiveAnimalEvent();

        onAnimalCorpseAddedToOrganization = new CorpseEvent();
        onAnimalCorpseRemovedFromOrganization = new CorpseEvent();

        nonZoneGoalTransactedResources = new Dictionary<ResourceName, int>();
        nonZoneGoalConsumedResources = new Dictionary<ResourceName, int>();
        nonZoneGoalSeasonalConsumedResources = new Dictionary<ResourceName, int>();
        nonZoneGoalProducedResources = new Dictionary<ResourceName, int>();
        nonZoneGoalSeasonalProducedResources = new Dictionary<ResourceName, int>();

        seasonedTaxData = new List<SeasonedTaxData>();

        taxesToPayThisSeason = new Dictionary<ResourceName, int>();
        clergyTaxesToPayThisSeason = new Dictionary<ResourceName, int>();

        debuffModule = new DebuffModule<FamilyDebuffType>(this);
        hasMoneyToSpendInInn = true;

        familyZoneProducedResourceDemand = new Dictionary<(ZoneName, ResourceName, ResourceName), float>();

        buildableBlueprints = new Dictionary<BuildableTierName, AvailableBlueprintsModule>();
        nonBuildableUnrequestedBlueprints = new Dictionary<BuildableTierName, AvailableBlueprintsModule>();
        nonBuildableRequestedBlueprints = new Dictionary<BuildableTierName, AvailableBlueprintsModule>();

        // Every BuildableTierName gets its own empty module in each of the three blueprint
        // dictionaries, so indexing by any tier finds an entry.
        foreach(BuildableTierName tierName in System.Enum.GetValues(typeof(BuildableTierName)))
        {
            buildableBlueprints.Add(tierName, new AvailableBlueprintsModule());
            nonBuildableUnrequestedBlueprints.Add(tierName, new AvailableBlueprintsModule());
            nonBuildableRequestedBlueprints.Add(tierName, new AvailableBlueprintsModule());
        }

        tomorrowAccumulatedServiceFees = new Dictionary<ActiveOrganization, int>();
        currentServiceFees = new Dictionary<ActiveOrganization, int>();
        allocatedServiceFees = new Dictionary<Blueprint, int>();

        lastLowOnMoneyNotificationTimestamp = 0;

        allInventoryCollection = new FamilyInventoryCollection(this);
        inanimateInventoryCollection = new FamilyInventoryCollection(this);
        inanimateWithStoreInventoryCollection = new FamilyInventoryCollection(this);
        npcInventoryCollection = new FamilyInventoryCollection(this);
        trashInventoryCollection = new FamilyInventoryCollection(this);
        storageInventoryCollection = new FamilyInventoryCollection(this);
        barInventoryCollection = new FamilyInventoryCollection(this);
        storeInventoryCollection = new FamilyInventoryCollection(this);

        // The children have to be created before they are added. A collection added here is then
        // part of every aggregate that in turn contains this one.
        inanimateInventoryCollection.AddCollection(trashInventoryCollection);
        inanimateInventoryCollection.AddCollection(storageInventoryCollection);

        // The inanimate collection already holds trash and storage, so adding it here also brings
        // those two into the top aggregate.
        allInventoryCollection.AddCollection(inanimateInventoryCollection);
        allInventoryCollection.AddCollection(npcInventoryCollection);
        allInventoryCollection.AddCollection(storeInventoryCollection);

        // Makes a view of the same inanimate and store collections as allInventoryCollection, but
        // without the NPC inventories.
        inanimateWithStoreInventoryCollection.AddCollection(inanimateInventoryCollection);
        inanimateWithStoreInventoryCollection.AddCollection(storeInventoryCollection);

        // Hooks money checks to the spent event of the top aggregate's inventory.
        // OnFamilyResourceSpent then filters for money.
        allInventoryCollection.GetInventory().GetOnResourcesSpentEvent().AddListener(OnFamilyResourceSpent);

        npcCorpses = new List<Corpse>();

        OnAllFamilyMembersRemoved = new OnActiveOrganizationChange();
        OnCaravanStateChanged = new OnActiveOrganizationChange();
        OnServiceFeeUpdated = new OnActiveOrganizationChange();
        OnServiceDebtUpdated = new OnActiveOrganizationChange();

        loadingSites = new List<LoadingSiteBehavior>();
    }

    /// <summary>
    /// The order matters. ResetFamilyGoals reads organizationType and organizationOwner through
    /// baseOrganization and worldOrganization. InitFamilyStockData runs next, and the orchestrator
    /// set up in the constructor is initialised last.
    /// </summary>
    public void Init()
    {
        ResetFamilyGoals();
        InitFamilyStockData();
        OrganizationAIOrchestrator.Init();
    }

    /// <summary>
    /// A noble family hosted in a villa uses the ruling organization's inanimate collection when
    /// supplementGuestInventory is true, which is the default. For example, a hosted noble family
    /// calling with no argument gets the ruling organization's trash and storage, while the same
    /// call with false, or from any other family, returns its own inanimateInventoryCollection.
    /// </summary>
    public FamilyInventoryCollection GetOrganizationInanimateCollection(bool supplementGuestInventory = true)
    {
        if(supplementGuestInventory && worldOrganization.IsNobleFamily() && worldOrganization.hostedInVilla != null)
        {
            return PlayerManager.instance.GetActiveRulingOrganization().inanimateInventoryCollection;
        }
        else
        {
            return inanimateInventoryCollection;
        }
    }

    public DebuffModule<FamilyDebuffType> GetDebuffModule()
    {
        return debuffModule;
    }

    public INotificationTarget GetNotificationTarget() { return this; }

    /// <summary>
    /// The position comes from the head if there is one, otherwise from the first active member,
    /// otherwise from entryPosition, so an organization with no head and no active members still
    /// has a position.
    /// </summary>
    public Vector3Int GetNotificationPosition() {
        if (headOfOrganization != null)
        {
            return headOfOrganization.GetNotificationPosition();
        }
        else if (activeFamilyMembers.Count > 0)
        {
            return activeFamilyMembers[0].GetNotificationPosition();
        }
        else
        {
            return entryPosition;
        }
    }

    /// <summary>
    /// Returns null when there is no head, so callers must handle an organization with nothing to
    /// select.
    /// </summary>
    public ISelectable GetSelectableFromTarget() { 
        if (headOfOrganization == null)
        {
            return null;
        }
        else
        {
            return headOfOrganization.GetSelectableFromTarget();
        }
    }



    /// <summary>
    /// Scans the targets of the store collection and returns the first Structure whose behavior is
    /// a StoreBehavior owned by this organization. Ownership is checked with the overloaded ==, so
    /// an organization with the same id also counts as the owner. Returns null if no target
    /// matches, including when the collection is empty.
    /// </summary>
    public StoreBehavior GetOwnedStorefront()
    {
        foreach (IAITargetable target in storeInventoryCollection.GetTargets())
        {
            Structure structure = target as Structure;
            if (structure != null)
            {
                StoreBehavior storeBehavior = structure.GetStructureBehavior() as StoreBehavior;
                if (storeBehavior != null)
                {
                    if (storeBehavior.GetOwningOrganization() == this)
                    {
                        return storeBehavior;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Only spending that includes money triggers the low-money check; spending other resources
    /// alone is ignored.
    /// </summary>
    public void OnFamilyResourceSpent(Dictionary<ResourceName, int> resourcesSpent)
    {
        if (resourcesSpent.ContainsKey(ResourceName.Money))
        {
            CheckAndNotifyLowOnMoney();
        }
    }

    /// <summary>
    /// Replaces the goal list with a new one each time instead of clearing the old one. The blocks
    /// below are separate ifs, not else-ifs, so one organization collects goals from several
    /// blocks. For example, a Caravan whose owner is Self gets the caravan goals,
    /// GRelocateAnimalLeaving, GLeaveMap and the trash and store goals, but none of the settler
    /// goals.
    /// </summary>
    public void ResetFamilyGoals()
    {
        familyGoals = new List<AIGoal>();

        // Caravan Family
            
        if (organizationType == OrganizationType.Caravan)
        {
            familyGoals.Add(new GOccupyStoreCaravan(this));
            familyGoals.Add(new GPurchaseResourcesBelowMarketValue(this));
            familyGoals.Add(new GPurchaseAnimalBelowMarketValue(this));
            familyGoals.Add(new GRelocateAnimal(null, this));
            familyGoals.Add(new GRelocateAnimalPrioritized(null, this));
        }
            
        // Resettlers and Caravans

        if (organizationOwner == OrganizationOwner.Self)
        {
            familyGoals.Add(new GRelocateAnimalLeaving(null, this));
        }

        // Demesne Family

        if (organizationType == OrganizationType.Demesne)
        {
            foreach (BuildableTierName tierName in System.Enum.GetValues(typeof(BuildableTierName)))
            {
                familyGoals.Add(new GPurchaseBuildServiceUnowned(this, tierName));
            }

            familyGoals.Add(new GBuildUnownedBlueprint(this, BuildableTierName.Default));
            familyGoals.Add(new GRemoveUnownedStructure(this));
        }

        // Local Settlers

        if (organizationOwner == OrganizationOwner.Settlement && organizationType != OrganizationType.Demesne)
        {
            familyGoals.Add(new GPurchaseAnimal(this));
            
            familyGoals.Add(new GPayTaxes(this));
            familyGoals.Add(new GPayClergyTaxes(this));
            familyGoals.Add(new GCollectTaxReturns(this));

            // Adds one GPurchaseResources goal for each ResourceType except Undefined, so a new
            // enum value gains a purchase goal automatically.
            foreach(ResourceType resourceType in System.Enum.GetValues(typeof(ResourceType)))
            {
                if(resourceType != ResourceType.Undefined)
                {
                    familyGoals.Add(new GPurchaseResources(this, resourceType));
                }
            }

            familyGoals.Add(new GPurchaseResourcesAnimalFood(this));
        }

        // Every organization that is not owned by Settlement gets a goal to leave the map.
        if (organizationOwner != OrganizationOwner.Settlement)
        {
            familyGoals.Add(new GLeaveMap(this));
        }

        // Settlers, Consolidated Entities

        if (organizationType != OrganizationType.NobleHouse)
        {
            familyGoals.Add(new GCollectTrash(this));
            familyGoals.Add(new GCollectWrongStoredResources(this));
            familyGoals.Add(new GRelocatePrioritizedResources(this));
            familyGoals.Add(new GEmptyStore(this));
            familyGoals.Add(new GCollectContractedResources(this));
        }

        // Settlers, Noble Houses

        if (organizationOwner == OrganizationOwner.Settlement || organizationType == OrganizationType.NobleHouse)
        {
            familyGoals.Add(new GRelocateFaintedFamilyMember(this));
            familyGoals.Add(new GManageHeatSourceNormal(this));
            familyGoals.Add(new GManageHeatSourceAtNight(this));
        }

        // Settlers
        if (organizationOwner == OrganizationOwner.Settlement)
        {
            // The same meal handler instance goes into both GPrepareMeals and GFinishCookMeal, so
            // the finishing goal works from the handler that is in the goal list.
            GPrepareMeals mealHandler = new GPrepareMeals(this);

            familyGoals.Add(new GOccupyStore(this));
            familyGoals.Add(new GBuryNPC(this));
            familyGoals.Add(new GCleanGravePersonal(this));
            familyGoals.Add(new GRemoveStructureNormal(this));
            familyGoals.Add(new GBuildBlueprintNormal(this, null, BuildableTierName.Default));
            familyGoals.Add(new GEmptyFinishedOven(this));
            familyGoals.Add(mealHandler);
            familyGoals.Add(new GFinishCookMeal(this, mealHandler));
            familyGoals.Add(new GStockOnFirewood(this));
            familyGoals.Add(new GStoreAnimalCorpse(this));
            familyGoals.Add(new GPayServiceFees(this));
            familyGoals.Add(new GRepairStructure(this));
            familyGoals.Add(new GRelocateWildAnimal(this));
            familyGoals.Add(new GScareAwayHerd(this));
            familyGoals.Add(new GHarvestFruits(this));

            // Materials and Workforces
            familyGoals.Add(new GPurchaseBuildService(this, BuildableTierName.Woodworking));
            familyGoals.Add(new GPurchaseBuildService(this, BuildableTierName.Architect));

            // Clergymen
            if (organizationType == OrganizationType.Clergy)
            {
                familyGoals.Add(new GRemoveStructureSecondaryClergy(this));
                familyGoals.Add(new GBuildBlueprintSecondaryClergy(this, null, BuildableTierName.Default));
            }
        }
    }

    /// <summary>
    /// ReferenceEquals handles the same instance and two nulls before any field access. The casts
    /// to object compare with null without calling this operator again, which would recurse. Two
    /// non-null instances are equal when their ids match.
    /// </summary>
    public static bool operator ==(ActiveOrganization a, ActiveOrganization b)
    {
        // If both are null, or both are same instance, return true.
        if (System.Object.ReferenceEquals(a, b))
        {
            return true;
        }

        // If one is null, but not both, return false.
        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }

        return a.id == b.id;
    }

    public static bool operator !=(ActiveOrganization a, ActiveOrganization b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Defers to the overloaded ==, so Equals, == and GetHashCode all agree on id-based identity. A
    /// null argument, or one that is not an ActiveOrganization, gives false.
    /// </summary>
    public override bool Equals(object b)
    {
        if (b == null)
        {
            return false;
        }
        // If parameter cannot be cast to ActiveOrganization return false:
        ActiveOrganization p = b as ActiveOrganization;
        if ((object)p == null)
        {
            return false;
        }

        // Return true if the fields match:
        return this == p;
    }

    /// <summary>
    /// Consistent with Equals, since equal organizations share an id. Changing id while the
    /// instance is a key in one of the ActiveOrganization-keyed dictionaries would leave that entry
    /// in the wrong bucket.
    /// </summary>
    public override int GetHashCode()
    {
        return id;
    }

    public bool IsRulingOrganization()
    {
        return worldOrganization.IsRulingOrganization();
    }

    /// <summary>
    /// Returns true as soon as any owned zone's asset is an Inn zone. An organization with no owned
    /// zones returns false.
    /// </summary>
    public bool IsInnFamily()
    {
        foreach(Zone zone in allOwnedZones)
        {
            if(zone.GetZoneAsset().zoneName == ZoneName.Inn) { return true; }
        }

        return false;
    }
}
