/*
 * Wraps BaseNPCs as WorldNPCs for NPCFactory. It gives each one an inventory suited to its
 * organization type and inherits professions from the parents, scaled by age. It then adds the
 * organization's family professions and age-based skills, assigns a new id and registers the NPC
 * in worldNPCDB. The partner variant builds a parentless WorldNPC and links it to its partner both
 * ways. Restoring reuses the saved id and inventory type and needs the BaseNPC to be in baseNPCDB
 * already.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldNPCSubFactory
{

    public WorldNPCSubFactory()
    {

    }

    public WorldNPC GenerateWorldNPC(BaseNPC baseNPC, BaseNPC parent1, BaseNPC parent2, OrganizationTypeClassification organizationTypeClassification, int professionLvl)
    {
        WorldNPC worldNPC = new WorldNPC();
        worldNPC.SetBaseNPC(baseNPC);

        // True when at least one parent is given.
        bool hasParents = !(parent1 == null && parent2 == null);

        // Tax collection, caravan and delivery organizations get their own inventory types; every
        // other type gets the plain NPC inventory.
        if (organizationTypeClassification.organizationType == OrganizationType.TaxCollection)
        {
            worldNPC.inventory = EconomyManager.instance.CreateInventory(InventoryType.Collector, worldNPC);
        }
        else if (organizationTypeClassification.organizationType == OrganizationType.Caravan)
        {
            worldNPC.inventory = EconomyManager.instance.CreateInventory(InventoryType.Caravan, worldNPC);
        }
        else if (organizationTypeClassification.organizationType == OrganizationType.Delivery)
        {
            worldNPC.inventory = EconomyManager.instance.CreateInventory(InventoryType.DeliveryCart, worldNPC);
        }
        else
        {
            worldNPC.inventory = EconomyManager.instance.CreateInventory(InventoryType.NPC, worldNPC);
        }

        //Calculate probability-function that based on the age of the children, as well as the profession of the parents, give a likelihood that the children will have the same profession as one of the parents:
        float probabilityLikeParent = 0;
        // The weight grows with age. Below adulthood it rises from 0 toward 0.5, so age 8 with
        // adulthood at 16 gives 0.25. During adulthood it adds 0.05 per year, so age 20 gives 0.7,
        // and it passes 1 after ten years. Old NPCs get a random value from 1 to 1.3.
        uint age = worldNPC.baseNPC.GetAgeInYears();

        if (age < NPCManager.instance.GetAdulthoodStartAge())
        {
            probabilityLikeParent = (age / (float)NPCManager.instance.GetAdulthoodStartAge()) * 0.5f;
        }
        else if (age < NPCManager.instance.GetOldStartAge())
        {
            probabilityLikeParent = 0.5f + (((age - (float)NPCManager.instance.GetAdulthoodStartAge()) / 10f) * 0.5f);
        }
        else
        {
            probabilityLikeParent = UnityEngine.Random.Range(1f, 1.3f);
        }

        if (hasParents)
        {
            //Notice that both parents are inheriting professions from the other
            if (parent1 != null && parent1.worldNPC != null)
            {
                foreach (var pair in parent1.worldNPC.professions)
                {
                    // Uses the higher level when both parents share a profession. A level L above
                    // 1 becomes 1 + (int)((L − 1) × weight), so L of 5 with a weight of 0.7 gives
                    // 1 + 2 = 3. A level of 1 or lower gives 1.
                    int levelModifier = pair.Value.GetProfessionLvl();
                    if (parent2 != null && parent2.worldNPC != null)
                    {
                        if (parent2.worldNPC.professions.TryGetValue(pair.Key, out NPCProfession otherParentProfession))
                        {
                            levelModifier = Mathf.Max(levelModifier, otherParentProfession.GetProfessionLvl());
                        }
                    }
                    levelModifier = levelModifier > 1 ? (int)((levelModifier - 1) * probabilityLikeParent) : 0;
                    worldNPC.AddProfession(NPCManager.instance.CreateNPCProfession(pair.Key, 1 + levelModifier));
                }
            }

            if (parent2 != null && parent2.worldNPC != null)
            {
                foreach (var pair in parent2.worldNPC.professions)
                {
                    // Skips professions already inherited through parent1, whose level already
                    // took both parents into account.
                    if (!worldNPC.professions.ContainsKey(pair.Key))
                    {
                        int levelModifier = pair.Value.GetProfessionLvl();
                        if (parent1 != null && parent1.worldNPC != null)
                        {
                            if (parent1.worldNPC.professions.TryGetValue(pair.Key, out NPCProfession otherParentProfession))
                            {
                                levelModifier = Mathf.Max(levelModifier, otherParentProfession.GetProfessionLvl());
                            }
                        }
                        levelModifier = levelModifier > 1 ? (int)((levelModifier - 1) * probabilityLikeParent) : 0;
                        worldNPC.AddProfession(NPCManager.instance.CreateNPCProfession(pair.Key, 1 + levelModifier));
                    }
                }
            }

        }

        //Now add profession from family template which might duplicate professions from parents. In case of noble families, all npcs will need a profession
        for (int i = 0; i < organizationTypeClassification.familyProfessions.Count; i++)
        {
            NPCProfessionName professionName = organizationTypeClassification.familyProfessions[i];
            if (professionName != NPCProfessionName.Undefined && !worldNPC.professions.ContainsKey(professionName))
            {
                // Integer Random.Range excludes the upper bound, so level 1 with a high maximum
                // gives 1 or 2, and equal bounds return that bound. Professions inherited from
                // parents keep their level.
                worldNPC.AddProfession(NPCManager.instance.CreateNPCProfession(professionName, UnityEngine.Random.Range(professionLvl, Mathf.Min((professionLvl + 2), GameManager.instance.gameSettings.maxProfessionLevel))));
            }
        }

        if (worldNPC.baseNPC.ageGroup != NPCAgeGroup.Young)
        {
            HashSet<Skills.SkillName> skillsToAdd = NPCManager.instance.skillFactory.GetSkillsFromAdulthood();
            worldNPC.AddSkills(skillsToAdd);
        }

        if (worldNPC.baseNPC.GetSocialClassType() == SocialClassType.Artisan || worldNPC.baseNPC.GetSocialClassType() == SocialClassType.Noble)
        {
            // Reading and Writing go only to artisans and nobles strictly older than the
            // threshold.
            if (worldNPC.baseNPC.GetAgeInYears() > NPCManager.instance.npcData.readingWritingAgeThreshold)
            {
                worldNPC.AddSkill(Skills.SkillName.Reading);
                worldNPC.AddSkill(Skills.SkillName.Writing);
            }
        }

        // Registration comes last, so the stored entry already has its inventory, professions and
        // skills.
        worldNPC.id = NPCManager.instance.worldNPCDB.GetNewID();
        worldNPC.lastCheckAge = baseNPC.GetAgeInYears();
        NPCManager.instance.worldNPCDB.AddToDB(worldNPC.id, worldNPC);

        return worldNPC;
    }

    /// <summary>
    /// Since no parents are passed, the partner inherits no professions and gets only the family
    /// ones at startingProfessionLvl.
    /// </summary>
    public WorldNPC GeneratePartnerWorldNPC(BaseNPC baseNPCOfPartner, WorldNPC worldNPCToBePartnerOf, OrganizationTypeClassification organizationTypeClassification, int startingProfessionLvl)
    {
        WorldNPC partner = GenerateWorldNPC(baseNPCOfPartner, null, null, organizationTypeClassification, startingProfessionLvl);

        worldNPCToBePartnerOf.SetRomance(partner);
        partner.SetRomance(worldNPCToBePartnerOf);
        worldNPCToBePartnerOf.SetPartner(partner);
        partner.SetPartner(worldNPCToBePartnerOf);

        return partner;
    }

    public WorldNPC RestoreWorldNPC(WorldNPCSaveData saveData)
    {
        WorldNPC worldNPC = new WorldNPC();

        // The BaseNPC must already have been restored into baseNPCDB.
        BaseNPC baseNPC = NPCManager.instance.baseNPCDB.GetItemByID(saveData.baseID);

        worldNPC.SetBaseNPC(baseNPC);

        InventoryType inventoryType = (InventoryType)saveData.inventorySaveData.type;
        worldNPC.inventory = EconomyManager.instance.CreateInventory(inventoryType, worldNPC);

        // Adulthood skills are added before the save data is applied.
        if (worldNPC.baseNPC.ageGroup != NPCAgeGroup.Young)
        {
            HashSet<Skills.SkillName> skillsToAdd = NPCManager.instance.skillFactory.GetSkillsFromAdulthood();
            worldNPC.AddSkills(skillsToAdd);
        }

        // LoadSaveData returns an enumerator that is advanced once, so only the part before its
        // first yield runs here.
        worldNPC.LoadSaveData(saveData).MoveNext();

        //We need to use the previous id to connect the species, family member and the world npcs combined:
        worldNPC.id = saveData.id;

        // The restored NPC is returned without being added to worldNPCDB.
        return worldNPC;
    }
}
