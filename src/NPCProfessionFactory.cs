/*
 * Builds and looks up NPC professions from ProfessionDefinition assets that Unity's
 * Resources.LoadAll loads when the factory is constructed, keyed by each definition's
 * professionName. CreateActivitiesForProfession turns a profession name and one NPC into a fresh
 * list of AIActivity objects. It picks recipes by string key from
 * EconomyManager.instance.productionRecipesLibrary and withholds many activities unless the NPC's
 * age group overlaps Adult | Old. RestoreNPCProfession and CreateNPCProfession wrap a definition
 * in a new NPCProfession and step its load enumerator once. The remaining getters and
 * GetProfessionsOfType read the same dictionary, so every lookup depends on the constructor having
 * filled it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class's only state is the definition dictionary. All public methods except
/// CreateActivitiesForProfession read it. That method instead depends on the NPC passed in and on
/// EconomyManager.instance.
/// </summary>
public class NPCProfessionFactory
{
    /// <summary>
    /// Maps each profession name to the asset that describes it. It is public and writable, and
    /// CreateProfessionLib replaces it with a new instance rather than clearing it. The getters
    /// below index it directly, so a name with no loaded asset makes them throw
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<NPCProfessionName, ProfessionDefinition> professionDefinitionLib;

    /// <summary>
    /// The dictionary is filled synchronously here, so a factory is ready for lookups as soon as
    /// construction returns. Each additional factory loads the assets again into its own separate
    /// dictionary.
    /// </summary>
    public NPCProfessionFactory()
    {
        this.CreateProfessionLib();
    }

    /// <summary>
    /// Rebuilds the dictionary from scratch. It first allocates an empty dictionary, then adds
    /// every ProfessionDefinition asset found under the given Resources path.
    /// </summary>
    private void CreateProfessionLib()
    {
        // The dictionary is allocated before anything is loaded. If no assets are found, the
        // factory still holds an empty, non-null dictionary, and later lookups fail with
        // KeyNotFoundException rather than NullReferenceException.
        this.professionDefinitionLib = new Dictionary<NPCProfessionName, ProfessionDefinition>();
        // Resources.LoadAll searches the named folder inside the project's Resources directories.
        // It returns every asset of type ProfessionDefinition there, or an empty array when there
        // are none. Nothing below depends on the order of the array.
        var professions = Resources.LoadAll<ProfessionDefinition>("ScriptableObjects/ProfessionDefinitions");
        foreach(var profDef in professions) {
            // Dictionary.Add throws ArgumentException on a repeated key. Two assets that share the
            // same professionName therefore make the constructor throw, and no factory is
            // returned.
            this.professionDefinitionLib.Add(profDef.professionName, profDef);
        }
    }

    /// <summary>
    /// Tests for flag overlap: it returns true when the NPC's group shares at least one set bit
    /// with the mask. Every call in this file passes Adult | Old. For example, if Adult were bit 2
    /// and Old bit 4, the mask is 6. An Adult NPC gives 2 &amp; 6 = 2 and passes, while a group
    /// whose bits all lie outside 6 gives 0 and fails. A group value of zero never passes.
    /// </summary>
    private bool IsOfAgeGroup(NPCAgeGroup group, NPCAgeGroup mask) {
        return (group & mask) != 0;
    }

    // returns a new list of AIActivities each time because each unique npc has unique versions of things
    public List<AIActivity> CreateActivitiesForProfession(ActiveNPC npc, NPCProfessionName profession)
    {
        // The age group is read once here and reused by every mask-based gate below. A null npc
        // throws at this line, before any activity is built. Every activity constructed afterwards
        // receives npc.AIAgent, which binds the returned list to this one NPC.
        NPCAgeGroup ageGroup = npc.ageGroup;

        // A new list is allocated on every call and filled by at most one case. A profession with
        // no case, such as NPCProfessionName.Undefined, gets this list back empty rather than
        // null.
        List<AIActivity> professionActivities = new List<AIActivity>();
        // Recipes are looked up by string key while the list is being built, not when an activity
        // later runs. EconomyManager.instance must therefore already be set when this method is
        // called. A null instance throws NullReferenceException at the first recipe lookup in the
        // chosen case. Fishing, Milling and Acting perform no lookups and are unaffected.
        switch(profession) {
            // Alchemy
            case NPCProfessionName.Alchemy:
                // The four Process crafts share the AlchemistsWorkshop, the Tool equipment list,
                // the flailing sound and the trailing value 10; only the recipe key differs. No
                // Alchemy entry is age-gated, so NPCs of every age group receive the full Alchemy
                // list.
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["ProcessLovePotionHerbs"], NPCProfessionName.Alchemy, StructureName.AlchemistsWorkshop, 10));
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["ProcessTransmutedGold"], NPCProfessionName.Alchemy, StructureName.AlchemistsWorkshop, 10));
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["ProcessExoticPotionHerbs"], NPCProfessionName.Alchemy, StructureName.AlchemistsWorkshop, 10));
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["ProcessTransmutationPotionHerbs"], NPCProfessionName.Alchemy, StructureName.AlchemistsWorkshop, 10));
                // Each cauldron entry pairs a processed resource with the Cook recipe for the same
                // herb, for example ProcessedLovePotionHerbs with CookLovePotionHerbs. There is no
                // cauldron entry for transmuted gold. ResourceName.ProcessedTransmutedGold appears
                // only in the BlastFurnace entry further down.
                professionActivities.Add(new ACUseCauldron(npc.AIAgent, null, null, ResourceName.ProcessedLovePotionHerbs, EconomyManager.instance.productionRecipesLibrary["CookLovePotionHerbs"]));
                professionActivities.Add(new ACUseCauldron(npc.AIAgent, null, null, ResourceName.ProcessedExoticPotionHerbs, EconomyManager.instance.productionRecipesLibrary["CookExoticPotionHerbs"]));
                professionActivities.Add(new ACUseCauldron(npc.AIAgent, null, null, ResourceName.ProcessedTransmutationPotionHerbs, EconomyManager.instance.productionRecipesLibrary["CookTransmutationPotionHerbs"]));
                // The Make crafts pass null SFX data and three extra booleans (false, false,
                // true). The Process crafts above pass none of these extra arguments.
                // MakePhilosopherStone below passes false in that last position instead of true.
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeLovePotion"], NPCProfessionName.Alchemy, StructureName.AlchemistsWorkshop, 10, false, false, true));
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeTransmutedGold"], NPCProfessionName.Alchemy, StructureName.AlchemistsWorkshop, 10, false, false, true));
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeExoticPotion"], NPCProfessionName.Alchemy, StructureName.AlchemistsWorkshop, 10, false, false, true));
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeTransmutationPotion"], NPCProfessionName.Alchemy, StructureName.AlchemistsWorkshop, 10, false, false, true));
                // Alchemy heats at the BlastFurnace under OvenContext.Alchemy. The same
                // ACHeatInOpenOven type appears under Art, Blacksmithing, Glassmaking,
                // Jewelcrafting and Coinmaking, and each of those professions passes its own
                // OvenContext value.
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.IronOre, EconomyManager.instance.productionRecipesLibrary["HeatIronOre"], OvenContext.Alchemy, StructureName.BlastFurnace));
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.ProcessedTransmutedGold, EconomyManager.instance.productionRecipesLibrary["HeatTransmutedGold"], OvenContext.Alchemy, StructureName.BlastFurnace));
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakePhilosopherStone"], NPCProfessionName.Alchemy, StructureName.AlchemistsWorkshop, 10, false, false, false));

                // These four planting entries match the Herbalism ones crop for crop, with the
                // same SmallHomegrowingPot structure. Only the profession argument differs, so
                // Alchemy and Herbalism NPCs each build their own activity objects for the same
                // kind of pot.
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Echinacea, StructureName.SmallHomegrowingPot, NPCProfessionName.Alchemy));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Dandellion, StructureName.SmallHomegrowingPot, NPCProfessionName.Alchemy));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Lavender, StructureName.SmallHomegrowingPot, NPCProfessionName.Alchemy));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Mushroom, StructureName.SmallHomegrowingPot, NPCProfessionName.Alchemy));

            break;
            // Art
            case NPCProfessionName.Art:
                // The three melt recipe keys, MeltGoldenIngot, MeltSilverIngot and
                // MeltBronzeIngot, are reused unchanged by Jewelcrafting and Coinmaking. At the
                // furnace, the only argument that tells those three professions apart is
                // OvenContext, here Art.
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.GoldIngot, EconomyManager.instance.productionRecipesLibrary["MeltGoldenIngot"], OvenContext.Art, StructureName.BlastFurnace));
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.SilverIngot, EconomyManager.instance.productionRecipesLibrary["MeltSilverIngot"], OvenContext.Art, StructureName.BlastFurnace));
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.BronzeIngot, EconomyManager.instance.productionRecipesLibrary["MeltBronzeIngot"], OvenContext.Art, StructureName.BlastFurnace));

                // This is the only ArtStation entry. It passes the trailing value 5 and two
                // booleans (false, true), a shorter tail than the Alchemy Make crafts.
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeArt"], NPCProfessionName.Art, StructureName.ArtStation, 5, false, true));
                
                // Each statue entry names the statue resource alongside its recipe, for example
                // ResourceName.StoneStatue with MakeStoneStatue. It passes the profession but no
                // structure argument, unlike the ACCraft calls.
                professionActivities.Add(new ACCraftWithStatueCraftingStation(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SmithingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.StoneStatue, EconomyManager.instance.productionRecipesLibrary["MakeStoneStatue"], NPCProfessionName.Art));
                professionActivities.Add(new ACCraftWithStatueCraftingStation(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SmithingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.BronzeStatue, EconomyManager.instance.productionRecipesLibrary["MakeBronzeStatue"], NPCProfessionName.Art));
                professionActivities.Add(new ACCraftWithStatueCraftingStation(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SmithingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.SilverStatue, EconomyManager.instance.productionRecipesLibrary["MakeSilverStatue"], NPCProfessionName.Art));
                professionActivities.Add(new ACCraftWithStatueCraftingStation(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SmithingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.GoldenStatue, EconomyManager.instance.productionRecipesLibrary["MakeGoldenStatue"], NPCProfessionName.Art));
            break;
            // Baking
            case NPCProfessionName.Baking:
                // Dough is the only Baking craft. It uses the CookingTable with trailing value 2,
                // while the oven entries below take neither SFX data nor an equipment list.
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.BashingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeDough"], NPCProfessionName.Baking, StructureName.CookingTable, 2)); 

                // Each oven entry passes two recipes and then the finished resource. The first
                // recipe is a BakeDoughFor key and the second an OvenBaking key, for example
                // BakeDoughForApplePie, OvenBakingApplePie, ResourceName.ApplePie. All seven baked
                // goods keep this shape, so adding one means supplying both recipe keys and the
                // resource consistently.
                professionActivities.Add(new ACUseOven(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["BakeDoughForBread"], EconomyManager.instance.productionRecipesLibrary["OvenBakingBread"], ResourceName.Bread, OvenContext.Bakery, GenericActivityGerund.Baking, StructureName.Oven));
                professionActivities.Add(new ACUseOven(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["BakeDoughForApplePie"], EconomyManager.instance.productionRecipesLibrary["OvenBakingApplePie"], ResourceName.ApplePie, OvenContext.Bakery, GenericActivityGerund.Baking, StructureName.Oven));
                professionActivities.Add(new ACUseOven(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["BakeDoughForPearPie"], EconomyManager.instance.productionRecipesLibrary["OvenBakingPearPie"], ResourceName.PearPie, OvenContext.Bakery, GenericActivityGerund.Baking, StructureName.Oven));
                professionActivities.Add(new ACUseOven(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["BakeDoughForCarrotPie"], EconomyManager.instance.productionRecipesLibrary["OvenBakingCarrotPie"], ResourceName.CarrotPie, OvenContext.Bakery, GenericActivityGerund.Baking, StructureName.Oven));
                professionActivities.Add(new ACUseOven(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["BakeDoughForMeatPie"], EconomyManager.instance.productionRecipesLibrary["OvenBakingMeatPie"], ResourceName.MeatPie, OvenContext.Bakery, GenericActivityGerund.Baking, StructureName.Oven));
                professionActivities.Add(new ACUseOven(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["BakeDoughForPumpkinPie"], EconomyManager.instance.productionRecipesLibrary["OvenBakingPumpkinPie"], ResourceName.PumpkinPie, OvenContext.Bakery, GenericActivityGerund.Baking, StructureName.Oven));
                professionActivities.Add(new ACUseOven(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["BakeDoughForBlueberryPie"], EconomyManager.instance.productionRecipesLibrary["OvenBakingBlueberryPie"], ResourceName.BlueberryPie, OvenContext.Bakery, GenericActivityGerund.Baking, StructureName.Oven));
            break;
            // Beekeeping
            case NPCProfessionName.Beekeeping:
                // When the age group does not overlap Adult | Old, this case adds nothing. Such a
                // beekeeper gets an empty list back.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACCollectHoneyCone(npc.AIAgent, new ActivitySFXData(SFXDefinitions.GasDust), null, 5, 3600f, NPCProfessionName.Beekeeping));
                    // Honey extraction is one of only two ACCraft entries that pass null for
                    // equipment. The other is MakeManuscript under Inscription; every other
                    // ACCraft call requires EquipmentName.Tool.
                    professionActivities.Add(new ACCraft(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["ExtractHoneyComb"], NPCProfessionName.Beekeeping, StructureName.HoneyExtractor, 5, false, false, true));
                }
            break;
            // Blacksmithing
            case NPCProfessionName.Blacksmithing:
                // Only NPCs whose group overlaps Adult | Old get the furnace heating and the
                // SmithingWorkshop crafts. The anvil, cooling and grinding entries after this
                // block are added for every age group.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    // heating steel activities
                    professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.SteelIngot, EconomyManager.instance.productionRecipesLibrary["MeltSteelIngot"], OvenContext.Blacksmithery, StructureName.BlastFurnace));
                    // MeltSteelIngot and HeatSteelIngot both target ResourceName.SteelIngot at the
                    // BlastFurnace and differ only by recipe key. As a result, two distinct
                    // activities exist for the same resource at the same structure.
                    professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.SteelIngot, EconomyManager.instance.productionRecipesLibrary["HeatSteelIngot"], OvenContext.Blacksmithery, StructureName.BlastFurnace));
                    professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.SteelRod, EconomyManager.instance.productionRecipesLibrary["HeatSteelRod"], OvenContext.Blacksmithery, StructureName.BlastFurnace));
                    // MakeSteelRod passes the trailing value 3, while the other six
                    // SmithingWorkshop crafts in this block pass 2.
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSteelRod"], NPCProfessionName.Blacksmithing, StructureName.SmithingWorkshop, 3));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeBluntBlade"], NPCProfessionName.Blacksmithing, StructureName.SmithingWorkshop, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakePlateArmor"], NPCProfessionName.Blacksmithing, StructureName.SmithingWorkshop, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeHelmet"], NPCProfessionName.Blacksmithing, StructureName.SmithingWorkshop, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeWarhammer"], NPCProfessionName.Blacksmithing, StructureName.SmithingWorkshop, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSteelShield"], NPCProfessionName.Blacksmithing, StructureName.SmithingWorkshop, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSteelBoots"], NPCProfessionName.Blacksmithing, StructureName.SmithingWorkshop, 2));
                }

                // Smithing activities
                professionActivities.Add(new ACCraftWithAnvil(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SmithingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["SmithSteelRod"]));
                // Anvil entries receive only the agent, the smithing sound, the Tool list and a
                // recipe. No resource, profession or structure argument is passed to
                // ACCraftWithAnvil.
                professionActivities.Add(new ACCraftWithAnvil(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SmithingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["SmithSteelIngot"]));
                professionActivities.Add(new ACCraftWithAnvil(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SmithingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["SmithSteelPlate"]));
                professionActivities.Add(new ACCraftWithAnvil(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SmithingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["SmithSteelPlate"]));
                professionActivities.Add(new ACCraftWithAnvil(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SmithingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["SmiteHorseshoe"]));

                // Cooling activities
                professionActivities.Add(new ACCool(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.SwordCooling)), null, EconomyManager.instance.productionRecipesLibrary["CoolSteelRod"], 2));
                // All four cooling entries are open to every age group and pass the same
                // sword-cooling sound, no equipment and trailing value 2; only the recipe key
                // changes between them.
                professionActivities.Add(new ACCool(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.SwordCooling)), null, EconomyManager.instance.productionRecipesLibrary["CoolSteelIngot"], 2));
                professionActivities.Add(new ACCool(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.SwordCooling)), null, EconomyManager.instance.productionRecipesLibrary["MakeSteelPlate"], 2));
                professionActivities.Add(new ACCool(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.SwordCooling)), null, EconomyManager.instance.productionRecipesLibrary["MakeHorseshoe"], 2));

                // Item Grinding
                professionActivities.Add(new ACCraftWithGrindingStone(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSword"]));
                // MakeSword, MakeTool and MakeSpear are the three recipe keys routed through
                // ACCraftWithGrindingStone. Each entry passes null SFX data and the Tool list, and
                // none is age-gated.
                professionActivities.Add(new ACCraftWithGrindingStone(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeTool"]));
                professionActivities.Add(new ACCraftWithGrindingStone(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSpear"]));
            break;
            // Bowmaking
            case NPCProfessionName.Bowmaking:
                // Both bow crafts are open to every age group and share the BowmakersWorkshop, the
                // crafting sound and the trailing value 2.
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeBow"], NPCProfessionName.Bowmaking, StructureName.BowmakersWorkshop, 2));
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeCrossbow"], NPCProfessionName.Bowmaking, StructureName.BowmakersWorkshop, 2));
            break;
            // Brewing
            case NPCProfessionName.Brewing:
                // Hops are planted on the Trellis. In the harvest entry that follows, the string
                // "Brewing" sits in the same argument slot as "Winemaking", "FarmingScythe" and
                // "FarmingNormal" in the other ACHarvestCrops calls.
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Hop, StructureName.Trellis, NPCProfessionName.Brewing));
                professionActivities.Add(new ACHarvestCrops(npc.AIAgent, 
                                                            new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Harvest)), 
                                                            new List<EquipmentName>{ EquipmentName.Tool }, 
                                                            "Brewing", 
                                                            new List<CropName>{CropName.Hop}, false, true, NPCProfessionName.Brewing
                ));
                // The integers passed along the brewing chain descend in the order the entries are
                // added: 12, 11, then 10 down to 5 in the adult block. The fill and ferment
                // entries both name ResourceName.FermentedWort, and the ferment entry also names
                // BeerBarrel with the value 900f.
                professionActivities.Add(new ACFillBrewingBarrel(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.PourGrains)), null, ResourceName.FermentedWort, EconomyManager.instance.productionRecipesLibrary["LoadBarrelWithWort"], 4, StructureName.BrewingStation, 12, true, NPCProfessionName.Brewing)); // "carrying wort"
                professionActivities.Add(new ACHideBrewingBarrelToFerment(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Cloth_Move)), null, ResourceName.FermentedWort, ResourceName.BeerBarrel, 900f, StructureName.BrewingStation, 11, NPCProfessionName.Brewing)); // "fermenting wort"
                // Brewers whose group does not overlap Adult | Old stop after the fill and ferment
                // entries. ACGetFermentedResource through ACCollectSealedBarrel are added only for
                // Adult or Old.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACGetFermentedResource(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Water_SplashIn)), null, EconomyManager.instance.productionRecipesLibrary["CollectFermentedWort"], 10)); // "collecting wort"
                    // ACPrepareFilteringTub and ACSealFullFilteringTubBarrel are the only two
                    // entries in this block that require EquipmentName.Tool; the others pass null.
                    professionActivities.Add(new ACPrepareFilteringTub(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Crop_Scythe)), new List<EquipmentName>() { EquipmentName.Tool },9)); // "preparing filter"
                    professionActivities.Add(new ACPutWortInFilteringTub(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Water_Pour)), null, 8)); // "straining beer"
                    professionActivities.Add(new ACFillBarrelWithBeer(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Water_Pour)), null, 7)); // "straining beer"
                    professionActivities.Add(new ACSealFullFilteringTubBarrel(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.BuildingSFX, new SFXData(SFXName.Drop_Wood)), new List<EquipmentName>() { EquipmentName.Tool }, 6)); // "sealing barrel"
                    professionActivities.Add(new ACCollectSealedBarrel(npc.AIAgent, null, null, 5)); // "collecting barrel"
                } 
            break;
            // Butchering
            case NPCProfessionName.Butchering:
                // Butchering, carcass preparation and meat cutting are adult-only. Sausage making,
                // added after this block, is the one butchering activity every age group receives.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACButcherAnimal(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}));
                    professionActivities.Add(new ACPrepareAnimalCarcass(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Bashing)), new List<EquipmentName>{EquipmentName.Tool}));
                    professionActivities.Add(new ACCutUpMeat(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CutUpMeatSFX), new List<EquipmentName>{EquipmentName.Tool}));
                }
                professionActivities.Add(new ACMakeSausage(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MeatSquashingSFX), new List<EquipmentName>{EquipmentName.Tool}));
            break;
            // Carpenting
            case NPCProfessionName.Carpenting:
                // Carpenting and Architecture build the same two activity types at the same
                // BuildersDesk. Carpenting uses MakeBasicRepairKit and
                // BuildableTierName.Woodworking; Architecture uses MakeAdvancedRepairKit and
                // BuildableTierName.Architect. Both crafts pass 5 with the booleans false, true,
                // true.
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeBasicRepairKit"], NPCProfessionName.Carpenting, StructureName.BuildersDesk, 5, false, true, true));
                professionActivities.Add(new ACBuildBlueprint(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.BuildingSFX), new List<EquipmentName>{EquipmentName.Tool}, BuildableTierName.Woodworking));
            break;
            // Farming            
            case NPCProfessionName.Farming:
                // The five flail entries cover exactly the five grains in the scythe harvest list
                // below: Wheat, Oat, Barley, Rye and Rice. Flailing is adult-only, while planting
                // and harvesting are open to all ages.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                // Each flail entry pairs a raw grain resource with the Flail recipe key of the
                // same name, for example ResourceName.Wheat with FlailWheat.
                professionActivities.Add(new ACFlail(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.Wheat, EconomyManager.instance.productionRecipesLibrary["FlailWheat"]));
                professionActivities.Add(new ACFlail(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.Oat, EconomyManager.instance.productionRecipesLibrary["FlailOat"]));
                professionActivities.Add(new ACFlail(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.Barley, EconomyManager.instance.productionRecipesLibrary["FlailBarley"]));
                professionActivities.Add(new ACFlail(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.Rye, EconomyManager.instance.productionRecipesLibrary["FlailRye"]));
                professionActivities.Add(new ACFlail(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.Rice, EconomyManager.instance.productionRecipesLibrary["FlailRice"]));
                }
                // Twelve crops are planted at FarmingSpot. Each appears in exactly one of the two
                // ACHarvestCrops lists that follow: five in the scythe list and seven in the
                // normal list. A crop added here but left out of both lists would have no Farming
                // harvest entry from this method.
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Barley, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Oat, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Rye, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Wheat, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Rice, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Corn, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Cabbage, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Potato, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Parsnip, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Carrot, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Melon, StructureName.FarmingSpot, NPCProfessionName.Farming));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Pumpkin, StructureName.FarmingSpot, NPCProfessionName.Farming));

                //* Grains with scythes
                professionActivities.Add(new ACHarvestCrops(npc.AIAgent, 
                                                            new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Scythe)), 
                                                            new List<EquipmentName>{ EquipmentName.Tool }, 
                                                            "FarmingScythe", 
                                                            new List<CropName>{CropName.Barley, CropName.Oat, CropName.Rye, CropName.Wheat, CropName.Rice}, false, true, NPCProfessionName.Farming
                ));

                //* Root Plants
                professionActivities.Add(new ACHarvestCrops(npc.AIAgent,
                                                            new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Harvest)), 
                                                            new List<EquipmentName>{ EquipmentName.Tool }, 
                                                            "FarmingNormal", 
                                                            new List<CropName>{CropName.Corn, CropName.Cabbage, CropName.Potato, CropName.Parsnip, CropName.Carrot, CropName.Melon, CropName.Pumpkin}, false, true, NPCProfessionName.Farming
                ));

                //* Sick Crops
                professionActivities.Add(new ACRemoveSickCrop(npc.AIAgent, 
                                                            new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Harvest)),
                                                            null
                ));

                // Apple and pear trees are planted by both Farming and Foraging NPCs, each with
                // its own ACPlantTree instances. The sick-crop removal entry just above passes no
                // equipment.
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.AppleTree));
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.PearTree));
            break;
            // Fishing
            case NPCProfessionName.Fishing:
                // No Fishing entry is age-gated. Only net repair passes an equipment list, and
                // only net collection carries SFX data.
                professionActivities.Add(new ACCatchFish(npc.AIAgent, null, null));
                professionActivities.Add(new ACRepairFishingNet(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}));
                professionActivities.Add(new ACCollectFishFromFishingNet(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.FishingNet_Collect)), null));
            break;
            // Foraging
            case NPCProfessionName.Foraging:
                // ACCraftWithSteps receives 0.05f and 2 here, along with the SawHorse structure.
                // Papermaking's CollectWetPaper entry uses the same type with 0.2f, 4 and the
                // PaperSiv.
                professionActivities.Add(new ACCraftWithSteps(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.SawingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeWoodPlanks"], NPCProfessionName.Foraging, StructureName.SawHorse, 0.05f, 2)); 

                // Foragers plant eight tree types, which include both trees that Farming plants
                // (AppleTree and PearTree).
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.AppleTree));
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.BirchTree));
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.BlueberryBush));
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.MapleTree));
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.OakTree));
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.PearTree));
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.PoplarTree));
                professionActivities.Add(new ACPlantTree(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.Spruce));

                // Tree cutting is a single entry with no TreeName, unlike the planting entries
                // above, and it is the only Foraging entry besides plank making that needs the
                // Tool.
                professionActivities.Add(new ACCutTreeForager(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.TreeCuttingSFX), new List<EquipmentName>{EquipmentName.Tool}));
            break;
            // Glassmaking
            case NPCProfessionName.Glassmaking:
                // Only the GlassFurnace craft is adult-only. Sand digging and bottle heating are
                // open to every age group.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeGlass"], NPCProfessionName.Glassmaking, StructureName.GlassFurnace, 2));
                }
                // Sand digging passes 10800f. Smelting's clay digging uses the same
                // ACHarvestGround type, the same digging sound and the same value.
                professionActivities.Add(new ACHarvestGround(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.DiggingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.Sand, 10800f));
                // The resource heated is ResourceName.Glass, paired with the recipe key
                // MakeGlassBottle under OvenContext.Glassmaking.
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.Glass, EconomyManager.instance.productionRecipesLibrary["MakeGlassBottle"], OvenContext.Glassmaking, StructureName.BlastFurnace));
            break;
            // Graveyardkeeping
            case NPCProfessionName.Graveyardkeeping:
                // Both Graveyardkeeping entries are open to every age group. Only grave cleaning
                // needs the Tool.
                professionActivities.Add(new ACPickupNonFamilyNPCCorpse(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_General)), null));
                professionActivities.Add(new ACCleanGraveClergy(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.DiggingSFX), new List<EquipmentName>{EquipmentName.Tool}));
            break;
            // Herbalists
            case NPCProfessionName.Herbalism:
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Echinacea, StructureName.SmallHomegrowingPot, NPCProfessionName.Herbalism));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Dandellion, StructureName.SmallHomegrowingPot, NPCProfessionName.Herbalism));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Lavender, StructureName.SmallHomegrowingPot, NPCProfessionName.Herbalism));
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Mushroom, StructureName.SmallHomegrowingPot, NPCProfessionName.Herbalism));
                // The Cure herbs follow the same three-stage shape as Alchemy's potions: a Process
                // craft, a cauldron entry for ProcessedCureHerbs with CookCureHerbs, then Make
                // crafts. Here the crafting happens at the ApothecaryTable rather than the
                // AlchemistsWorkshop.
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.FlailingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["ProcessCureHerbs"], NPCProfessionName.Herbalism, StructureName.ApothecaryTable, 10, false, false, true));
                professionActivities.Add(new ACUseCauldron(npc.AIAgent, null, null, ResourceName.ProcessedCureHerbs, EconomyManager.instance.productionRecipesLibrary["CookCureHerbs"]));
                // All four Herbalism ACCraft entries pass 10 followed by false, false, true. This
                // is the same tail as Alchemy's Make crafts, apart from MakePhilosopherStone.
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSalve"], NPCProfessionName.Herbalism, StructureName.ApothecaryTable, 10, false, false, true));
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeBandage"], NPCProfessionName.Herbalism, StructureName.ApothecaryTable, 10, false, false, true));
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeCure"], NPCProfessionName.Herbalism, StructureName.ApothecaryTable, 10, false, false, true));
            break;
            // Inscription
            case NPCProfessionName.Inscription:
                // This case adds a single activity, and only for Adult or Old NPCs. Any other age
                // group gets an empty list.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.Writing), null, EconomyManager.instance.productionRecipesLibrary["MakeManuscript"], NPCProfessionName.Inscription, StructureName.WritingTable, 2, false, true, true));
                }
            break;
            // Jewelcrafting
            case NPCProfessionName.Jewelcrafting:
                // Gem cutting, the three melts and the three rod crafts are open to all ages, and
                // the crafts among them use trailing value 5. Only the jewelry crafts below are
                // gated, and they use 1.
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeGem"], NPCProfessionName.Jewelcrafting, StructureName.JewelcraftingTable, 5));
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.GoldIngot, EconomyManager.instance.productionRecipesLibrary["MeltGoldenIngot"], OvenContext.Jewelcrafting, StructureName.BlastFurnace));
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.SilverIngot, EconomyManager.instance.productionRecipesLibrary["MeltSilverIngot"], OvenContext.Jewelcrafting, StructureName.BlastFurnace));
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.BronzeIngot, EconomyManager.instance.productionRecipesLibrary["MeltBronzeIngot"], OvenContext.Jewelcrafting, StructureName.BlastFurnace));
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeBronzeRod"], NPCProfessionName.Jewelcrafting, StructureName.JewelcraftingTable, 5));
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSilverRod"], NPCProfessionName.Jewelcrafting, StructureName.JewelcraftingTable, 5));
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeGoldRod"], NPCProfessionName.Jewelcrafting, StructureName.JewelcraftingTable, 5));
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeBronzeJewelry"], NPCProfessionName.Jewelcrafting, StructureName.JewelcraftingTable, 1));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSilverJewelry"], NPCProfessionName.Jewelcrafting, StructureName.JewelcraftingTable, 1));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeGoldenJewelry"], NPCProfessionName.Jewelcrafting, StructureName.JewelcraftingTable, 1));
                }
            break;
            // Coinmaking
            case NPCProfessionName.Coinmaking:
                // Coinmaking is the only profession that passes ResourceName.TransmutedGold, here
                // with the MeltTransmutedGoldIngot key. The other three melts reuse the Art and
                // Jewelcrafting keys under OvenContext.Coinmaking.
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.TransmutedGold, EconomyManager.instance.productionRecipesLibrary["MeltTransmutedGoldIngot"], OvenContext.Coinmaking, StructureName.BlastFurnace));
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.GoldIngot, EconomyManager.instance.productionRecipesLibrary["MeltGoldenIngot"], OvenContext.Coinmaking, StructureName.BlastFurnace));
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.SilverIngot, EconomyManager.instance.productionRecipesLibrary["MeltSilverIngot"], OvenContext.Coinmaking, StructureName.BlastFurnace));
                professionActivities.Add(new ACHeatInOpenOven(npc.AIAgent, null, null, ResourceName.BronzeIngot, EconomyManager.instance.productionRecipesLibrary["MeltBronzeIngot"], OvenContext.Coinmaking, StructureName.BlastFurnace));
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    // The coin crafts are the only ACCraft calls with a trailing string (FakeGold,
                    // Gold, Silver, Copper), placed after three false booleans. Their integer
                    // values run 1, 1, 2, 3.
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeFakeGoldCoins"], NPCProfessionName.Coinmaking, StructureName.CoinmakingWorkshop, 1, false, false, false, "FakeGold"));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeGoldCoins"], NPCProfessionName.Coinmaking, StructureName.CoinmakingWorkshop, 1, false, false, false, "Gold"));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSilverCoins"], NPCProfessionName.Coinmaking, StructureName.CoinmakingWorkshop, 2, false, false, false, "Silver"));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeCopperCoins"], NPCProfessionName.Coinmaking, StructureName.CoinmakingWorkshop, 3, false, false, false, "Copper"));
                }
            break;
            // Leatherworking
            case NPCProfessionName.Leatherworking:
                // The saddle and the three boot styles are open to all ages; armor, heavy armor,
                // shield and shoes are adult-only. Every Leatherworking entry uses the
                // LeatherworkingTable, the clothing sound and trailing value 2.
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeHorseSaddle"], NPCProfessionName.Leatherworking, StructureName.LeatherworkingTable, 2)); 
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeDrawstringBoots"], NPCProfessionName.Leatherworking, StructureName.LeatherworkingTable, 2)); 
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeHighBoots"], NPCProfessionName.Leatherworking, StructureName.LeatherworkingTable, 2)); 
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeFrontLacedBoots"], NPCProfessionName.Leatherworking, StructureName.LeatherworkingTable, 2)); 
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeLeatherArmor"], NPCProfessionName.Leatherworking, StructureName.LeatherworkingTable, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeHeavyLeatherArmor"], NPCProfessionName.Leatherworking, StructureName.LeatherworkingTable, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeLeatherShield"], NPCProfessionName.Leatherworking, StructureName.LeatherworkingTable, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeLeatherShoes"], NPCProfessionName.Leatherworking, StructureName.LeatherworkingTable, 2));
                }
            break;
            // Masoning
            case NPCProfessionName.Masoning:
                // Stone and limestone blocks need Adult or Old, while tiles do not. All four
                // Masoning entries use ACCraftWithWoodBlock with the masoning sound and the Tool.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACCraftWithWoodBlock(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MasoningSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeStoneBlock"], NPCProfessionName.Masoning));
                    professionActivities.Add(new ACCraftWithWoodBlock(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MasoningSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeLimestoneBlock"], NPCProfessionName.Masoning));
                }
                professionActivities.Add(new ACCraftWithWoodBlock(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MasoningSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeStoneTile"], NPCProfessionName.Masoning));
                professionActivities.Add(new ACCraftWithWoodBlock(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MasoningSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeLimestoneTile"], NPCProfessionName.Masoning));
            break;
            // Milling
            case NPCProfessionName.Milling:
                // This is a single activity with no SFX data or equipment, open to every age
                // group.
                professionActivities.Add(new ACMillGrainToFlour(npc.AIAgent, null, null));
            break;
            // Mining
            case NPCProfessionName.Mining:
                // Emptying and supplying the mineshaft are open to all ages. Every digging entry,
                // including ACMineFromMineshaft, needs Adult or Old.
                professionActivities.Add(new ACEmptyMineshaft(npc.AIAgent, null, null));
                professionActivities.Add(new ACSupplyMineshaft(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["SupplyMineshaft"]));
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    // Each ACMine entry pairs a resource with the wall type that shares its name,
                    // for example CopperOre with MountainWallCopper. Six such pairs are added,
                    // followed by the mineshaft entry.
                    professionActivities.Add(new ACMine(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.CopperOre, WallName.MountainWallCopper));
                    professionActivities.Add(new ACMine(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.SilverOre, WallName.MountainWallSilver));
                    professionActivities.Add(new ACMine(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.GoldOre, WallName.MountainWallGold));
                    professionActivities.Add(new ACMine(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.IronOre, WallName.MountainWallIron));
                    professionActivities.Add(new ACMine(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.Stone, WallName.MountainWallStone));
                    professionActivities.Add(new ACMine(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.Limestone, WallName.MountainWallLimestone));
                    professionActivities.Add(new ACMineFromMineshaft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX), new List<EquipmentName>{EquipmentName.Tool}));
                }
            break;
            // Papermaking
            case NPCProfessionName.Papermaking:
                // The entire Papermaking case is adult-only, so a younger papermaker receives an
                // empty list.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    // The PaperMill and the PaperDrier each get a store entry and a collect entry.
                    // The resource (PaperMash or PaperStack) is passed only on the store side.
                    // Tanning reuses the same pair of types for the LeatherStretchingFrame.
                    professionActivities.Add(new ACStoreForWaitCrafting(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["LoadPaperMill"], ResourceName.PaperMash, NPCProfessionName.Papermaking, StructureName.PaperMill));
                    professionActivities.Add(new ACCollectForWaitCrafting(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["CollectPaperMash"], NPCProfessionName.Papermaking, StructureName.PaperMill));
                    professionActivities.Add(new ACCraftWithSteps(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.BashingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["CollectWetPaper"], NPCProfessionName.Papermaking, StructureName.PaperSiv, 0.2f, 4));
                    professionActivities.Add(new ACStoreForWaitCrafting(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.StretchLeather_On)), null, EconomyManager.instance.productionRecipesLibrary["LoadPaperDrier"], ResourceName.PaperStack, NPCProfessionName.Papermaking, StructureName.PaperDrier));
                    professionActivities.Add(new ACCollectForWaitCrafting(npc.AIAgent, new ActivitySFXData(null, new SFXData(SFXName.StretchLeather_Off)), null, EconomyManager.instance.productionRecipesLibrary["CollectPaperStack"], NPCProfessionName.Papermaking, StructureName.PaperDrier));
                }
            break;
            // Ropemaking
            case NPCProfessionName.Ropemaking:
                // Rope making and carpet weaving are both open to all ages. The carpet craft uses
                // the Loom, which Tailoring's MakeSilk also uses.
                professionActivities.Add(new ACMakeRope(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Ropewalk_Throw), SFXDefinitions.RopeMaking), null));
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.LoomOperating), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeCarpet"], NPCProfessionName.Ropemaking, StructureName.Loom, 2));
            break;
            // Smelting
            case NPCProfessionName.Smelting:
                // Bloomery work, the ingot crafts and clay digging are adult-only. Clay bricks and
                // brick baking, after this block, are open to everyone.
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACUseBloomeryFor(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeIronBloom"]));
                    professionActivities.Add(new ACUseBloomeryFor(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeCopperBloom"]));
                    professionActivities.Add(new ACUseBloomeryFor(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSilverBloom"]));
                    professionActivities.Add(new ACUseBloomeryFor(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeGoldBloom"]));

                    professionActivities.Add(new ACCraftWithWoodBlock(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.StoneBashingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSteelIngot"], NPCProfessionName.Smelting));
                    professionActivities.Add(new ACCraftWithWoodBlock(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.StoneBashingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeBronzeIngot"], NPCProfessionName.Smelting));
                    professionActivities.Add(new ACCraftWithWoodBlock(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.StoneBashingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSilverIngot"], NPCProfessionName.Smelting));
                    professionActivities.Add(new ACCraftWithWoodBlock(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.StoneBashingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeGoldIngot"], NPCProfessionName.Smelting));

                    professionActivities.Add(new ACHarvestGround(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.DiggingSFX), new List<EquipmentName>{EquipmentName.Tool}, ResourceName.Clay, 10800f));
                }
                professionActivities.Add(new ACCraftWithWoodBlock(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.MasoningSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeClayBrick"], NPCProfessionName.Smelting));
                // This reuses ACUseOven from Baking with the recipe pair BakeClayBrick and
                // OvenBakingBrick and ResourceName.Brick. It passes OvenContext.Furnace and
                // GenericActivityGerund.Burning where Baking passes Bakery and Baking.
                professionActivities.Add(new ACUseOven(npc.AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["BakeClayBrick"], EconomyManager.instance.productionRecipesLibrary["OvenBakingBrick"], ResourceName.Brick, OvenContext.Furnace, GenericActivityGerund.Burning, StructureName.Oven));
            break;
            // Tailoring
            case NPCProfessionName.Tailoring:
                // Silk, yarn and capes are open to all ages; clothes, fine clothes and robes need
                // Adult or Old. Yarn is the only Tailoring entry that passes null SFX data.
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.LoomOperating), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeSilk"], NPCProfessionName.Tailoring, StructureName.Loom, 2)); 
                professionActivities.Add(new ACCraft(npc.AIAgent, null, new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeYarn"], NPCProfessionName.Tailoring, StructureName.SpinningWheel, 2)); 
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeCape"], NPCProfessionName.Tailoring, StructureName.TailoringWorkshop, 2)); 
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeClothes"], NPCProfessionName.Tailoring, StructureName.TailoringWorkshop, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeFineClothes"], NPCProfessionName.Tailoring, StructureName.TailoringWorkshop, 2));
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingClothingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeRobe"], NPCProfessionName.Tailoring, StructureName.TailoringWorkshop, 2));
                }
            break;
            // Tanning
            case NPCProfessionName.Tanning:
                // The four soaking and log-handling entries take no equipment and are open to all
                // ages. Scraping and the stretching-frame store and collect pair are adult-only.
                professionActivities.Add(new ACSoakHide(npc.AIAgent, null, null));
                professionActivities.Add(new ACGetSoakedHide(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Water_SplashOut)), null));
                professionActivities.Add(new ACPutHideOnLog(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.TanningLogPutOn)), null));
                professionActivities.Add(new ACTakeHideFromLog(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.TanningLogPutOff)), null));
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, new SFXData(SFXName.ScrapingLeather)), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["CleanHide"], NPCProfessionName.Tanning, StructureName.LeatherScrapingLog, 2));
                    professionActivities.Add(new ACStoreForWaitCrafting(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.StretchLeather_On)), null, EconomyManager.instance.productionRecipesLibrary["LoadLeatherstretchingFrame"], ResourceName.Leather, NPCProfessionName.Tanning, StructureName.LeatherStretchingFrame));
                    professionActivities.Add(new ACCollectForWaitCrafting(npc.AIAgent, new ActivitySFXData(null, new SFXData(SFXName.StretchLeather_Off)), null, EconomyManager.instance.productionRecipesLibrary["CollectLeather"], NPCProfessionName.Tanning, StructureName.LeatherStretchingFrame));
                }
            break;
            // Winemaking
            case NPCProfessionName.Winemaking:
                // Grapes follow the same Trellis plant-and-harvest pattern as hops under Brewing,
                // with "Winemaking" in the harvest string slot.
                professionActivities.Add(new ACPlantCrop(npc.AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, CropName.Grape, StructureName.Trellis, NPCProfessionName.Winemaking));
                professionActivities.Add(new ACHarvestCrops(npc.AIAgent, 
                                                            new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Harvest)), 
                                                            new List<EquipmentName>{ EquipmentName.Tool }, 
                                                            "Winemaking", 
                                                            new List<CropName>{CropName.Grape}, false, true, NPCProfessionName.Winemaking
                ));
                // The first half of this case builds the mead barrel chain. Fill and continue-fill
                // are open to all ages, while the ferment, seal and collect entries are
                // adult-only. The integers passed descend in the order added: 9, 8, then 7, 6, 5.
                professionActivities.Add(new ACFillBrewingBarrel(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Water_Pour)), null, ResourceName.MeadBarrel, EconomyManager.instance.productionRecipesLibrary["LoadBarrelWithHoney"], 1, StructureName.BrewingStation, 9, true, NPCProfessionName.Winemaking)); 
                // Fill and continue-fill share the LoadBarrelWithHoney recipe, the MeadBarrel
                // resource, the BrewingStation and the value 1.
                professionActivities.Add(new ACContinueFillBrewingBarrel(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Water_Pour)), null, ResourceName.MeadBarrel, EconomyManager.instance.productionRecipesLibrary["LoadBarrelWithHoney"], 1, StructureName.BrewingStation, 8, NPCProfessionName.Winemaking));
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    // Both resource arguments are MeadBarrel, whereas Brewing passes FermentedWort
                    // and then BeerBarrel. This entry passes 1800f where the Brewing one passes
                    // 900f.
                    professionActivities.Add(new ACHideBrewingBarrelToFerment(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Cloth_Move)), null, ResourceName.MeadBarrel, ResourceName.MeadBarrel, 1800f, StructureName.BrewingStation, 7, NPCProfessionName.Winemaking));
                    professionActivities.Add(new ACSealFullBrewingBarrel(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.BuildingSFX, new SFXData(SFXName.Drop_Wood)), new List<EquipmentName>() { EquipmentName.Tool }, ResourceName.MeadBarrel, StructureName.BrewingStation, NPCProfessionName.Winemaking, 6));
                    professionActivities.Add(new ACCollectSealedBrewingBarrel(npc.AIAgent, null, null, ResourceName.MeadBarrel, EconomyManager.instance.productionRecipesLibrary["CollectMeadBarrel"], StructureName.BrewingStation, 5));
                }
                // The grape chain runs through the GrapeMashingTub with integers 12, 11, 10 and 9.
                // The wine barrel entries then use 8 down to 5, the same values 9 to 5 that the
                // mead chain uses.
                professionActivities.Add(new ACFillMashingTub(npc.AIAgent, null, null, StructureName.GrapeMashingTub, ResourceName.Grapes, EconomyManager.instance.productionRecipesLibrary["LoadMashingTub"], 12, NPCProfessionName.Winemaking));
                professionActivities.Add(new ACMashContent(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.GrapeMashing), null, StructureName.GrapeMashingTub, ResourceName.Grapes, ResourceName.WineBarrel, 11, NPCProfessionName.Winemaking));
                // ACPourIntoMashingTubBarrel is the only mashing entry with a float argument
                // (7200f), and it passes null in the slot just before that float.
                professionActivities.Add(new ACPourIntoMashingTubBarrel(npc.AIAgent, null, null, StructureName.GrapeMashingTub, ResourceName.Grapes, ResourceName.WineBarrel, null, 7200f, 10, NPCProfessionName.Winemaking));
                professionActivities.Add(new ACCollectFromMashingTubBarrel(npc.AIAgent, null, null, StructureName.GrapeMashingTub, ResourceName.Grapes, EconomyManager.instance.productionRecipesLibrary["CollectGrapeJuice"], 9, NPCProfessionName.Winemaking));
                // The grape-juice fill passes false where both other ACFillBrewingBarrel calls
                // pass true. It also passes 4, matching Brewing's wort fill, where the mead fill
                // passes 1.
                professionActivities.Add(new ACFillBrewingBarrel(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Water_Pour)), null, ResourceName.WineBarrel, EconomyManager.instance.productionRecipesLibrary["LoadBarrelWithGrapeJuice"], 4, StructureName.BrewingStation, 8, false, NPCProfessionName.Winemaking));
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACHideBrewingBarrelToFerment(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.Cloth_Move)), null, ResourceName.WineBarrel, ResourceName.WineBarrel, 1800f, StructureName.BrewingStation, 7, NPCProfessionName.Winemaking));
                    professionActivities.Add(new ACSealFullBrewingBarrel(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.BuildingSFX, new SFXData(SFXName.Drop_Wood)), new List<EquipmentName>() { EquipmentName.Tool }, ResourceName.WineBarrel, StructureName.BrewingStation, NPCProfessionName.Winemaking, 6));
                    professionActivities.Add(new ACCollectSealedBrewingBarrel(npc.AIAgent, null, null, ResourceName.WineBarrel, EconomyManager.instance.productionRecipesLibrary["CollectWineBarrel"], StructureName.BrewingStation, 5));
                }
            break;
            // Hunting
            case NPCProfessionName.Hunting:
                // Feeder refilling and trap reloading are open to every age group. Hunting trapped
                // or wild animals and occupying a hideout need Adult or Old.
                professionActivities.Add(new ACFillForestFeeder(npc.AIAgent, new ActivitySFXData(new SFXData(SFXName.FeederRefill)), null));
                professionActivities.Add(new ACReloadTrap(npc.AIAgent, null, null));
                if(IsOfAgeGroup(ageGroup, NPCAgeGroup.Adult | NPCAgeGroup.Old)) {
                    professionActivities.Add(new ACHuntTrappedAnimal(npc.AIAgent, null, null));
                    professionActivities.Add(new ACOccupyHideout(npc.AIAgent, null, null));
                    professionActivities.Add(new ACHuntWildAnimal(npc.AIAgent, null, null));
                }
            break;
            // Acting
            case NPCProfessionName.Acting:
                // Unlike every other gate in this method, this is an inequality against Young
                // rather than the Adult | Old overlap test. Any age group value other than exactly
                // Young receives the three theatre activities.
                if(npc.ageGroup != NPCAgeGroup.Young) {
                    professionActivities.Add(new ACEmptyTheatre(npc.AIAgent, null, null));
                    professionActivities.Add(new ACEmptyTheatreAfterPlay(npc.AIAgent, null, null));
                    professionActivities.Add(new ACPlayAtTheatre(npc.AIAgent, null, null));
                }
            break;
            // Architecture
            case NPCProfessionName.Architecture:
                // Architecture differs from Carpenting only in the repair kit recipe key and the
                // BuildableTierName passed to ACBuildBlueprint.
                professionActivities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.CraftingSFX), new List<EquipmentName>{EquipmentName.Tool}, EconomyManager.instance.productionRecipesLibrary["MakeAdvancedRepairKit"], NPCProfessionName.Architecture, StructureName.BuildersDesk, 5, false, true, true));
                professionActivities.Add(new ACBuildBlueprint(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.BuildingSFX), new List<EquipmentName>{EquipmentName.Tool}, BuildableTierName.Architect));
            break;
        }
        
        // The list is returned as built, with no filtering or sorting. Its order is the order of
        // the Add calls in the chosen case.
        return professionActivities;
    }

    /// <summary>
    /// Restores a profession from save data. The stored value is first passed through
    /// VersionPatchUtilities. A result of Undefined yields null rather than an exception; otherwise
    /// the definition is fetched, wrapped and given the save record.
    /// </summary>
    public NPCProfession RestoreNPCProfession(NPCProfessionSaveData saveData) {
        NPCProfessionName professionName = VersionPatchUtilities.LoadNPCProfessionNameValue(saveData.professionType); // for patching

        // Callers of this method must handle a null result. CreateNPCProfession below has no such
        // branch.
        if(professionName == NPCProfessionName.Undefined) {
            return null;
        }

        // The saved level goes to the constructor, and the full save record is applied only
        // afterwards by LoadSaveData. A converted name with no loaded asset throws
        // KeyNotFoundException from the dictionary indexer.
        var profession = new NPCProfession(this.professionDefinitionLib[professionName], saveData.professionLvl);

        // MoveNext is called once and the enumerator is then discarded, so LoadSaveData advances
        // by a single step here. Anything it would do beyond that first step is not run from this
        // call, and the bool result of MoveNext is ignored.
        profession.LoadSaveData(saveData).MoveNext();

        return profession;
    }

    /// <summary>
    /// Creates a new profession at the given level, 0 by default. Unlike RestoreNPCProfession it
    /// has no Undefined branch, so a name without a loaded definition throws KeyNotFoundException
    /// instead of returning null.
    /// </summary>
    public NPCProfession CreateNPCProfession(NPCProfessionName name, int lvl = 0)
    {
        var profession = new NPCProfession(this.professionDefinitionLib[name], lvl);
        // New professions skip LoadSaveData and step AfterLoadingFinished once instead. Both
        // creation paths therefore advance exactly one enumerator by one step before returning.
        profession.AfterLoadingFinished().MoveNext();
        return profession;
    }

    /// <summary>
    /// This and the two accessors below each index the dictionary directly and return one field of
    /// the asset as stored. A name with no loaded definition makes them throw KeyNotFoundException.
    /// </summary>
    public Sprite GetProfessionIcon(NPCProfessionName name) {
        return this.professionDefinitionLib[name].professionIcon;
    }

    public SocialClassType GetProfessionFamilyType(NPCProfessionName name) {
        return this.professionDefinitionLib[name].classType;
    }

    public NPCProfessionTier GetProfessionTier(NPCProfessionName name) {
        return this.professionDefinitionLib[name].tier;
    }

    /// <summary>
    /// Builds a new dictionary of definitions whose classType equals the argument and that are not
    /// unobtainable. When onlyModuleRestricted is true, definitions whose IsModuleRestricted
    /// returns true are skipped. When it is false, module restriction is not checked at all.
    /// </summary>
    public Dictionary<NPCProfessionName, ProfessionDefinition> GetProfessionsOfType(SocialClassType classType, bool onlyModuleRestricted) {
        // A new dictionary is returned on every call, so adding to or removing from it leaves
        // professionDefinitionLib unchanged. Its values are the same asset objects, not copies, so
        // changes made through them are seen everywhere.
        var professionsOfType = new Dictionary<NPCProfessionName, ProfessionDefinition>();
        foreach(var pair in this.professionDefinitionLib) {
            // The restriction check runs first, so when the flag is true a restricted definition
            // is skipped whatever its class or obtainability.
            if(onlyModuleRestricted && pair.Value.IsModuleRestricted())
                continue;
            
            // For example, with a classType X and the flag false, an unobtainable definition of
            // class X is left out. An obtainable one of class X is added even if it is
            // module-restricted.
            if(pair.Value.IsUnobtainable() == false && pair.Value.classType == classType)
                professionsOfType.Add(pair.Key, pair.Value);
        }
        // When nothing matches, this returns an empty dictionary, never null.
        return professionsOfType;
    }
}
