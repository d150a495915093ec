/*
 * Holds the live, on-map state of an NPC and ties its AIAgent to the world-level and base NPC data
 * and to its VisualNPC. The constructor creates needs, one zero entry per health condition and
 * back-dated bossing-around cooldowns. Loading runs in three steps. LoadSaveData restores plain
 * values. BindSaveData turns saved IDs back into objects, subscribes to the game's time ticks and
 * registers the NPC with NPCManager. AfterLoadingFinished runs once, places the NPC in the
 * interaction and all-NPC grids and rebuilds its animations; Serialize writes the same state back
 * and each step also calls the criminal, military and opposition hooks. Visual refresh maps riding
 * state, visual state, facing and walking to a clip set and an animation state, and an NPC can
 * never be reserved as a target.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
    #region General 
    /// <summary>
    /// Numeric ID returned by GetNumID and written to save data; the world NPC's id is saved
    /// separately as worldID.
    /// </summary>
    public int id;
    /// <summary>
    /// The agent driving this NPC; the parameterized constructor also points the agent's
    /// AIAgentType back at this object, so agent-side code can reach it.
    /// </summary>
    public AIAgent AIAgent;
    /// <summary>
    /// These properties forward to worldNPC, baseNPC or visualNPC on every read and cache nothing,
    /// so they always reflect current data but need those fields assigned first.
    /// </summary>
    public Dictionary<NPCProfessionName, NPCProfession> professions => this.worldNPC.professions;
    /// <summary>
    /// The rotation saved as npcRotation comes from this transform, which belongs to visualNPC,
    /// while visualsRotation comes from the animator's own transform.
    /// </summary>
    public Transform transform => this.visualNPC.transform;
    private ActiveOrganization activeOrganization => this.worldNPC.GetActiveOrganization();
    private WorldOrganization worldOrganization => this.worldNPC.GetWorldOrganization();
    public NPCAgeGroup ageGroup => this.baseNPC.ageGroup;
    private WorkGroup WorkGroup => this.worldNPC.GetAssignedWorkGroup();
    private Inventory inventory => this.worldNPC.inventory;
    private WorkGroupCategory WorkGroupCategory => this.baseNPC.GetWorkGroupCategory();

    /// <summary>
    /// Neither constructor assigns visualNPC, worldNPC or baseNPC; they must be set before the
    /// properties above, Serialize or any load step is used.
    /// </summary>
    public VisualNPC visualNPC;
    public WorldNPC worldNPC;
    public BaseNPC baseNPC;

    private bool useOutsideTemperature = true;
    private float demesnePayTargetDistance = 1f;
    /// <summary>
    /// Saved and restored as leavingMap.
    /// </summary>
    private bool isLeavingMap;
    /// <summary>
    /// Set on the first run of AfterLoadingFinished so that any later call returns immediately.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished;
    public bool marrigeRequestActive;
    private bool dragged;
    private bool attendedSundayService;
    private bool pickedUpMealsToday;
    private bool pickedUpMoneyToday;
    private uint lastNotReachedNotificationTimestamp;
    private uint lastHungerNotificationTimestamp;
    private uint lastTemperatureNotificationTimestamp;
    private float timePassed;
    /// <summary>
    /// The all-NPC grid cell this NPC was added to in AfterLoadingFinished, computed as its grid
    /// position divided by that grid's scale.
    /// </summary>
    private Vector3Int worldCellID;
    /// <summary>
    /// Written to save data as an int and cast back to ResourceName on load.
    /// </summary>
    public ResourceName carriedCookedResource;
    public int carriedCookedResourceAmount;
    /// <summary>
    /// Saved as the dragging agent's type ID and resolved back in BindSaveData only while dragged
    /// is true.
    /// </summary>
    private AIAgent draggingAgent;

    /// <summary>
    /// Pregnancy state; the father is saved by his BaseNPC numeric ID, or -1 when there is none,
    /// and looked up again in BindSaveData.
    /// </summary>
    public bool isPregnant;
    public BaseNPC nextChildFather;
    public uint hoursTillBirth;
    public bool isAdopting;
    public uint hoursTillAdoption;

    /// <summary>
    /// Random delay of 0 to 3599 seconds rolled in AfterLoadingFinished; Serialize does not write
    /// it, so every load rolls a new value.
    /// </summary>
    public uint secondsDelayedSleepStart;

    //Goals
    private StructureBehavior.BedBehavior ownedBed;
    /// <summary>
    /// innOwnedBed, like ownedBed and theatreOwnedChair, is saved as its structure's numeric ID
    /// with -1 for none and resolved back through the structure database.
    /// </summary>
    private StructureBehavior.BedBehavior innOwnedBed;
    private StructureBehavior.ChairBehavior theatreOwnedChair;
    public uint lastSeenTheatreTimestamp;
    public uint lastObservedArtTimestamp;
    /// <summary>
    /// Maps each observed art target to a timestamp; saved as two parallel lists of IDs and
    /// timestamps.
    /// </summary>
    public Dictionary<IAITargetable, uint> recentlyObservedArt;
    /// <summary>
    /// Created in the parameterized constructor and filled in BindSaveData from saved BaseNPC IDs;
    /// IDs that no longer resolve are left out.
    /// </summary>
    private List<BaseNPC> deceasedToVisit;
    
    //Visuals 
    private Vector3Int interactionCellID;
    /// <summary>
    /// Filled after load by CalculateBaseMoodAndHappiness.
    /// </summary>
    public float baseMood;
    public float baseHappiness;

    //Animations
    private NPCAnimStates currentAnimationState;
    /// <summary>
    /// Mounted animation state chosen in RefreshVisuals, passed to the ridden animal each refresh
    /// and saved as an int.
    /// </summary>
    private AnimalAnimStates currentAnimalAnimationState;
    /// <summary>
    /// Drives which directional state RefreshVisuals picks; saved as an int.
    /// </summary>
    private Utils.FacingDirection facingDirection;
    private bool isWalking;
    private bool isAnimating;

    //Visuals
    public Dictionary<string, SpritesheetAnimation> fullVisualsAnimations;
    /// <summary>
    /// Each dictionary is a clip set keyed by string; SetAnimationsByVisualState picks one by
    /// riding state and visual state.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> noHelmetAnimations;
    public Dictionary<string, SpritesheetAnimation> nakedAnimations;
    public Dictionary<string, SpritesheetAnimation> fullVisualsHorseFemaleAnimations;
    public Dictionary<string, SpritesheetAnimation> noHelmetHorseFemaleAnimations;
    public Dictionary<string, SpritesheetAnimation> fullVisualsHorseMaleAnimations;
    public Dictionary<string, SpritesheetAnimation> noHelmetHorseMaleAnimations;
    public Texture2D fullVisualTexture;
    public Texture2D noHelmetTexture;
    public Texture2D nakedTexture;
    public Texture2D fullVisualTextureFAnimal;
    public Texture2D noHelmetTextureFAnimal;
    public Texture2D fullVisualTextureMAnimal;
    public Texture2D noHelmetTextureMAnimal;
    private NPCVisualState npcVisualState;

    //Condition check
    private Dictionary<Debuffs.HealthConditionType, int> healthConditionToCheck;


    private const int eatPurchaseMealMaxWeight = 4;
    private const int purchaseMealWeight = 4;
    private const int collectPurchasedMealWeight = 2;

    /// <summary>
    /// This list is public and ordered, best meal first. mealOpposite holds the same meals in the
    /// order the opposite meal quality eaters eat them.
    /// </summary>
    public static readonly List<ResourceName> mealNormal = new List<ResourceName>()
    {
        ResourceName.ExcellentMeal,
        ResourceName.GoodMeal,
        ResourceName.NormalMeal,
        ResourceName.SimpleMeal
    };

    /// <summary>
    /// Same four meals as mealNormal, reordered so Normal and Simple come ahead of Good and
    /// Excellent.
    /// </summary>
    private static readonly List<ResourceName> mealOpposite = new List<ResourceName>()
    {
        ResourceName.NormalMeal,
        ResourceName.SimpleMeal,
        ResourceName.GoodMeal,
        ResourceName.ExcellentMeal
    };

    private static readonly List<ResourceName> nonMealResourcesPrioritized = new List<ResourceName>()
    {
        ResourceName.Fish,
        ResourceName.Carrot,
        ResourceName.Cabbage,
        ResourceName.Potato,
        ResourceName.Pumpkin,
        ResourceName.Leather,
        ResourceName.Wheat,
        ResourceName.Milk,
        ResourceName.Wood,
        ResourceName.Clay,
        ResourceName.Stone,
        ResourceName.Meat,
        ResourceName.IronOre
    };

    //Criminal
    private uint lastCriminalActTimestamp;
    private uint lastPrisonEnterTimestamp;
    private uint lastPrisonReleaseTimestamp;

    private CriminalActDefinition currentCriminalAct;
    private CriminalActName lastPrisonedCriminalAct;

    private CriminalActState criminalActState;

    /// <summary>
    /// Is the NPC Prisoner?
    /// </summary>
    private bool isPrisoner;

    /// <summary>
    /// Should the NPC notify the player about bench relocation?
    /// </summary>
    private bool notifyNextBenchRelocation;

    /// <summary>
    /// When true NPC is not allowed to execute family goals.
    /// </summary>
    private bool excludeFamilyGoalsByPrisoner;

    /// <summary>
    /// When true NPC is required to relocate to the jail bench.
    /// </summary>
    private bool requireJailBenchRelocation;
    private StructureBehavior.ChairBehavior jailBench;

    /// <summary>
    /// ActiveNPC which is leashing and arresting this prisoner, or null.
    /// </summary>
    private ActiveNPC priorityGuardLeasherAndArrester;

    /// <summary>
    /// How much a guard is allowed to leash this prisoner until reguard is required.
    /// </summary>
    private int priorityGuardLeasherMinutesLeft;

    /// <summary>
    /// Days left in sentence to be in jail.
    /// </summary>
    private int daysLeftInJail;

    /// <summary>
    /// Days spent in jail so far.
    /// </summary>
    private int daysSpentInJail;

    /// <summary>
    /// How many times was added to the prison system? In jail, sentenced.
    /// </summary>
    private int timesAddedToPrison;

    /// <summary>
    /// The amount paid to demesne as a form of 'taxes'. Collected by the player.
    /// </summary>
    private int demesnePaymentToCollect;

    /// <summary>
    /// The amount of demesne payment already done.
    /// </summary>
    private int demesnePaymentReceived;

    //Demesne
    /// <summary>
    /// Is the NPC inclined for opposition rather than supporting player demesne?
    /// </summary>
    private bool isInclinedForOpposition;

    /// <summary>
    /// When was the NPC last time found inclined for opposition joining?
    /// </summary>
    private uint lastInclnedForOppositionTimestamp;

    /// <summary>
    /// At which timestamp did the NPC join the opposition?
    /// </summary>
    private uint oppositionJoinTimestamp;

    //Opposition
    /// <summary>
    /// How long ago (timestamp) (0 = never) did the NPC drink alcohol last time?
    /// </summary>
    private uint lastDrinkAlcoholTimestamp;
    
    /// <summary>
    /// Saved and restored together with lastDrinkAlcoholTimestamp.
    /// </summary>
    private float drinkCooldownAlpha;

    /// <summary>
    /// How long ago (timestamp) was spended last time bossing around target someone?
    /// </summary>
    private uint lastBossingAroundTargetTimestamp;

    /// <summary>
    /// How long ago (timestamp) was spended last time bossing around someone?
    /// </summary>
    private uint lastBossingAroundPerformedTimestamp;

    /// <summary>
    /// Maximum active time spendable for an individual human before the other one tires down.
    /// </summary>
    private float timeSpentOnBossingAroundNPCSeconds;

    /// <summary>
    /// NPC which is being targeted for bossing around in particular. Can be null or one of the relationships. If null - then a random one is picked.
    /// </summary>
    private ActiveNPC bossAroundTargetNPC;

    //Stock
    /// <summary>
    /// List of equipment and priorities,
    /// i.e ordered list of item to progressively (as NPC purchases better items when available) store in NPCs personal stockpile.
    /// </summary>
    public List<EquipmentPriority> equipmentPriorities;

    /// <summary>
    /// Lookup dictionary for faster access.
    /// </summary>
    public Dictionary<EquipmentName, int> equipmentPrioritiesLookup;

    /// <summary>
    /// Data for UI.
    /// </summary>
    public List<EquipmentPriorityCollection> equipmentPurchaseAndPriorityData;

    /// <summary>
    /// Are equipment data dirty and in a need for refresh?
    /// </summary>
    private bool isEquipmentDataDirty;

    /// <summary>
    /// Parameterless constructor: creates no collections and links no agent, unlike the constructor
    /// below.
    /// </summary>
    public ActiveNPC() { }


    /// <summary>
    /// Collections are created here because the fields have no initializers. The parameterless
    /// constructor leaves them null.
    /// </summary>
    public ActiveNPC(AIAgent aiAgent)
    {
        this.AIAgent = aiAgent;
        aiAgent.AIAgentType = this;
        this.deceasedToVisit = new List<BaseNPC>();

        //Needs setup
        this.AIAgent.needs = new Dictionary<Needs.AgentNeedName, Needs.AgentNeed>();

        this.recentlyObservedArt = new Dictionary<IAITargetable, uint>();
        this.healthConditionToCheck = new Dictionary<Debuffs.HealthConditionType, int>();
        // Adds one entry with value 0 for every HealthConditionType value, so a lookup by any
        // condition finds a key.
        foreach (Debuffs.HealthConditionType conditionType in System.Enum.GetValues(typeof(Debuffs.HealthConditionType)))
        {
            this.healthConditionToCheck.Add(conditionType, 0);
        }

        // Back-dates the last target time by a random amount up to the full cooldown in seconds
        // (hours × 3600), so new NPCs start at different points inside the cooldown. With a 2-hour
        // cooldown the result lies between now − 7200 and now, truncated to whole seconds by the
        // uint cast.
        this.lastBossingAroundTargetTimestamp = GameManager.instance.GetWorldTime() - (uint)UnityEngine.Random.Range(0f, NPCManager.instance.relationshipData.bossingAroundTargetCooldownHours * 60u * 60u);
        // The perform timestamp is staggered the same way, using its own cooldown length.
        this.lastBossingAroundPerformedTimestamp = GameManager.instance.GetWorldTime() - (uint)UnityEngine.Random.Range(0f, NPCManager.instance.relationshipData.bossingAroundPerformCooldownHours * 60u * 60u);

        MarkDrankAlcohol();

        // Runs last, after the needs dictionary exists, because CreateAndValidateNeeds both reads
        // and fills it.
        this.CreateAndValidateNeeds();
    }



    #endregion

    #region Needs
    /// <summary>
    /// The fixed set of eleven needs an ActiveNPC should hold; CreateAndValidateNeeds treats it as
    /// the authority both at construction and after a load.
    /// </summary>
    private List<Needs.AgentNeedName> GetNPCNeedsList()
    {
        List<Needs.AgentNeedName> npcNeeds = new List<Needs.AgentNeedName>();

        npcNeeds.Add(Needs.AgentNeedName.Comfort);
        npcNeeds.Add(Needs.AgentNeedName.Eat);
        npcNeeds.Add(Needs.AgentNeedName.Procreate);
        npcNeeds.Add(Needs.AgentNeedName.Sleep);
        npcNeeds.Add(Needs.AgentNeedName.Social);
        npcNeeds.Add(Needs.AgentNeedName.StableTemperature);
        npcNeeds.Add(Needs.AgentNeedName.Beauty);
        npcNeeds.Add(Needs.AgentNeedName.SelfExpression);
        npcNeeds.Add(Needs.AgentNeedName.Status);
        npcNeeds.Add(Needs.AgentNeedName.PlayerReputation);
        npcNeeds.Add(Needs.AgentNeedName.FairPayment);

        return npcNeeds;
    }

    private void CreateAndValidateNeeds()
    {
        List<Needs.AgentNeedName> npcNeeds = GetNPCNeedsList();

        // Iterates over a copy of the keys, because removing from a Dictionary while enumerating
        // its live Keys throws InvalidOperationException. Needs held in the dictionary but absent
        // from the list are dropped.
        foreach (Needs.AgentNeedName needName in this.AIAgent.needs.Keys.ToList())
        {
            if (!npcNeeds.Contains(needName))
            {
                this.AIAgent.needs.Remove(needName);
            }
        }

        // Adds each listed need that is missing, for example when loaded data holds fewer needs;
        // needs already present keep their loaded state.
        foreach (Needs.AgentNeedName needName in npcNeeds)
        {
            if (!this.AIAgent.needs.ContainsKey(needName))
            {
                // The key is taken from need.GetName() rather than from needName, so the created
                // need's own name decides where it is stored.
                Needs.AgentNeed need = AIManager.instance.CreateAgentNeed(AgentType.NPC, needName, this.AIAgent);
                this.AIAgent.needs.Add(need.GetName(), need);
            }
        }
    }
    #endregion

    #region Save & Load
    /// <summary>
    /// Flattens runtime state into ActiveNPCSaveData; references to other objects become numeric or
    /// string IDs that BindSaveData turns back into objects.
    /// </summary>
    public ISerializableItem Serialize()
    {
        ActiveNPCSaveData npcSaveData = new ActiveNPCSaveData();
        // The agent's state is nested as its own record and is restored by AIAgent.LoadSaveData
        // and AIAgent.BindSaveData.
        npcSaveData.AIAgentSaveData = (AIAgentSaveData)this.AIAgent.Serialize();

        npcSaveData.id = this.id;
        npcSaveData.worldID = this.worldNPC.id;
        npcSaveData.currentAnimationState = (int)currentAnimationState;
        npcSaveData.currentAnimalAnimationState = (int)currentAnimalAnimationState;

        npcSaveData.isPregnant = isPregnant;
        npcSaveData.hoursTillBirth = hoursTillBirth;

        if (this.nextChildFather != null)
        {
            npcSaveData.nextChildFatherID = this.nextChildFather.GetNumID();
        }
        else
        {
            npcSaveData.nextChildFatherID = -1;
        }

        // The shadow's enabled state, the animator object's active flag and both rotations are
        // stored so LoadSaveData can put the pose back as it was.
        npcSaveData.shadowsOn = this.visualNPC.npcShadow.isActiveAndEnabled;
        npcSaveData.visualOn = this.visualNPC.npcAnimator.gameObject.activeSelf;
        npcSaveData.visualsRotation = this.visualNPC.npcAnimator.transform.rotation;
        npcSaveData.npcRotation = transform.rotation;
        npcSaveData.timePassed = this.timePassed;
        npcSaveData.facingDirection = (int)facingDirection;
        npcSaveData.isWalking = this.isWalking;

        npcSaveData.lastHourTimestampHungerNotification = this.lastHungerNotificationTimestamp;
        npcSaveData.lastTemperatureNotificationTimestamp = lastTemperatureNotificationTimestamp;
        npcSaveData.lastHourTimestampNotReachedNotification = lastNotReachedNotificationTimestamp;
        npcSaveData.leavingMap = isLeavingMap;

        npcSaveData.marrigeRequestActive = marrigeRequestActive;
        npcSaveData.lastSeenTheatreTimestamp = lastSeenTheatreTimestamp;
        npcSaveData.lastObservedArtTimestamp = lastObservedArtTimestamp;

        npcSaveData.carriedCookedResource = (int)carriedCookedResource;
        npcSaveData.carriedCookedResourceAmount = carriedCookedResourceAmount;

        npcSaveData.isAdopting = isAdopting;
        npcSaveData.hoursTillAdoption = hoursTillAdoption;

        npcSaveData.dragged = dragged;
        npcSaveData.pickedUpMealsToday = pickedUpMealsToday;
        npcSaveData.pickedUpMoneyToday = pickedUpMoneyToday;

        // With no dragging agent, draggingAgentID keeps the save record's default; BindSaveData
        // reads it only while dragged is true.
        if (draggingAgent != null)
        {
            npcSaveData.draggingAgentID = draggingAgent.AIAgentType.GetID();
        }

        npcSaveData.attendedSundayService = this.attendedSundayService;

        // Deceased NPCs are written as BaseNPC numeric IDs.
        npcSaveData.deceasedToVisit = new List<int>();
        foreach (BaseNPC deceased in this.deceasedToVisit)
        {
            npcSaveData.deceasedToVisit.Add(deceased.GetNumID());
        }

        // Bed and chair references are written as structure numeric IDs; BindSaveData only
        // resolves positive values, so -1 reads back as no structure.
        if (this.ownedBed != null)
        {
            npcSaveData.ownedBedStructureID = this.ownedBed.GetStructure().GetNumID();
        }
        else
        {
            npcSaveData.ownedBedStructureID = -1;
        }

        if (this.innOwnedBed != null)
        {
            npcSaveData.innOwnedBedStructureID = this.innOwnedBed.GetStructure().GetNumID();
        }
        else
        {
            npcSaveData.innOwnedBedStructureID = -1;
        }

        if (this.theatreOwnedChair != null)
        {
            npcSaveData.theatreOwnedChairID = this.theatreOwnedChair.GetStructure().GetNumID();
        }
        else
        {
            npcSaveData.theatreOwnedChairID = -1;
        }

        // The art dictionary is split into two lists with matching indexes: entry i of the ID list
        // belongs to entry i of the timestamp list, and BindSaveData relies on that pairing.
        npcSaveData.recentlyObservedArtIDs = new List<string>();
        npcSaveData.recentlyObservedArtTimestamp = new List<uint>();
        foreach (KeyValuePair<IAITargetable, uint> keyValuePair in this.recentlyObservedArt)
        {
            npcSaveData.recentlyObservedArtIDs.Add(keyValuePair.Key.GetID());
            npcSaveData.recentlyObservedArtTimestamp.Add(keyValuePair.Value);
        }

        // The criminal, military and opposition states go through their own hooks into separate
        // nested records; the military record is stored in the demesne field.
        npcSaveData.npcCriminalSaveData = OnSerializeCriminal();
        npcSaveData.npcDemesneSaveData = OnSerializeMilitary();
        npcSaveData.npcOppositionSaveData = OnSerializeOpposition();

        npcSaveData.lastBossingAroundTargetTimestamp = this.lastBossingAroundTargetTimestamp;
        npcSaveData.lastBossingAroundPerformedTimestamp = this.lastBossingAroundPerformedTimestamp;
        npcSaveData.timeSpentOnBossingAroundNPCSeconds = this.timeSpentOnBossingAroundNPCSeconds;
        // A missing boss-around target is written as 0, not -1.
        npcSaveData.bossAroundTargetNPCID = bossAroundTargetNPC?.GetNumID() ?? 0;

        npcSaveData.lastDrinkAlcoholTimestamp = this.lastDrinkAlcoholTimestamp;
        npcSaveData.drinkCooldownAlpha = this.drinkCooldownAlpha;

        return npcSaveData;
    }

    /// <summary>
    /// First load step: copies plain values only, while references to other objects (father,
    /// dragger, beds, chair, art, deceased) wait for BindSaveData. Its only yield is the final
    /// yield break, so one MoveNext runs it to completion.
    /// </summary>
    public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ActiveNPCSaveData npcSaveData = (ActiveNPCSaveData)saveData;
        // InitializeStateValues runs before any saved value is copied, so each saved field
        // assigned below overrides whatever it set.
        this.InitializeStateValues();

        // A single MoveNext runs the agent's loader only up to its first yield; no later step of
        // that enumerator is driven from here.
        this.AIAgent.LoadSaveData(npcSaveData.AIAgentSaveData).MoveNext();

        this.isPregnant = npcSaveData.isPregnant;
        this.hoursTillBirth = npcSaveData.hoursTillBirth;

        //Move npc shadows
        this.visualNPC.npcShadow.gameObject.SetActive(npcSaveData.shadowsOn);

        //Move npc visuals
        this.visualNPC.npcAnimator.gameObject.SetActive(npcSaveData.visualOn);
        this.visualNPC.npcAnimator.transform.rotation = npcSaveData.visualsRotation;

        //Rotate npc
        this.transform.rotation = npcSaveData.npcRotation;

        currentAnimationState = (NPCAnimStates)npcSaveData.currentAnimationState;
        // The animator state is selected by the enum member's name, passed as a string.
        visualNPC.npcAnimator.SetState(currentAnimationState.ToString());

        currentAnimalAnimationState = (AnimalAnimStates)npcSaveData.currentAnimalAnimationState;

        this.facingDirection = (Utils.FacingDirection)npcSaveData.facingDirection;
        this.isWalking = npcSaveData.isWalking;
        this.timePassed = npcSaveData.timePassed;

        this.lastHungerNotificationTimestamp = npcSaveData.lastHourTimestampHungerNotification;
        this.lastTemperatureNotificationTimestamp = npcSaveData.lastTemperatureNotificationTimestamp;
        this.lastNotReachedNotificationTimestamp = npcSaveData.lastHourTimestampNotReachedNotification;
        this.isLeavingMap = npcSaveData.leavingMap;

        this.lastSeenTheatreTimestamp = npcSaveData.lastSeenTheatreTimestamp;
        this.lastObservedArtTimestamp = npcSaveData.lastObservedArtTimestamp;

        this.pickedUpMealsToday = npcSaveData.pickedUpMealsToday;
        this.pickedUpMoneyToday = npcSaveData.pickedUpMoneyToday;

        this.marrigeRequestActive = npcSaveData.marrigeRequestActive;
        this.isAdopting = npcSaveData.isAdopting;
        this.hoursTillAdoption = npcSaveData.hoursTillAdoption;
        this.dragged = npcSaveData.dragged;
        this.carriedCookedResource = (ResourceName)npcSaveData.carriedCookedResource;
        this.carriedCookedResourceAmount = npcSaveData.carriedCookedResourceAmount;
        this.attendedSundayService = npcSaveData.attendedSundayService;

        // The subsystem loaders run after the shared fields of this class are restored.
        OnLoadSaveDataCriminal(npcSaveData.npcCriminalSaveData);
        OnLoadSaveDataMilitary(npcSaveData.npcDemesneSaveData);
        OnLoadSaveDataOpposition(npcSaveData.npcOppositionSaveData);

        this.lastBossingAroundTargetTimestamp = npcSaveData.lastBossingAroundTargetTimestamp;
        this.lastBossingAroundPerformedTimestamp = npcSaveData.lastBossingAroundPerformedTimestamp;
        this.timeSpentOnBossingAroundNPCSeconds = npcSaveData.timeSpentOnBossingAroundNPCSeconds;

        this.lastDrinkAlcoholTimestamp = npcSaveData.lastDrinkAlcoholTimestamp;
        this.drinkCooldownAlpha = npcSaveData.drinkCooldownAlpha;

        yield break;
    }

    /// <summary>
    /// Second load step: resolves saved IDs through the base NPC, active NPC, structure and
    /// targetable lookups, subscribes to the game's time ticks and adds the NPC to
    /// NPCManager.activeNPC.
    /// </summary>
    public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
    {
        ActiveNPCSaveData npcSaveData = (ActiveNPCSaveData)saveData;

        // Goals and activities are created before the agent binds its saved data, so they already
        // exist when the agent's bind step runs.
        this.CreateNewGoalsAndActivities();

        this.AIAgent.BindSaveData(npcSaveData.AIAgentSaveData).MoveNext();

        if (npcSaveData.nextChildFatherID != -1)
        {
            this.nextChildFather = NPCManager.instance.baseNPCDB.GetItemByID(npcSaveData.nextChildFatherID);
        }

        // The tick subscriptions are made here, so from this point the NPC receives late-minute,
        // minute, hour, morning-start and day ticks.
        GameManager.instance.onLateMinuteTick.AddListener(this.OnLateMinuteTick);
        GameManager.instance.onMinuteTick.AddListener(this.OnMinuteTick);
        GameManager.instance.onHourTick.AddListener(this.OnHourTick);

        NPCManager.instance.OnActiveOrganizationMemberRemoved.AddListener(this.OnActiveOrganizationMemberRemoved);

        GameManager.instance.onMorningStartTick.AddListener(OnMorningStartTick);
        GameManager.instance.onDayTick.AddListener(this.OnDayTick);

        NPCManager.instance.activeNPC.Add(this);

        // dragged stays true only when the saved ID resolves to a targetable that is also an
        // IAIAgentType. An unknown ID, a target that is not an agent, a null ID or a false dragged
        // flag all leave dragged false.
        if (this.dragged && npcSaveData.draggingAgentID != null)
        {
            IAITargetable targetable = Utils.GetTargetableByID(npcSaveData.draggingAgentID);
            if (targetable != null)
            {
                IAIAgentType agentType = targetable as IAIAgentType;
                if (agentType != null)
                {
                    this.draggingAgent = agentType.GetAgent();
                }
                else
                {
                    this.dragged = false;
                }
            }
            else
            {
                this.dragged = false;
            }
        }
        else
        {
            this.dragged = false;
        }

        // A null list is skipped, and IDs with no matching BaseNPC are dropped instead of adding
        // null.
        if(npcSaveData.deceasedToVisit != null)
        {
            foreach (int deceasedID in npcSaveData.deceasedToVisit)
            {
                BaseNPC deceased = NPCManager.instance.baseNPCDB.GetItemByID(deceasedID);
                if(deceased != null)
                {
                    this.deceasedToVisit.Add(deceased);
                }
            }
        }    

        // Only positive IDs are looked up, so the -1 written for none is ignored. The ?. and the
        // as-cast leave the field null when the structure is gone or its behavior is not a bed.
        if(npcSaveData.ownedBedStructureID > 0)
        {
            this.ownedBed = BuildManager.instance.structureDB.GetItemByID(npcSaveData.ownedBedStructureID)?.GetStructureBehavior() as StructureBehavior.BedBehavior;
        }

        if (npcSaveData.innOwnedBedStructureID > 0)
        {
            this.innOwnedBed = BuildManager.instance.structureDB.GetItemByID(npcSaveData.innOwnedBedStructureID)?.GetStructureBehavior() as StructureBehavior.BedBehavior;
        }

        if (npcSaveData.theatreOwnedChairID > 0)
        {
            this.theatreOwnedChair = BuildManager.instance.structureDB.GetItemByID(npcSaveData.theatreOwnedChairID)?.GetStructureBehavior() as StructureBehavior.ChairBehavior;
        }

        // Rebuilds the dictionary from the two lists by index. Example: IDs [A, B] with timestamps
        // [10, 20], where B no longer resolves, gives {A: 10}. Dictionary.Add throws if two saved
        // IDs resolve to the same targetable.
        if(npcSaveData.recentlyObservedArtIDs != null)
        {
            for (int i = 0; i < npcSaveData.recentlyObservedArtIDs.Count; i++)
            {
                IAITargetable targetable = Utils.GetTargetableByID(npcSaveData.recentlyObservedArtIDs[i]);
                if (targetable != null)
                {
                    this.recentlyObservedArt.Add(targetable, npcSaveData.recentlyObservedArtTimestamp[i]);
                }
            }
        }

        OnBindSaveDataCriminal(npcSaveData.npcCriminalSaveData);
        OnBindSaveDataMilitary(npcSaveData.npcDemesneSaveData);
        OnBindSaveDataOpposition(npcSaveData.npcOppositionSaveData);

        // The target is looked up in the active NPC database, unlike the father and deceased,
        // which use the base NPC database.
        bossAroundTargetNPC = NPCManager.instance.activeNPCDB.GetItemByID(npcSaveData.bossAroundTargetNPCID);

        yield break;
    }

    /// <summary>
    /// Third load step, guarded by hasExecutedAfterLoadingFinished so that a second call returns at
    /// once. Reconciles needs, places the NPC in the interaction and all-NPC grids and rebuilds
    /// animation state and visuals.
    /// </summary>
    public System.Collections.IEnumerator AfterLoadingFinished()
    {
        if (this.hasExecutedAfterLoadingFinished)
        {
            yield break;
        }
        this.hasExecutedAfterLoadingFinished = true;
        // Random.Range with int arguments excludes its upper bound, so the delay is 0 to 3599.
        this.secondsDelayedSleepStart = (uint)UnityEngine.Random.Range(0, 3600);

        this.worldNPC.AfterLoadingFinished().MoveNext();

        // IsAICompatible is read before the agent's own after-load step, and the branch below uses
        // that earlier value.
        bool occupiedBeforeLoad = this.AIAgent.IsAICompatible();
        this.AIAgent.AfterLoadingFinished().MoveNext();

        // Needs are checked again because loaded data may hold needs GetNPCNeedsList no longer
        // names, or lack ones it does.
        this.CreateAndValidateNeeds();

        this.CalculateBaseMoodAndHappiness();

        // When that earlier check was false, the NPC is reset to a neutral pose: facing down,
        // unrotated, with shadows on. Its Sleep need is switched on if it was off.
        if (!occupiedBeforeLoad)
        {
            this.SetFacingDirection(Utils.FacingDirection.R0_Down);
            this.RotateVisuals(Quaternion.Euler(0f, 0f, 0f));
            this.ToggleShadows(true);

            if(!this.AIAgent.needs[Needs.AgentNeedName.Sleep].IsActive())
            {
                this.AIAgent.ToggleNeed(Needs.AgentNeedName.Sleep, true);
            }
        }

        // Members of an active organization get that organization's targetables added to this
        // agent.
        if (this.GetActiveOrganization() != null)
        {
            this.GetActiveOrganization().AddAITargetablesToAgentType(this);
        }

        // Both inventory content changes and draggable changes on the agent call
        // TestCartOnInventoryChange.
        this.worldNPC.inventory.OnInventoryContentChange.AddListener(TestCartOnInventoryChange);
        this.AIAgent.OnDraggableChanged.AddListener(TestCartOnInventoryChange);

        //Visuals 
        this.interactionCellID = WorldManager.instance.worldGrid.WorldToCell(transform.position) / NPCManager.instance.relationshipData.npcRandomInderectInteractionDistance;
        // The interaction cell is the world grid cell divided component-wise by the interaction
        // distance, with integer truncation. With a distance of 10, cell (25, 13, 0) becomes (2,
        // 1, 0), so every NPC in the same 10 × 10 block shares an interaction cell.
        NPCManager.instance.AddNPCToInteractionGrid(this.interactionCellID, this);


        // The all-NPC grid uses the same division scheme with that grid's own scale.
        this.worldCellID = this.AIAgent.GetPosInGrid() / WorldManager.instance.allNPCGrid.GetScale();
        WorldManager.instance.allNPCGrid.AddToCell(this, worldCellID);

        // The clip set is applied first, then the animation state is reset, then visuals refresh,
        // so the state is chosen from clips that match the current riding and visual state.
        this.SetAnimationsByVisualState();
        this.ResetAnimationStateAndAnimations();
        this.RefreshVisuals();

        OnAfterLoadingFinishedCriminal();
        OnAfterLoadingFinishedMilitary();
        OnAfterLoadingFinishedOpposition();

        this.SetPersonaLightByDayNight();

        // A pending marriage request is issued again to the romance partner's active NPC.
        if (marrigeRequestActive)
        {
            RequestMarriage(this.worldNPC.GetRomance().activeNPC);
        }

        AIAgent.OnStartUp();

        // The HP checks run last, after needs, grids, visuals and subsystems are set up.
        AIAgent.TryFaintByHP();
        AIAgent.TryShutdownByHP();
    }

    #endregion

    #region Visuals
    public void ToggleVisuals(bool val)
    {
        this.visualNPC.npcAnimator.gameObject.SetActive(val);
    }

    /// <summary>
    /// Chooses the clip dictionary from the riding state and npcVisualState. The riding state is
    /// not riding, or riding a male or female mount, read from the mount's gender. Naked always
    /// uses nakedAnimations, riding or not, and a visual state outside the three cases leaves the
    /// current clips as they are.
    /// </summary>
    public void SetAnimationsByVisualState()
    {
        NPCRidingState ridingState = NPCRidingState.NotRiding;
        if (this.worldNPC.IsMounting())
        {
            if (this.worldNPC.GetMount().baseAnimal.gender == Gender.Female)
            {
                ridingState = NPCRidingState.RidingFemale;
            }
            else
            {
                ridingState = NPCRidingState.RidingMale;
            }
        }

        switch (ridingState)
        {
            case NPCRidingState.NotRiding:
                switch (npcVisualState)
                {
                    case NPCVisualState.Full:
                        this.visualNPC.SetAnimationClips(fullVisualsAnimations, 13);
                        break;
                    case NPCVisualState.NoHeadGear:
                        this.visualNPC.SetAnimationClips(noHelmetAnimations, 13);
                        break;
                    case NPCVisualState.Naked:
                        this.visualNPC.SetAnimationClips(nakedAnimations, 13);
                        break;
                    default:
                        break;
                }
                break;
            case NPCRidingState.RidingMale:
                // If either horse clip set for this mount gender is null, RefreshNPCVisuals is
                // called for the world NPC before the switch below reads those fields.
                if(fullVisualsHorseMaleAnimations == null || noHelmetHorseMaleAnimations == null)
                {
                    NPCManager.instance.RefreshNPCVisuals(this.worldNPC, true);
                }

                switch (npcVisualState)
                {
                    case NPCVisualState.Full:
                        this.visualNPC.SetAnimationClips(fullVisualsHorseMaleAnimations, 13);
                        break;
                    case NPCVisualState.NoHeadGear:
                        this.visualNPC.SetAnimationClips(noHelmetHorseMaleAnimations, 13);
                        break;
                    case NPCVisualState.Naked:
                        this.visualNPC.SetAnimationClips(nakedAnimations, 13);
                        break;
                    default:
                        break;
                }
                break;
            case NPCRidingState.RidingFemale:
                if (fullVisualsHorseFemaleAnimations == null || noHelmetHorseFemaleAnimations == null)
                {
                    NPCManager.instance.RefreshNPCVisuals(this.worldNPC, true);
                }

                switch (npcVisualState)
                {
                    case NPCVisualState.Full:
                        this.visualNPC.SetAnimationClips(fullVisualsHorseFemaleAnimations, 13);
                        break;
                    case NPCVisualState.NoHeadGear:
                        this.visualNPC.SetAnimationClips(noHelmetHorseFemaleAnimations, 13);
                        break;
                    case NPCVisualState.Naked:
                        this.visualNPC.SetAnimationClips(nakedAnimations, 13);
                        break;
                    default:
                        break;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets pose and animation state from the agent's state. A fainted NPC occupying no targetable
    /// stops walking, faces down, is rotated -45 degrees around Z and loses its shadow. A conscious
    /// NPC occupying none is set upright with shadows on, unless its plan step is a sleep or
    /// give-birth activity. An NPC occupying a targetable keeps its pose either way.
    /// </summary>
    public void RefreshVisuals()
    {
        // Playback speed follows the agent's final walking speed modifier.
        this.visualNPC.npcAnimator.SetAnimationSpeedControl(this.AIAgent.finalWalkingSpeedModifier);

        if (this.AIAgent.isFainted)
        {
            if (this.AIAgent.occupiedTargetable == null)
            {
                this.facingDirection = Utils.FacingDirection.R0_Down;
                this.isWalking = false;
                this.RotateVisuals(Quaternion.Euler(0f, 0f, -45f));
                this.ToggleShadows(false);
            }
        }
        else if(this.AIAgent.occupiedTargetable == null)
        {
            if (this.AIAgent.CAPlanStep == null || (!(this.AIAgent.CAPlanStep.activity is ACNPCSleep) && !(this.AIAgent.CAPlanStep.activity is ACNPCGiveBirth)))
            {
                this.ToggleShadows(true);
                this.RotateVisuals(Quaternion.Euler(0f, 0f, 0f));
            }
        }

        // Facing direction and the walking flag select one of eight states, walk or idle toward
        // front, right, back or left. Mounted NPCs use AnimalAnimStates and unmounted ones use
        // NPCAnimStates; an unlisted direction leaves the state unchanged.
        if(this.worldNPC.IsMounting())
        {
            if (this.isWalking)
            {
                switch (this.facingDirection)
                {
                    case Utils.FacingDirection.R0_Down:
                        this.UpdateAnimationState(AnimalAnimStates.WalkFront);
                        break;
                    case Utils.FacingDirection.R90_Right:
                        this.UpdateAnimationState(AnimalAnimStates.WalkRight);
                        break;
                    case Utils.FacingDirection.R180_Up:
                        this.UpdateAnimationState(AnimalAnimStates.WalkBack);
                        break;
                    case Utils.FacingDirection.R270_Left:
                        this.UpdateAnimationState(AnimalAnimStates.WalkLeft);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (this.facingDirection)
                {
                    case Utils.FacingDirection.R0_Down:
                        this.UpdateAnimationState(AnimalAnimStates.IdleFront);
                        break;
                    case Utils.FacingDirection.R90_Right:
                        this.UpdateAnimationState(AnimalAnimStates.IdleRight);
                        break;
                    case Utils.FacingDirection.R180_Up:
                        this.UpdateAnimationState(AnimalAnimStates.IdleBack);
                        break;
                    case Utils.FacingDirection.R270_Left:
                        this.UpdateAnimationState(AnimalAnimStates.IdleLeft);
                        break;
                    default:
                        break;
                }
            }

            // When the mount has an active animal, it receives the rider's facing, animal state,
            // current key frame, frame timer, grid position and world position, keeping its
            // animation aligned with the rider's frame.
            WorldAnimal mount = this.worldNPC.GetMount();
            if (mount.HasActiveAnimal())
            {
                mount.activeAnimal.UpdateVisualsByMounted(this.facingDirection, this.currentAnimalAnimationState, this.visualNPC.npcAnimator.GetCurrentKeyFrame(), this.visualNPC.npcAnimator.GetCurrentFrameTimeCounter(), this.AIAgent.GetPosInGrid(), this.visualNPC.transform.position);
            }
        }
        else
        {
            if (this.isWalking)
            {
                switch (this.facingDirection)
                {
                    case Utils.FacingDirection.R0_Down:
                        this.UpdateAnimationState(NPCAnimStates.WalkFront);
                        break;
                    case Utils.FacingDirection.R90_Right:
                        this.UpdateAnimationState(NPCAnimStates.WalkRight);
                        break;
                    case Utils.FacingDirection.R180_Up:
                        this.UpdateAnimationState(NPCAnimStates.WalkBack);
                        break;
                    case Utils.FacingDirection.R270_Left:
                        this.UpdateAnimationState(NPCAnimStates.WalkLeft);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (this.facingDirection)
                {
                    case Utils.FacingDirection.R0_Down:
                        this.UpdateAnimationState(NPCAnimStates.IdleFront);
                        break;
                    case Utils.FacingDirection.R90_Right:
                        this.UpdateAnimationState(NPCAnimStates.IdleRight);
                        break;
                    case Utils.FacingDirection.R180_Up:
                        this.UpdateAnimationState(NPCAnimStates.IdleBack);
                        break;
                    case Utils.FacingDirection.R270_Left:
                        this.UpdateAnimationState(NPCAnimStates.IdleLeft);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Reads the clips from the animator itself rather than from any of the stored dictionaries.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> GetAnimations()
    {
        return this.visualNPC.npcAnimator.GetAnimationClips();
    }
    #endregion

    #region Target
    public AIAgent GetAgent()
    {
        return this.AIAgent;
    }

    public string GetTargetableDisplayName()
    {
        return this.baseNPC.GetFullName();
    }

    public string GetAgentName()
    {
        return this.baseNPC.GetFullName();
    }

    #endregion

    #region Access Points
    public bool IsPregnantOrAdopting()
    {
        return this.isPregnant || this.isAdopting;
    }

    /// <summary>
    /// Access points are the valid cells around this NPC's grid position, ordered by
    /// SortGridObjectsByDistanceToTarget relative to targetPos.
    /// </summary>
    public List<AccessPoint> GetAccessPoints(Vector3Int targetPos, AIAgent aiAgent)
    {
        List<IGridObject> surroundingNPCgridObjects = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(GridObjectUtils.GetSurroundingPositions(this.GetPosInGrid(), false, true)), true);
        surroundingNPCgridObjects = GridObjectUtils.SortGridObjectsByDistanceToTarget(surroundingNPCgridObjects, targetPos, 0f);

        List<AccessPoint> accessPointList = new List<AccessPoint>();
        for (int i = 0; i < surroundingNPCgridObjects.Count; i++)
        {
            Vector3Int objectPos = surroundingNPCgridObjects[i].GetPosInGrid();
            // Each position is mapped to the accessPoint stored in mapData for that cell, keeping
            // the sorted order.
            accessPointList.Add(WorldManager.instance.mapData[objectPos.x, objectPos.y].accessPoint);
        }

        return accessPointList;
    }

    /// <summary>
    /// Holds a single entry, the agent's current grid position.
    /// </summary>
    public List<Vector3Int> GetRotateToPosInGrid()
    {
        List<Vector3Int> RotateToPosInGrid = new List<Vector3Int>();
        RotateToPosInGrid.Add(AIAgent.GetPosInGrid());
        return RotateToPosInGrid;
    }
    #endregion

    #region Reserver
    /// <summary>
    /// An NPC is never reservable: CanReserve returns false and IsReserved returns true. Reserve
    /// and free calls only log an error, and each call here returns a new empty list.
    /// </summary>
    public List<AIAgent> GetReservers()
    {
        return new List<AIAgent>();
    }

    public void ReserveAsTarget(AIAgent aiAgent)
    {
        Logger.LogAllError("Trying to reserve NPC as target");
    }

    public void FreeAsTarget(AIAgent aiAgent)
    {
        Logger.LogAllError("Trying to free NPC as target");
    }

    public bool IsReserved()
    { return true; }

    public bool CanReserve() { return false; }
    #endregion

    /// <summary>
    /// Returns id; Serialize uses it to store the boss-around target, which BindSaveData looks up
    /// in activeNPCDB.
    /// </summary>
    public int GetNumID()
    {
        return this.id;
    }

    public void FreeDeliveryOnShutdown()
    {}
}
