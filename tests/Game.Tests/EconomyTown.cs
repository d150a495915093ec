using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// A settlement the economy's jobs run in: the AI world's new game on the world scene's grass map,
    /// the player bound to the map (cursor and build states), recipes by name, the equipment the
    /// activities ask for, and helpers that place structures and zones as the build tools leave them.
    /// </summary>
    sealed class EconomyTown : IDisposable
    {
        public readonly WorldScene scene = new WorldScene();
        public readonly AIWorld world = new AIWorld().WithNPCData();
        readonly HashSet<string> named = new HashSet<string>();

        public EconomyTown()
        {
            // Recipes registered by name are found by their name; every other name gives the AI world's plain recipe.
            ProductionRecipe plain = world.economy.productionRecipesLibrary["Plain"];
            world.economy.productionRecipesLibrary = new Dictionary<string, ProductionRecipe>(new NamedOrPlain(named)) { ["Plain"] = plain };
            // The equipment that does not ship with the game (the tool of the crafts): held in no slot of its own, made of the resource of its name.
            object factory = typeof(EconomyManager).GetField("equipmentFactory", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(world.economy);
            var library = (Dictionary<EquipmentName, EquipmentDefinition>)factory.GetType().GetField("equipmentDefinitionLib", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(factory);
            foreach (EquipmentName name in Enum.GetValues(typeof(EquipmentName)))
            {
                if (library.ContainsKey(name))
                    continue;
                var equipment = ScriptableObject.CreateInstance<EquipmentDefinition>();
                equipment.equipmentName = name;
                equipment.equipmentSlot = EquipmentSlot.Undefined;
                if (Enum.TryParse(name.ToString(), out ResourceName resource))
                    equipment.resourceConnection = Resource(resource);
                library[name] = equipment;
            }
            Weather();
            // The cart a family member pushes when it carries much: one look, full or empty, in every rotation.
            var cart = ((GameObject)typeof(ResourceFactory).GetField("cartPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(world.economy.resourceFactory)).GetComponent<Cart>();
            foreach (string looks in new[] { "cartAnimations", "shadowAnimations" })
                typeof(Cart).GetField(looks, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cart, scene.Structure(StructureName.Chest).animations);
            // A caravan's members are in the business owners' work group (its goals, such as filling its storage, need one).
            world.OpenWorkGroup(WorkGroupName.BusinessOwner, WorkGroupCategory.Worker, OrganizationType.Caravan);
        }

        /// <summary>
        /// The weather as the town's NPCs feel it (the shipped data gives them no comfort range, so they would heat up
        /// in any weather, and every caravan would flee it): 0 to 30 degrees is comfortable, the body's warmth troubles
        /// an NPC from half of its range and makes it suffer at 0.9.
        /// </summary>
        void Weather()
        {
            world.npcs.npcData.defaultMinMaxTemperatureTolerance = new Vector2(0f, 30f);
            object needs = typeof(AIManager).GetField("agentNeedFactory", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(world.ai);
            var library = (Dictionary<Needs.AgentNeedName, Needs.AgentNeedDefinition>)needs.GetType().GetField("npcNeedDefinitionsDict", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(needs);
            var temperature = (Needs.StableTemperatureAgentNeedDefinition)library[Needs.AgentNeedName.StableTemperature];
            temperature.bodyTempNeedChangeThreshold = 0.5f;
            temperature.bodyTempDebuffThreshold = 0.9f;
        }

        public static ResourceDefinition Resource(ResourceName name) => EconomyManager.instance.resourceFactory.GetResourceDefinition(name);

        /// <summary>A recipe of one input and one output, found by its name from now on (activities take theirs when an NPC spawns).</summary>
        public ProductionRecipe Recipe(string name, ResourceName input, int inputs, ResourceName output, int outputs, uint seconds)
        {
            var recipe = ScriptableObject.CreateInstance<ProductionRecipe>();
            recipe.name = name;
            recipe.cost = new[] { new ResourceCostTupleSO(Resource(input), inputs) };
            recipe.production = new[] { new ResourceCostTupleSO(Resource(output), outputs) };
            recipe.sideProduct = new ResourceCostTupleSO[0];
            recipe.recipeTimeTotalInSeconds = seconds;
            named.Add(name);
            world.economy.productionRecipesLibrary[name] = recipe;
            return recipe;
        }

        /// <summary>A new game of the AI world on a 16 x 16 map; the player is bound to it as the game scene binds it.</summary>
        public void NewGame(Action<AIWorld> startingFamilies)
        {
            world.NewGame(16, 16, startingFamilies);
            scene.Player(world.player);
        }

        /// <summary>The markets as the scene's market data sets them: open from 8 to 18, buying from an hour after opening.</summary>
        public static void MarketHours()
        {
            MarketData market = MarketManager.instance.marketData;
            market.marketsOpenHour = market.caravanMarketsOpenHour = 8;
            market.marketsCloseHour = market.caravanMarketsCloseHour = 18;
            market.marketWaitToPurchaseHour = 1;
        }

        /// <summary>
        /// A family business of the profession, a grown couple skilled at the first level, settled as the starting
        /// scenario settles its families.
        /// </summary>
        public ActiveOrganization Family(NPCProfessionName profession, Vector3Int at)
        {
            var couple = new OrganizationTemplateData();
            couple.RandomizeDefaultValues(true, 0, new List<bool>(), new List<int> { 0 });
            couple.startingProfessionLvl = 1;
            WorldOrganization family = world.npcs.GenerateDefinedFamilyBusiness(couple, profession, false);
            ActiveOrganization active = world.npcs.SpawnFamilyImmediate(family, at);
            family.SetOrganizationOwner(OrganizationOwner.Settlement);
            return active;
        }

        /// <summary>
        /// A structure built at the cell, reached from the cell below it (a storefront's seller stands above it and a
        /// buyer below, both at once), with an empty, a filled and an active look (the three sets interactive
        /// structures switch between).
        /// </summary>
        public Structure Build(StructureName name, Vector3Int at, InventoryType inventory = InventoryType.None)
        {
            StructureAsset asset = scene.Structure(name);
            asset.animations = new[] { asset.animations[0], asset.animations[0], asset.animations[0] };
            asset.inventoryType = inventory;
            var below = new AccessPointPosition { relativePosition = new Vector2Int(0, -1), direction = Utils.FacingDirection.R180_Up };
            if (name == StructureName.Storefront)
                asset.maxUsers = 2;
            asset.accessPointsWithDirection = name == StructureName.Storefront
                ? new[] { new AccessPointPosition { relativePosition = new Vector2Int(0, 1), direction = Utils.FacingDirection.R0_Down }, below }
                : new[] { below };
            return asset.CreateInstanceOf(at, new List<Vector3Int>());
        }

        /// <summary>A zone of the kind over the rectangle, placed as the zone tool places it, producing the resources given.</summary>
        public Zone Zone(ZoneName name, Vector3Int from, Vector3Int to, params ResourceName[] production)
        {
            ZoneAsset asset = WorldScene.Zone(name);
            asset.resourceProduction = new List<ZoneResourceProduction>();
            foreach (ResourceName resource in production)
                asset.resourceProduction.Add(new ZoneResourceProduction { resourceAsset = Resource(resource), defaultPriority = 1, minimumDemandPerPerson = new List<ResourceCostTupleSO>() });
            return Place(asset, from, to);
        }

        /// <summary>A zone of the asset over the rectangle, placed as the zone tool places it.</summary>
        public Zone Place(ZoneAsset asset, Vector3Int from, Vector3Int to)
        {
            BuildManager.instance.zoneAssetLibrary[asset.zoneName] = asset;
            var cells = new List<Vector3Int>();
            for (int x = from.x; x <= to.x; x++)
                for (int y = from.y; y <= to.y; y++)
                    cells.Add(new Vector3Int(x, y, 0));
            asset.InstantiateFromList(cells);
            return WorldManager.instance.mapData[from.x, from.y].zone;
        }

        /// <summary>The family gets the zone on the terms given, as the tenure dialog's approval grants it.</summary>
        public static void Grant(Zone zone, ActiveOrganization family, ZoneTenure.TenureType type, float landShare = 0f, float clergyShare = 0f)
        {
            zone.SetTenure(new ZoneTenure(new ZoneTenureSaveData { tenureType = (int)type, socagePercentage = landShare, socageClergyPercentage = clergyShare }, family));
        }

        /// <summary>The time the next season starts.</summary>
        public uint NextSeason()
        {
            uint season = WorldTime.GetSeasonLengthInDays() * WorldTime.GetDayLengthInSeconds();
            return (world.game.GetWorldTime() / season + 1) * season;
        }

        /// <summary>Sets the clock of the game to a minute before the time.</summary>
        public void MinuteBefore(uint time)
        {
            typeof(GameManager).GetField("worldTimeInSeconds", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(world.game, time - 60);
        }

        /// <summary>Runs frames of 0.1 s at the highest speed until the condition holds (at most the given number).</summary>
        public void RunUntil(Func<bool> done, int frames)
        {
            world.game.SetGameSpeedLvl(3);
            for (int frame = 0; frame < frames && !done(); frame++)
                PlayerLoopDriver.RunFrame(0.1f);
        }

        public void Dispose()
        {
            world.Dispose();
            scene.Dispose();
        }

        /// <summary>Names registered are keys of their own; all other names are one key.</summary>
        sealed class NamedOrPlain : IEqualityComparer<string>
        {
            readonly HashSet<string> named;
            public NamedOrPlain(HashSet<string> named) { this.named = named; }
            public bool Equals(string x, string y) => named.Contains(x) || named.Contains(y) ? x == y : true;
            public int GetHashCode(string name) => named.Contains(name) ? name.GetHashCode() : 0;
        }
    }
}
