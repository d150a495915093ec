/*
 * Builds, without any scene, the managers and definitions the economy tests need, and destroys
 * them again in Dispose. The constructor keeps a fixed order: definitions for every ResourceName
 * and InventoryType, then the caller's configure callback, then GameManager, EconomyManager and
 * MarketManager with hand-set market data, then the managers whose Awake needs assets, and last
 * PlayerManager, RoyaltyManager and the clergy's organization. Helpers stand in for the game's own
 * steps: OpenMarket for a new game's market, NewDay and SetWorldTime for the clock, Family and
 * Ruler for organizations, and Crate for a storage the economy can own. Non-public fields and
 * setters are reached by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The managers the economy runs on, built in code. Every resource, animal and profession gets
    /// a plain definition (resources: price 10, weight 1, money weightless), so the factories,
    /// inventories and market find every name they look up. Managers of other areas whose Awake
    /// needs scene assets get what it reads (a shader) or stay asleep with only the fields the
    /// economy reads.
    /// </summary>
    sealed class EconomyWorld : IDisposable
    {
        /// <summary>
        /// Every GameObject this world makes, so that Dispose can destroy them all.
        /// </summary>
        readonly List<GameObject> objects = new List<GameObject>();
        /// <summary>
        /// The same definition instances go to the resource factory, so tests can still change a
        /// definition after construction and the factory sees the change.
        /// </summary>
        public readonly Dictionary<ResourceName, ResourceDefinition> definitions = new Dictionary<ResourceName, ResourceDefinition>();
        public readonly Dictionary<InventoryType, InventoryDefinition> inventories = new Dictionary<InventoryType, InventoryDefinition>();
        public GameManager game;
        public EconomyManager economy;
        public MarketManager market;
        public NPCManager npcs;
        public PlayerManager player;
        public RoyaltyManager royalty;
        public AnimalManager animals;

        public EconomyWorld(Action<EconomyWorld> configure = null)
        {
            // Every enum value gets a definition, so no lookup by name can miss.
            foreach (ResourceName name in Enum.GetValues(typeof(ResourceName)))
            {
                var definition = ScriptableObject.CreateInstance<ResourceDefinition>();
                definition.resourceName = name;
                definition.resourceType = ResourceType.Material;
                definition.weightPerUnit = name == ResourceName.Money ? 0 : 1;
                definition.startingPrice = 10;
                // An empty sprite array, so the sprites are never null.
                definition.groundSprites = new Sprite[0];
                definition.isMarketTradeable = true;
                definition.isWarehouseTradeable = true;
                definitions.Add(name, definition);
            }
            foreach (InventoryType type in Enum.GetValues(typeof(InventoryType)))
            {
                var inventory = ScriptableObject.CreateInstance<InventoryDefinition>();
                inventory.inventoryType = type;
                inventory.maxCapacity = 100;
                // Every inventory type holds up to 100 and accepts every resource.
                inventory.allowedResources = new List<ResourceDefinition>(definitions.Values);
                inventories.Add(type, inventory);
            }
            // The callback sees every definition but runs before any manager exists.
            configure?.Invoke(this);

            game = Add<GameManager>();
            // MarketVolatility is the only active game module.
            game.activeGameModules = GameModuleName.MarketVolatility;
            game.activeDifficulty = new Dictionary<DifficultyOption, float>();
            foreach (DifficultyOption option in Enum.GetValues(typeof(DifficultyOption)))
            {
                var difficulty = ScriptableObject.CreateInstance<DifficultyOptionType>();
                difficulty.difficultyOption = option;
                // Minimum and maximum are both 1, so whatever the 0.5 setting picks between them
                // is 1, and difficulty leaves the economy's numbers unchanged.
                difficulty.multiplierMin = difficulty.multiplierMax = 1f;
                game.difficultyOptions[option] = difficulty;
                game.activeDifficulty[option] = 0.5f;
            }
            economy = Add<EconomyManager>();
            // The factory receives the resource and inventory definitions as arrays; the other two
            // arguments are null.
            economy.resourceFactory = new ResourceFactory(null, new List<ResourceDefinition>(definitions.Values).ToArray(),
                new List<InventoryDefinition>(inventories.Values).ToArray(), null);
            market = Add<MarketManager>();
            market.marketData = ScriptableObject.CreateInstance<MarketData>();
            // Half of what is offered is the sold share the market aims for.
            market.marketData.desiredSoldStockPercentage = 0.5f;
            market.marketData.minMaxPriceByPercentage = new Vector2(0.5f, 2f);
            // Each curve is a straight line from (0, 0) to (1, 1) with slope 1 at both ends, so on
            // [0, 1] it returns its input.
            market.marketData.priceCurveBelowThreshold = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            market.marketData.priceCurveAboveThreshold = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            market.marketData.daysForPriceChange = 10;
            market.marketData.stockDaysBase = 1f;

            // Added asleep so its assets can be set before SetActive(true) runs Awake.
            animals = AddAsleep<AnimalManager>();
            animals.visualComputeShader = Shader();
            animals.standardAnimalUnit = ScriptableObject.CreateInstance<StandardAnimalUnit>();
            animals.animalData = ScriptableObject.CreateInstance<AnimalData>();
            animals.gameObject.SetActive(true);
            foreach (AnimalName animal in Enum.GetValues(typeof(AnimalName)))
            {
                var asset = ScriptableObject.CreateInstance<AnimalAsset>();
                asset.animalName = animal;
                animals.animalFactory.baseAnimalSubFactory.animalAssets[animal] = asset;
            }

            npcs = AddAsleep<NPCManager>();
            npcs.npcVisualShader = Shader();
            npcs.npcData = ScriptableObject.CreateInstance<NPCData>();
            npcs.relationshipData = ScriptableObject.CreateInstance<RelationshipData>();
            npcs.gameObject.SetActive(true);
            // Every wealth class gets a threshold of 0.
            foreach (WealthClass wealth in Enum.GetValues(typeof(WealthClass)))
                npcs.wealthClassificationDict[wealth] = 0;
            foreach (NPCProfessionName profession in Enum.GetValues(typeof(NPCProfessionName)))
            {
                var definition = ScriptableObject.CreateInstance<ProfessionDefinition>();
                definition.professionName = profession;
                npcs.professionFactory.professionDefinitionLib[profession] = definition;
            }

            // BuildManager stays asleep, so its Awake never sets the instance; it is set here,
            // together with the libraries the economy reads.
            var build = AddAsleep<BuildManager>();
            BuildManager.instance = build;
            build.zoneDB = new ZoneDB();
            build.cropsByRecipieLibrary = new Dictionary<ProductionRecipe, CropAsset>();
            build.treesByFruitRecipieLibrary = new Dictionary<ProductionRecipe, TreeAsset>();

            // LoadingManager also stays asleep, and its instance is set by hand.
            LoadingManager.instance = AddAsleep<LoadingManager>();
            var map = AddAsleep<WorldManager>();
            WorldManager.instance = map;
            // The map's size, 64 by 64, is set through the property setters by reflection.
            typeof(WorldManager).GetProperty(nameof(WorldManager.worldColumns)).SetValue(map, 64);
            typeof(WorldManager).GetProperty(nameof(WorldManager.worldRows)).SetValue(map, 64);

            var clergy = AddAsleep<ClergyManager>();
            // ClergyManager stays asleep as well, and its instance is set by hand.
            ClergyManager.instance = clergy;
            clergy.clergyData = ScriptableObject.CreateInstance<ClergyData>();

            player = Add<PlayerManager>();
            royalty = Add<RoyaltyManager>();
            royalty.royaltyData = ScriptableObject.CreateInstance<RoyaltyData>();
            // The clergy's organization is made last, once PlayerManager and RoyaltyManager exist.
            clergy.SetClergyOrganization(Family(OrganizationType.Clergy));
        }

        /// <summary>The market as a new game starts it: starting prices, then the day listeners.</summary>
        public void OpenMarket()
        {
            market.InitNewGameData();
            // AfterLoadingFinished is a coroutine; one MoveNext runs it only as far as its first
            // yield, or to its end if it has none.
            market.AfterLoadingFinished().MoveNext();
        }

        /// <summary>The clock of the game, as a running game has advanced it.</summary>
        public void SetWorldTime(uint seconds)
        {
            // The clock lives in a non-public field, so it is set by reflection.
            typeof(GameManager).GetField("worldTimeInSeconds", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(game, seconds);
        }

        /// <summary>A new day begins, as GameManager announces it: the day of the season goes with the tick.</summary>
        public void NewDay(uint worldDay)
        {
            // Example: NewDay(2) sets the clock to twice the day length, then raises the early-day
            // tick with that time's day-of-season index and 1.
            SetWorldTime(worldDay * WorldTime.GetDayLengthInSeconds());
            game.onEarlyDayTick.Invoke(WorldTime.GetDayOfSeasonIndex(game.GetWorldTime()), 1);
        }

        /// <summary>Loading a save made by this version of the game, as LoadingManager notes it.</summary>
        public void SaveOfThisVersion()
        {
            // loadedVersion is non-public and is written by reflection.
            typeof(LoadingManager).GetField("loadedVersion", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(LoadingManager.instance, new Vector3Int(1, 3, 0));
        }

        /// <summary>An agent of a family as the purchase activities use it: a position on the map.</summary>
        public static AIAgent Agent() => new AIAgent(null, null, null, null, null, AgentType.NPC);

        /// <summary>
        /// ComputeShader is made through its non-public constructor, since the Activator call is
        /// allowed to use one.
        /// </summary>
        static ComputeShader Shader() => (ComputeShader)Activator.CreateInstance(typeof(ComputeShader), true);

        /// <summary>
        /// The object is active, so Unity runs the component's Awake inside AddComponent.
        /// </summary>
        public T Add<T>() where T : MonoBehaviour
        {
            var gameObject = new GameObject(typeof(T).Name);
            objects.Add(gameObject);
            return gameObject.AddComponent<T>();
        }

        /// <summary>
        /// A manager whose Awake needs scene assets: it waits on an inactive object until the
        /// caller has set them (SetActive(true) then runs Awake), or stays asleep with the
        /// instance and the fields the economy reads set by the caller.
        /// </summary>
        public T AddAsleep<T>() where T : MonoBehaviour
        {
            var gameObject = new GameObject(typeof(T).Name);
            // Made inactive before the component is added, so Awake waits until the object is
            // activated, or never runs.
            gameObject.SetActive(false);
            objects.Add(gameObject);
            return gameObject.AddComponent<T>();
        }

        /// <summary>A settlement family as NPCFactory makes an empty one: base, world and active organization.</summary>
        public ActiveOrganization Family(OrganizationType type = OrganizationType.FamilyBusiness, OrganizationOwner owner = OrganizationOwner.Settlement)
        {
            // Every family is named "Family" with an undefined profession; only its type and owner
            // vary.
            BaseOrganization baseOrganization = new BaseOrganizationSubFactory().GenerateBaseOrganization("Family", NPCProfessionName.Undefined, type);
            var worldOrganization = new WorldOrganization();
            worldOrganization.SetBaseOrganization(baseOrganization);
            // The organization takes a fresh ID and is registered under it before its owner is
            // set.
            worldOrganization.id = npcs.worldOrganizationDB.GetNewID();
            npcs.worldOrganizationDB.AddToDB(worldOrganization.id, worldOrganization);
            worldOrganization.SetOrganizationOwner(owner);
            ActiveOrganization family = new ActiveOrganizationSubFactory().GenerateActiveOrganization(worldOrganization);
            // Links the world organization back to its active organization.
            worldOrganization.activeOrganization = family;
            return family;
        }

        /// <summary>The ruler's family, set as PlayerManager sets it at the start of a game.</summary>
        public ActiveOrganization Ruler()
        {
            ActiveOrganization ruler = Family(OrganizationType.Demesne);
            player.SetRulingOrganization(ruler);
            return ruler;
        }

        public void Dispose()
        {
            // Unity's Destroy takes effect at the end of the frame, not at once.
            foreach (GameObject gameObject in objects)
                UnityEngine.Object.Destroy(gameObject);
        }
    }

    /// <summary>
    /// A storage on the map (a chest, a regal) as the economy sees it: a grid position and an
    /// inventory made by the economy manager. What only agents and the map use is not there.
    /// </summary>
    sealed class Crate : IAITargetable, IInventoryOwner
    {
        /// <summary>
        /// One counter shared by every crate, so IDs start at 1 and never repeat during a run, even
        /// across worlds.
        /// </summary>
        static int lastId;
        readonly int id = ++lastId;
        public readonly Inventory inventory;
        public Vector3Int position;

        public Crate(InventoryType type = InventoryType.Regal)
        {
            // The inventory comes from EconomyManager.instance, so a crate can be made only while
            // an EconomyWorld exists.
            inventory = EconomyManager.instance.CreateInventory(type, this);
        }

        public IInventoryView GetInventory() => inventory;
        public Vector3Int GetPosInGrid() => position;
        public string GetID() => "Crate_" + id;
        public int GetNumID() => id;
        public Sprite GetInventoryIcon() => null;
        public string GetInventoryOwnerName() => GetID();
        public string GetTargetableDisplayName() => GetID();
        public Vector3Int GetNotificationPosition() => position;
        public ISelectable GetSelectableFromTarget() => null;
        public int GetWealthValue() => inventory.GetWealthValue();

        /// <summary>
        /// Members that only agents and the map use throw at once, so a test that reaches them
        /// fails there.
        /// </summary>
        public List<AccessPoint> GetAccessPoints(Vector3Int startingPos, AIAgent aiAgent) => throw new NotSupportedException();
        public List<Vector3Int> GetRotateToPosInGrid() => throw new NotSupportedException();
        public List<AIAgent> GetReservers() => throw new NotSupportedException();
        public void ReserveAsTarget(AIAgent aiAgent) => throw new NotSupportedException();
        public void FreeAsTarget(AIAgent aiAgent) => throw new NotSupportedException();
        public bool IsReserved() => throw new NotSupportedException();
        public bool CanReserve() => throw new NotSupportedException();
        public float GetTimePassed() => throw new NotSupportedException();
        public void SetTimePassed(float timePassed) => throw new NotSupportedException();
        public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep) => throw new NotSupportedException();
        public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep) => throw new NotSupportedException();
        public bool IsOrHasPlannedReservers(AIAgent ignoreAgent) => throw new NotSupportedException();
        public List<AIAgent> GetCurrentAndPlannedReservers() => throw new NotSupportedException();
        public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity() => throw new NotSupportedException();
        public int GetMaxReservers() => throw new NotSupportedException();
        public void MarkInaccessible() => throw new NotSupportedException();
        public bool IsMarkedInaccessible(uint worldTime) => throw new NotSupportedException();
        public bool TriggersNotificationNotReached() => throw new NotSupportedException();
        public void OnPrepareDestroyDBItem() => throw new NotSupportedException();
        public void OnDestroyDBItem() => throw new NotSupportedException();
        public ISerializableItem Serialize() => throw new NotSupportedException();
        public IEnumerator LoadSaveData(ISerializableItem saveData) => throw new NotSupportedException();
        public IEnumerator BindSaveData(ISerializableItem saveData) => throw new NotSupportedException();
        public IEnumerator AfterLoadingFinished() => throw new NotSupportedException();
    }
}
