/*
 * Indexes every SkillDefinition asset by skill name at construction and answers icon,
 * fighting-skill and learn-type queries from that index. Separately, CreateActivitiesForSkill maps
 * a skill to the AI activities an NPC gains from it. It chooses variants by the NPC's organization
 * type and fetches recipes by string key from the economy manager's recipe library. Lookups that
 * use the indexer throw for a skill that has no asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Skills
{
    public class SkillFactory
    {
        /// <summary>
        /// Filled once by the constructor; the lookup methods depend on it.
        /// </summary>
        private Dictionary<SkillName, SkillDefinition> skillDefinitionLib;

        public SkillFactory()
        {
            CreateSkillLib();
        }

        private void CreateSkillLib()
        {
            skillDefinitionLib = new Dictionary<SkillName, SkillDefinition>();

            var skillDefinitions = Resources.LoadAll<SkillDefinition>("ScriptableObjects/SkillDefinitions");
            foreach (var skillDefinition in skillDefinitions)
            {
                // Add throws if two assets share a skillName.
                skillDefinitionLib.Add(skillDefinition.skillName, skillDefinition);
            }
        }


        /// <summary>
        /// Returns a new list on each call. An NPC without an active organization gets an empty
        /// list, so its skills give no activities.
        /// </summary>
        public List<AIActivity> CreateActivitiesForSkill(ActiveNPC npc, SkillName skill)
        {
            var activities = new List<AIActivity>();
            var activeOrganization = npc.GetActiveOrganization();
            if (activeOrganization == null)
            {
                return activities;
            }

            var ruler = activeOrganization.GetOrganizationOwner();
            // Organization type selects the Clergy building variants and adds library study to
            // Reading.
            var organizationType = activeOrganization.GetOrganizationType();
            switch (skill)
            {
                // Undefined logs an error and adds nothing. Consecration and any skill without a
                // case also add nothing.
                case SkillName.Undefined:
                    Logger.LogAllError("Adding undefined skill");
                    break;
                // Cooking gives the cauldron meal chain, crafting on the churn and the cooking
                // table, and one cauldron job per listed resource. Recipe keys must match names in
                // productionRecipesLibrary.
                case SkillName.Cooking:
                    activities.Add(new ACStoreCookingIngredientInCauldronByFamily(npc.AIAgent, new ActivitySFXData(null,
                        SFXDefinitions.CookingSFX, null, null), new List<EquipmentName> { EquipmentName.Tool }, 3));
                    activities.Add(new ACCookIngredientInCauldron(npc.AIAgent, new ActivitySFXData(null,
                        SFXDefinitions.CookingSFX, null, null), new List<EquipmentName> { EquipmentName.Tool }, 2));
                    activities.Add(new ACFinishMeal(npc.AIAgent, new ActivitySFXData(null,
                        SFXDefinitions.CookingSFX, null, null), null, 1));
                    activities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, new SFXData(SFXName.ChurningButter,
                        0.0f, 0.0f, true), null, null), null, EconomyManager.instance.productionRecipesLibrary["MakeButter"],
                        NPCProfessionName.Undefined, StructureName.Churn, 2));
                    activities.Add(new ACCraft(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.BashingSFX, null, null), null,
                        EconomyManager.instance.productionRecipesLibrary["MakeCheese"], NPCProfessionName.Undefined, StructureName.CookingTable, 2));

                    activities.Add(new ACUseCauldron(npc.AIAgent, null, null, ResourceName.WaterCasket, EconomyManager.instance.productionRecipesLibrary["CookWater"]));
                    activities.Add(new ACUseCauldron(npc.AIAgent, null, null, ResourceName.Hops, EconomyManager.instance.productionRecipesLibrary["CookHops"]));
                    activities.Add(new ACUseCauldron(npc.AIAgent, null, null, ResourceName.Milk, EconomyManager.instance.productionRecipesLibrary["CookMilk"]));
                    activities.Add(new ACUseCauldron(npc.AIAgent, null, null, ResourceName.Honey, EconomyManager.instance.productionRecipesLibrary["CookHoney"]));
                    break;
                // Clergy members get the clergy remove/build pair and everyone else the regular
                // pair. Both groups also get the unowned-structure pair.
                case SkillName.Building:
                    if (organizationType == OrganizationType.Clergy)
                    {
                        activities.Add(new ACRemoveStructureClergy(npc.AIAgent, new ActivitySFXData(null,
                            SFXDefinitions.BuildingSFX, null, null), new List<EquipmentName> { EquipmentName.Tool }));
                        activities.Add(new ACBuildBlueprintClergy(npc.AIAgent, new ActivitySFXData(null,
                            SFXDefinitions.BuildingSFX, null, null), new List<EquipmentName> { EquipmentName.Tool }, BuildableTierName.Default));
                    }
                    else
                    {
                        activities.Add(new ACRemoveStructure(npc.AIAgent, new ActivitySFXData(null,
                            SFXDefinitions.BuildingSFX, null, null), new List<EquipmentName> { EquipmentName.Tool }));
                        activities.Add(new ACBuildBlueprint(npc.AIAgent, new ActivitySFXData(null,
                            SFXDefinitions.BuildingSFX, null, null), new List<EquipmentName> { EquipmentName.Tool }, BuildableTierName.Default));
                    }

                    activities.Add(new ACRemoveUnownedStructure(npc.AIAgent, new ActivitySFXData(null,
                        SFXDefinitions.BuildingSFX, null, null), new List<EquipmentName> { EquipmentName.Tool }));
                    activities.Add(new ACBuildUnownedBlueprint(npc.AIAgent, new ActivitySFXData(null,
                        SFXDefinitions.BuildingSFX, null, null), new List<EquipmentName> { EquipmentName.Tool }, BuildableTierName.Default));
                    break;
                // Every reader gets book reading. Clergy members also get a chair study activity
                // for Reading that costs one Manuscript.
                case SkillName.Reading:
                    activities.Add(new ACReadBook(npc.AIAgent, null, null, 10800f));
                    if (organizationType == OrganizationType.Clergy)
                    {
                        var libraryOpenedHours = ClergyManager.instance.GetLibraryOpenedHours();

                        // The value after the skill name is 10 times the library's open hours
                        // times 60 times 60, e.g. 8 hours gives 288000.
                        activities.Add(new ACLearnSkillWithChair(npc.AIAgent, null, null, SkillName.Reading,
                            10 * libraryOpenedHours * 60 * 60, 5,
                            new ActivityTransaction(new List<ResourceCostTuple>
                            {
                                new ResourceCostTuple(ResourceName.Manuscript, 1)
                            }),
                            true, true));
                    }

                    break;
                // Woodcutting gives both tree cutting and tree removal, each with the Tool
                // equipment list.
                case SkillName.Woodcutting:
                    activities.Add(new ACCutTree(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.TreeCuttingSFX,
                        null, null), new List<EquipmentName>
                        {
                            EquipmentName.Tool
                        }));
                    activities.Add(new ACRemoveTree(npc.AIAgent, new ActivitySFXData(null, SFXDefinitions.TreeCuttingSFX,
                        null, null), new List<EquipmentName>
                        {
                            EquipmentName.Tool
                        }));
                    break;
                case SkillName.Consecration:
                    break;
            }

            return activities;
        }

        /// <summary>
        /// Throws KeyNotFoundException if the skill has no definition asset.
        /// </summary>
        public Sprite GetSkillIcon(SkillName name)
        {
            return skillDefinitionLib[name].skillIcon;
        }

        /// <summary>
        /// Returns a new set of skills whose learn type is AdultHood; the set is empty if none
        /// match.
        /// </summary>
        public HashSet<SkillName> GetSkillsFromAdulthood()
        {
            var filteredSkills = new HashSet<SkillName>();
            foreach (var keyValuePair in skillDefinitionLib)
            {
                if (keyValuePair.Value.skillLearnType != SkillLearnType.AdultHood)
                {
                    continue;
                }

                filteredSkills.Add(keyValuePair.Key);
            }

            return filteredSkills;
        }

        /// <summary>
        /// Throws KeyNotFoundException if the skill has no definition asset.
        /// </summary>
        public bool IsFightingSkill(SkillName skillName)
        {
            return skillDefinitionLib[skillName].isFightingSkill;
        }
    }
}
