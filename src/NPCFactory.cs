/*
 * Creates NPCs and their organizations by chaining three NPC sub-factories (base, world, active)
 * and three organization sub-factories, and holds the surname pools that name new families. The
 * constructor loads noble, peasant and shared surname files from Resources. AfterLoadingFinished
 * then takes existing organization names out of the unique pools, so it has to run after the base
 * organization database is filled. Template generation builds BaseNPCs first, wraps them as
 * WorldNPCs, then creates the BaseOrganization and WorldOrganization, and only after that assigns
 * origin and married-in organizations. Save restoration and active-object creation are passed
 * straight to the matching sub-factory.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

public class NPCFactory
{
    /// <summary>
    /// Each unique pool loses a name as it is drawn, so no two families share a surname while names
    /// remain in it.
    /// </summary>
    List<string> lastPeasantNamesUnique = null;
    List<string> lastNobleNamesUnique = null;
    /// <summary>
    /// The full pools are filled once and never shrink. GenerateNPCLastName falls back to them,
    /// repeats allowed, when the matching unique pool is empty.
    /// </summary>
    List<string> lastPeasantNames = null;
    List<string> lastNobleNames = null;
    /// <summary>
    /// Maps each profession to a number: Ropemaking maps to 1 and every other listed profession
    /// maps to 2.
    /// </summary>
    public Dictionary<NPCProfessionName, int> standardFamilySize = new Dictionary<NPCProfessionName, int>()
    {
        { NPCProfessionName.Blacksmithing, 2 },
        { NPCProfessionName.Glassmaking, 2 },
        { NPCProfessionName.Leatherworking, 2 },
        { NPCProfessionName.Bowmaking, 2 },
        { NPCProfessionName.Ropemaking, 1 },
        { NPCProfessionName.Brewing, 2 },
        { NPCProfessionName.Masoning, 2 },
        { NPCProfessionName.Smelting, 2 },
        { NPCProfessionName.Butchering, 2 },
        { NPCProfessionName.Mining, 2 },
        { NPCProfessionName.Tailoring, 2 },
        { NPCProfessionName.Tanning, 2 },
        { NPCProfessionName.Fishing, 2 },
        { NPCProfessionName.Milling, 2 },
        { NPCProfessionName.Baking, 2 },
        { NPCProfessionName.Foraging, 2 },
        { NPCProfessionName.Farming, 2 },
        { NPCProfessionName.Alchemy, 2 },
        { NPCProfessionName.Art, 2 },
        { NPCProfessionName.Acting, 2 },
        { NPCProfessionName.HorseTraining, 2 },
        { NPCProfessionName.Jewelcrafting, 2 },
        { NPCProfessionName.Law, 2 },
        { NPCProfessionName.Politics, 2 },
        { NPCProfessionName.Officership, 2 },
        { NPCProfessionName.Beekeeping, 2 },
        { NPCProfessionName.Hunting, 2 },
        { NPCProfessionName.Carpenting, 2 },
        { NPCProfessionName.Architecture, 2 },
    };

    GameObject NPCSpeechBubble;
    GameObject NPCProgressBar;
    GameObject NPCShadow;

    public BaseNPCSubFactory baseNpcSubFactory;
    private WorldNPCSubFactory worldNpcSubFactory;
    private ActiveNPCSubFactory activeNpcSubFactory;

    private BaseOrganizationSubFactory baseOrganizationSubFactory;
    public WorldOrganizationSubFactory worldOrganizationSubFactory;
    private ActiveOrganizationSubFactory activeOrganizationSubFactory;

    /// <summary>
    /// The compute shader goes to both the base NPC and the world organization sub-factory, and the
    /// active NPC sub-factory receives this factory itself. Surnames load last, so the name pools
    /// are ready as soon as the constructor returns.
    /// </summary>
    public NPCFactory(GameObject NPCprefab, ComputeShader npcVisualShader)
    {
        baseNpcSubFactory = new BaseNPCSubFactory(npcVisualShader);
        worldNpcSubFactory = new WorldNPCSubFactory();
        activeNpcSubFactory = new ActiveNPCSubFactory(NPCprefab, this);

        baseOrganizationSubFactory = new BaseOrganizationSubFactory();
        worldOrganizationSubFactory = new WorldOrganizationSubFactory(npcVisualShader);
        activeOrganizationSubFactory = new ActiveOrganizationSubFactory();

        LoadSurnames();
    }

    /// <summary>
    /// Strips carriage returns and spaces from both ends. This removes the '\r' left behind when a
    /// file with CRLF line endings is split on '\n', so "Smith\r" becomes "Smith". Tabs and other
    /// whitespace are kept.
    /// </summary>
    public static string TrimName(string inputName)
    {
        return inputName.Trim(new char[] { '\r', ' ' });
    }

    /// <summary>
    /// Reads every text asset in the three surname folders, one name per line. Shared names go into
    /// both sets. The HashSets drop duplicates within and across files, so each list built at the
    /// end holds each name once.
    /// </summary>
    private void LoadSurnames()
    {
        TextAsset[] noblesFiles = Resources.LoadAll<TextAsset>("Names/Surnames/Noble/");
        TextAsset[] peasantFiles = Resources.LoadAll<TextAsset>("Names/Surnames/Peasant/");
        TextAsset[] sharedFiles = Resources.LoadAll<TextAsset>("Names/Surnames/Shared/");

        HashSet<string> nobleNames = new HashSet<string>();
        HashSet<string> peasantNames = new HashSet<string>();
        foreach (TextAsset nobleFile in sharedFiles)
        {
            string[] nameStrings = nobleFile.text.Split("\n");
            for (int i = 0; i < nameStrings.Length; i++)
            {
                string trimmedName = TrimName(nameStrings[i]);
                nobleNames.Add(trimmedName);
                peasantNames.Add(trimmedName);
            }
        }
        foreach (TextAsset nobleFile in noblesFiles)
        {
            string[] nameStrings = nobleFile.text.Split("\n");
            for (int i = 0; i < nameStrings.Length; i++)
            {
                string trimmedName = TrimName(nameStrings[i]);
                nobleNames.Add(trimmedName);
            }
        }
        foreach (TextAsset peasantFile in peasantFiles)
        {
            string[] nameStrings = peasantFile.text.Split("\n");
            for (int i = 0; i < nameStrings.Length; i++)
            {
                string trimmedName = TrimName(nameStrings[i]);
                peasantNames.Add(trimmedName);
            }
        }

        // The unique and full lists are separate copies of the same set, so removing a name from
        // one never affects the other.
        lastPeasantNamesUnique = new List<string>(peasantNames);
        lastNobleNamesUnique = new List<string>(nobleNames);

        lastPeasantNames = new List<string>(peasantNames);
        lastNobleNames = new List<string>(nobleNames);
    }

    /// <summary>
    /// Coroutine that does all its work before its single yield. List.Remove drops only the first
    /// match, which is enough because the lists came from HashSets and hold no duplicates. The full
    /// pools keep these names, so a family can still get an organization's name once the unique
    /// pool runs out.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        //Remove name of all base organizations from last names
        foreach (BaseOrganization baseOrg in NPCManager.instance.baseOrganizationDB.GetAllItems())
        {
            lastPeasantNamesUnique.Remove(baseOrg.GetOrganizationName());
            lastNobleNamesUnique.Remove(baseOrg.GetOrganizationName());
        }

        yield return 0;
    }

    /// <summary>
    /// Draws from the unique pool of the requested class and removes the drawn entry. Random.Range
    /// with integer arguments excludes the upper bound, so the index is always valid. The full pool
    /// must be non-empty once the unique one is used up; it is filled in LoadSurnames and never
    /// shrinks.
    /// </summary>
    public string GenerateNPCLastName(bool hasNobleOrigin)
    {
        string generatedName = "";
        int nameIndex;

        if (!hasNobleOrigin)
        {
            //Check if there are any unique names left, otherwise use a name from all pool
            if (lastPeasantNamesUnique.Count == 0)
            {
                //Used name
                nameIndex = UnityEngine.Random.Range(0, lastPeasantNames.Count);
                generatedName = lastPeasantNames[nameIndex];
            }
            else
            {
                nameIndex = UnityEngine.Random.Range(0, lastPeasantNamesUnique.Count);
                generatedName = lastPeasantNamesUnique[nameIndex];
                lastPeasantNamesUnique.RemoveAt(nameIndex);
            }

        }
        else
        {
            //Check if there are any unique names left, otherwise use a name from all pool
            if (lastNobleNamesUnique.Count == 0)
            {
                //Used name
                nameIndex = UnityEngine.Random.Range(0, lastNobleNames.Count);
                generatedName = lastNobleNames[nameIndex];
            }
            else
            {
                nameIndex = UnityEngine.Random.Range(0, lastNobleNamesUnique.Count);
                generatedName = lastNobleNamesUnique[nameIndex];
                lastNobleNamesUnique.RemoveAt(nameIndex);
            }
        }

        return generatedName;
    }

    /// <summary>
    /// Range(0, 20) yields 0 to 19. Rolls 0 and 1 give 3 (10%), roll 2 gives 1 (5%), and the other
    /// 17 rolls give 2 (85%).
    /// </summary>
    public int GetRandomizedFamilySize()
    {
        int random = UnityEngine.Random.Range(0, 20);
        if(random == 0 || random == 1)
        {
            return 3;
        }else if(random == 2)
        {
            return 1;
        }
        return 2;
    }

    /// <summary>
    /// Builds a whole family from a template: optional deceased parents of the head, the head, a
    /// living or deceased partner, children with their partners, and grandchildren. The template's
    /// childrenPartnerData and grandchildrenByChild need at least one entry per child, and
    /// familyProfessions must be non-empty.
    /// </summary>
    public WorldOrganization GenerateOrganizationFromTemplate(OrganizationTypeClassification organizationTypeClassification, OrganizationTemplateData templateData)
    {
        List<WorldNPC> members = new List<WorldNPC>();
        OrganizationTemplateData templateDataToUse = templateData;

        BaseNPC parentOfHeadDad = null;
        BaseNPC parentOfHeadMom = null;
        BaseNPC headPartner = null;
        // Partners of the head's children, collected so they can be marked as married in once the
        // organization exists.
        List<BaseNPC> rulerChildrenPartners = new List<BaseNPC>();
        if (organizationTypeClassification.headHasParents)
        {
            NPCTemplateData grandparent1 = new NPCTemplateData();
            // Only the first of the two parents takes the head's skin tone index; the other is
            // given -1.
            grandparent1.RandomizeDefaultValues(NPCAgeGroup.Old, Gender.Female, true, false, organizationTypeClassification.socialClassType == SocialClassType.Noble, organizationTypeClassification.defaultEquipmentSet, templateData.organizationHeadData.skinToneIndex); //female grandpa
            NPCTemplateData grandparent2 = new NPCTemplateData();
            grandparent2.RandomizeDefaultValues(NPCAgeGroup.Old, Gender.Male, false, true, organizationTypeClassification.socialClassType == SocialClassType.Noble, organizationTypeClassification.defaultEquipmentSet, -1); //male grandma
            // These parents are created with no parents of their own and are then linked to each
            // other as latest partners.
            parentOfHeadDad = baseNpcSubFactory.GenerateBaseNPCFromTemplate(null, null, organizationTypeClassification, grandparent1, false);
            parentOfHeadMom = baseNpcSubFactory.GenerateBaseNPCFromTemplate(null, null, organizationTypeClassification, grandparent2, false);
            parentOfHeadDad.SetLatestPartner(parentOfHeadMom);
            parentOfHeadMom.SetLatestPartner(parentOfHeadDad);
            // Random.Range(1, 5) gives 1 to 4, so each parent died a whole number of years ago.
            // With a roll of 3, the timestamp is the current world time minus three year lengths.
            parentOfHeadDad.deathTimestamp = GameManager.instance.GetWorldTime() - WorldTime.GetYearLengthInSeconds() * (uint)UnityEngine.Random.Range(1, 5);
            parentOfHeadMom.deathTimestamp = GameManager.instance.GetWorldTime() - WorldTime.GetYearLengthInSeconds() * (uint)UnityEngine.Random.Range(1, 5);
        }
        
        // The head is created with the generated parents, or with null ones when headHasParents is
        // false, so GenerateWorldNPC inherits only from parents that exist.
        BaseNPC headOfOrganization = baseNpcSubFactory.GenerateBaseNPCFromTemplate(parentOfHeadDad, parentOfHeadMom, organizationTypeClassification, templateDataToUse.organizationHeadData, false);
        WorldNPC headOfOrganizationWorldNPC = worldNpcSubFactory.GenerateWorldNPC(headOfOrganization, parentOfHeadDad, parentOfHeadMom, organizationTypeClassification, templateData.startingProfessionLvl);
        members.Add(headOfOrganizationWorldNPC);
        if(parentOfHeadDad != null)
        {
            // The parents' children lists are filled only after the head exists.
            parentOfHeadDad.children.Add(headOfOrganization);
        }
        if (parentOfHeadMom != null)
        {
            parentOfHeadMom.children.Add(headOfOrganization);
        }

        WorldNPC partnerWorldNPC = null;
        // A living partner gets a WorldNPC plus mutual partner and romance links. A deceased
        // partner, built below, gets only a BaseNPC and is not added to members.
        if (templateDataToUse.organizationHeadPartnerData != null)
        {
            headPartner = baseNpcSubFactory.GenerateBaseNPCFromTemplate(null, null, organizationTypeClassification, templateDataToUse.organizationHeadPartnerData, false);
            partnerWorldNPC = worldNpcSubFactory.GeneratePartnerWorldNPC(headPartner, headOfOrganizationWorldNPC, organizationTypeClassification, templateDataToUse.startingProfessionLvl);
            members.Add(partnerWorldNPC);
        }else if (organizationTypeClassification.headHasDeceasedPartner)
        {
            NPCTemplateData partnerData = new NPCTemplateData();
            // Starts from Male when the head likes males and Female otherwise. A head who likes
            // both gets Female half the time, and a head who likes neither gets Female.
            Gender preferredGender = headOfOrganization.likeMale ? Gender.Male : Gender.Female;
            if(headOfOrganization.likeMale && headOfOrganization.likeFemale && MathUtils.RollChance(0.5f))
            {
                preferredGender = Gender.Female;
            }
            // The partner shares the head's age group, and the two boolean arguments come from the
            // head's gender.
            partnerData.RandomizeDefaultValues(headOfOrganization.ageGroup, preferredGender, headOfOrganization.gender == Gender.Male, headOfOrganization.gender == Gender.Female, organizationTypeClassification.socialClassType == SocialClassType.Noble, organizationTypeClassification.defaultEquipmentSet, -1);
            headPartner = baseNpcSubFactory.GenerateBaseNPCFromTemplate(null, null, organizationTypeClassification, partnerData, false);
            headPartner.SetLatestPartner(headOfOrganization); //The partner has the latest partner because this is their only partner
            // Uses the same 1 to 4 year roll as the head's parents.
            headPartner.deathTimestamp = GameManager.instance.GetWorldTime() - WorldTime.GetYearLengthInSeconds() * (uint)UnityEngine.Random.Range(1, 5);
        }

        //Handle children list
        
        if (templateDataToUse.childrenData.Count > 0)
        {
            // headPartner may be the deceased partner here, and it still becomes the children's
            // second parent.
            List<WorldNPC> childrenOfHead = GenerateChildrenFromTemplate(headOfOrganization, headPartner, templateDataToUse.childrenData, organizationTypeClassification);
            members.AddRange(childrenOfHead);

            // grandChildrenData is one flat list, and this offset marks where the current child's
            // slice begins. With grandchildrenByChild of 2, 0, 1, the first child takes entries 0
            // and 1, the second takes none, and the third takes entry 2. The counts must not add
            // up past the list's length, or GetRange throws.
            int numberOfGrandchildrenReadCounter = 0;
            for(int i=0; i < childrenOfHead.Count; i++)
            {
                // The child's partner is created before its children, so GetPartner below already
                // returns it and it becomes the grandchildren's second parent.
                if (templateDataToUse.childrenPartnerData[i] != null)
                {
                    BaseNPC childPartner = baseNpcSubFactory.GenerateBaseNPCFromTemplate(null, null, organizationTypeClassification, templateDataToUse.childrenPartnerData[i], false);
                    WorldNPC childPartnerWorldNPC = worldNpcSubFactory.GeneratePartnerWorldNPC(childPartner, childrenOfHead[i], organizationTypeClassification, templateData.startingProfessionLvl);
                    rulerChildrenPartners.Add(childPartner);
                    members.Add(childPartnerWorldNPC);
                }
                if(templateDataToUse.grandchildrenByChild[i] > 0)
                {
                    List<NPCTemplateData> grandchildrenOfChild = new List<NPCTemplateData>();
                    grandchildrenOfChild.AddRange(templateDataToUse.grandChildrenData.GetRange(numberOfGrandchildrenReadCounter, templateDataToUse.grandchildrenByChild[i]));
                    members.AddRange(GenerateChildrenFromTemplate(childrenOfHead[i].baseNPC, childrenOfHead[i].GetPartner()?.baseNPC, grandchildrenOfChild, organizationTypeClassification));
                }
                numberOfGrandchildrenReadCounter += templateDataToUse.grandchildrenByChild[i];
            }
        }

        // The organization takes the template surname and the first family profession.
        BaseOrganization baseOrganization = baseOrganizationSubFactory.GenerateBaseOrganization(templateDataToUse.surname, organizationTypeClassification.familyProfessions[0], organizationTypeClassification.organizationType);
        WorldOrganization worldOrganization = worldOrganizationSubFactory.GenerateWorldOrganization(baseOrganization, organizationTypeClassification.organizationOwner, members, headOfOrganizationWorldNPC);

        //Has to be moved to after creating WorldOrganization, because other wise there will be a huge record of founder's relationships since: "founder changed"
        for (int i = 0; i < members.Count; i++)
        {
            members[i].baseNPC.SetOriginOrganization(baseOrganization);
        }

        // Runs for a deceased partner as well as a living one. For a living partner it replaces
        // the origin set in the members loop. The deceased partner also gets a married-in link,
        // although it is not a member.
        if (headPartner != null)
        {
            headPartner.SetOriginOrganization(null);
            headPartner.SetMarriedInOrganization(baseOrganization);
        }
        for (int i = 0; i < rulerChildrenPartners.Count; i++)
        {
            rulerChildrenPartners[i].SetOriginOrganization(null);
            rulerChildrenPartners[i].SetMarriedInOrganization(baseOrganization);
        }
        if (organizationTypeClassification.headHasParents)
        {
            // A single coin flip decides which of the two parents comes from the organization; the
            // other gets null. Both get the organization name as a fixed last name.
            bool setParentOrigin = MathUtils.RollChance(0.5f);

            parentOfHeadDad?.SetOriginOrganization(setParentOrigin ? baseOrganization : null);
            parentOfHeadMom?.SetOriginOrganization(setParentOrigin ? null : baseOrganization);

            parentOfHeadDad?.SetFixedLastName(baseOrganization.GetOrganizationName());
            parentOfHeadMom?.SetFixedLastName(baseOrganization.GetOrganizationName());
        }
        // Only the deceased-partner case gets here, because a template partner makes the first
        // condition false.
        if (templateDataToUse.organizationHeadPartnerData == null && organizationTypeClassification.headHasDeceasedPartner)
        {
            headPartner?.SetFixedLastName(baseOrganization.GetOrganizationName());
        }

        // For ruler organizations, the head and any living partner are flagged. Whatever equipment
        // each wears now is stored as their preferred equipment, and empty slots are skipped.
        if (organizationTypeClassification.workGroupCategory == WorkGroupCategory.Ruler)
        {
            List<WorldNPC> importantRulerFamilyMembers = new List<WorldNPC>();
            importantRulerFamilyMembers.Add(headOfOrganizationWorldNPC);
            headOfOrganizationWorldNPC.baseNPC.SetImportantPersonType(ImportantPersonType.Ruler);
            if (partnerWorldNPC != null)
            {
                importantRulerFamilyMembers.Add(partnerWorldNPC);
                partnerWorldNPC.baseNPC.SetImportantPersonType(ImportantPersonType.RulerPartner);
            }
            foreach (WorldNPC importantRulerFamilyMember in importantRulerFamilyMembers)
            {
                foreach (KeyValuePair<EquipmentSlot, Equipment> equipmentPair in importantRulerFamilyMember.baseNPC.equipments)
                {
                    if (equipmentPair.Value != null)
                    {
                        importantRulerFamilyMember.SetImportantPersonPreferredEquipment(equipmentPair.Key, equipmentPair.Value.equipmentDefinition);
                    }
                }
                importantRulerFamilyMember.SetUseImportantPersonPreferredEquipments(true);
            }
        }
        return worldOrganization;
    }

    /// <summary>
    /// This is only used when generating noble houses at the start of the game, or when spawning them in, and not in the middle of a playthrough
    /// </summary>
    /// <returns></returns>
    public WorldNPC GeneratePartnerForNobleMember(WorldNPC nobleMemberToBePartnerOf)
    {
        OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
        organizationTypeClassification.InitForNobleHouse();
        NPCTemplateData partnerData = new NPCTemplateData();
        // A coin flip picks the gender, then each check moves it away from a gender the member
        // does not like. A member who likes neither ends with Male: Male becomes Female, then
        // Female becomes Male.
        Gender preferredGender = (UnityEngine.Random.Range(0, 2) == 0 ? Gender.Male : Gender.Female);
        if(preferredGender == Gender.Male && !nobleMemberToBePartnerOf.baseNPC.likeMale)
        {
            preferredGender = Gender.Female;
        }
        if (preferredGender == Gender.Female && !nobleMemberToBePartnerOf.baseNPC.likeFemale)
        {
            preferredGender = Gender.Male;
        }
        partnerData.RandomizeDefaultValues(NPCAgeGroup.Adult, preferredGender, nobleMemberToBePartnerOf.baseNPC.gender == Gender.Male, nobleMemberToBePartnerOf.baseNPC.gender == Gender.Female, true, organizationTypeClassification.defaultEquipmentSet, -1);
        BaseNPC partnerBaseNPC = baseNpcSubFactory.GenerateBaseNPCFromTemplate(null, null, organizationTypeClassification, partnerData, false);
        WorldNPC partnerWorldNPC = worldNpcSubFactory.GeneratePartnerWorldNPC(partnerBaseNPC, nobleMemberToBePartnerOf, organizationTypeClassification, 3);
        // The partner has no origin organization; it is tied to the house only through AddMember
        // below.
        partnerBaseNPC.SetOriginOrganization(null);

        WorldOrganization owningOrganization = nobleMemberToBePartnerOf.GetWorldOrganization();
        owningOrganization.AddMember(partnerWorldNPC, true);

        PersonalRelationship firstToSecondNPCRelationship = NPCManager.instance.CreatePersonalRelationship(nobleMemberToBePartnerOf, partnerWorldNPC);
        firstToSecondNPCRelationship.SetMarried();

        // Runs last, once the partner is a member and the marriage is recorded.
        partnerWorldNPC.InitializeRelationshipWithFamilyMembers();

        return partnerWorldNPC;
    }

    /// <summary>
    /// Creates an organization with no members and no head. Only family businesses draw a surname,
    /// which uses up a unique name from the matching pool; other types get an empty name.
    /// </summary>
    public WorldOrganization GenerateEmptyFamily(OrganizationTypeClassification typeClassification)
    {
        string lastName = "";
        if (typeClassification.organizationType == OrganizationType.FamilyBusiness)
        {
            lastName = GenerateNPCLastName(typeClassification.socialClassType == SocialClassType.Noble);
        }
        BaseOrganization baseOrganization = baseOrganizationSubFactory.GenerateBaseOrganization(lastName, typeClassification.familyProfessions[0], typeClassification.organizationType);
        return worldOrganizationSubFactory.GenerateWorldOrganization(baseOrganization, typeClassification.organizationOwner, new List<WorldNPC>(), null);
    }

    /// <summary>
    /// parent1 must be non-null, while parent2 may be null. Each child is created at profession
    /// level 1.
    /// </summary>
    private List<WorldNPC> GenerateChildrenFromTemplate(BaseNPC parent1, BaseNPC parent2, List<NPCTemplateData> childrenSaveData, OrganizationTypeClassification organizationTypeClassification)
    {
        List<WorldNPC> childrenWorldNPCs = new List<WorldNPC>();
        List<BaseNPC> childrenBaseNPCs = new List<BaseNPC>();
        for (int i = 0; i < childrenSaveData.Count; i++)
        {
            BaseNPC child = baseNpcSubFactory.GenerateBaseNPCFromTemplate(parent1, parent2, organizationTypeClassification, childrenSaveData[i], false);
            WorldNPC childWorldNPC = worldNpcSubFactory.GenerateWorldNPC(child, parent1, parent2, organizationTypeClassification, 1);
            childrenWorldNPCs.Add(childWorldNPC);

            childrenBaseNPCs.Add(child);
            // Links each new child with every earlier one in both directions, so n children each
            // end with n − 1 siblings. With three children, each child has two siblings.
            for (int j = 0; j < i; j++)
            {
                childrenBaseNPCs[j].siblings.Add(childrenBaseNPCs[i]);
                childrenBaseNPCs[i].siblings.Add(childrenBaseNPCs[j]);
            }
        }
        // Replaces each parent's children list rather than appending to it, and gives each parent
        // its own copy.
        parent1.children = new List<BaseNPC>(childrenBaseNPCs);
        if (parent2 != null)
        {
            parent2.children = new List<BaseNPC>(childrenBaseNPCs);
        }

        return childrenWorldNPCs;
    }

    /// <summary>
    /// Unless adoption is true, parentTwo must be non-null, because its skin tone may be read.
    /// </summary>
    public List<WorldNPC> GenerateKidsFromChildbirthNPCs(BaseNPC parentOne, BaseNPC parentTwo, OrganizationTypeClassification organizationTypeClassification, bool adoption)
    {
        List<WorldNPC> childWorldNPCs = new List<WorldNPC>();
        // Range(0, 100000) gives 0 to 99999. Roll 0 yields three kids sharing one template (1 in
        // 100000), and 1 to 10 yields three separate kids. 11 to 400 yields two kids sharing one
        // template, 401 to 800 yields two separate kids, and anything higher yields one kid.
        int randomRoll = UnityEngine.Random.Range(0, 100000);
        int numberOfKids = 1;
        bool useFirstChildData = false;
        if (randomRoll == 0)
        {
            numberOfKids = 3;
            useFirstChildData = true;
        }
        else if (randomRoll <= 10)
        {
            numberOfKids = 3;
        }
        else if (randomRoll <= 400)
        {
            numberOfKids = 2;
            useFirstChildData = true;
        }
        else if (randomRoll <= 800)
        {
            numberOfKids = 2;
        }

        NPCTemplateData firstChildData = new NPCTemplateData();
        int skinToneIndex = -1;
        // Each child takes the skin tone of one parent at random; adopted children get -1 instead.
        if (!adoption)
        {
            SkinToneDefinition skinToneDefinition = MathUtils.RollChance(0.5f) ? parentOne.skinTone : parentTwo.skinTone;
            skinToneIndex = baseNpcSubFactory.GetIndexOfSkinTone(skinToneDefinition);
        }
        DefaultEquipmentSet equipmentSet = organizationTypeClassification.socialClassType == SocialClassType.Noble ? DefaultEquipmentSet.Noble : DefaultEquipmentSet.Peasant;
        firstChildData.RandomizeDefaultValues(NPCAgeGroup.Young, UnityEngine.Random.Range(0, 2) == 0 ? Gender.Male : Gender.Female, false, false, organizationTypeClassification.socialClassType == SocialClassType.Noble, organizationTypeClassification.defaultEquipmentSet, skinToneIndex);

        for (int i = 0; i < numberOfKids; i++)
        {
            // When the kids do not share a template, it is rerolled for every kid, the first
            // included. Each reroll gets a fresh skin tone roll and the equipment set chosen from
            // the social class.
            if (!useFirstChildData)
            {
                if (!adoption)
                {
                    SkinToneDefinition skinToneDefinition = MathUtils.RollChance(0.5f) ? parentOne.skinTone : parentTwo.skinTone;
                    skinToneIndex = baseNpcSubFactory.GetIndexOfSkinTone(skinToneDefinition);
                }
                firstChildData.RandomizeDefaultValues(NPCAgeGroup.Young, UnityEngine.Random.Range(0, 2) == 0 ? Gender.Male : Gender.Female, false, false, organizationTypeClassification.socialClassType == SocialClassType.Noble, equipmentSet, skinToneIndex);
            }

            BaseNPC child = baseNpcSubFactory.GenerateBaseNPCFromTemplate(parentOne, parentTwo, organizationTypeClassification, firstChildData, true);
            WorldNPC childWorldNPC = worldNpcSubFactory.GenerateWorldNPC(child, parentOne, parentTwo, organizationTypeClassification, 1);
            childWorldNPCs.Add(childWorldNPC);
        }

        return childWorldNPCs;
    }

    /// <summary>
    /// Recomputes the age group from the age in years. Only when the group changed does it update
    /// the base NPC for the new group and refresh base and active visuals.
    /// </summary>
    public void UpdateNPCByAge(WorldNPC npc)
    {
        NPCAgeGroup previousAgeGroup = npc.ageGroup;
        npc.baseNPC.ageGroup = BaseNPC.GetAgeGroupFromAge(npc.baseNPC.GetAgeInYears());

        if (previousAgeGroup != npc.ageGroup)
        {
            baseNpcSubFactory.UpdateNPCByAge(npc.baseNPC, previousAgeGroup);
            baseNpcSubFactory.RefreshBaseNPCVisuals(npc.baseNPC);
            if(npc.HasActiveNPC())
            {
                activeNpcSubFactory.RefreshActiveNPCVisuals(npc.activeNPC, false);
            }

            //Notice that we wont remove the reading/writing skills as age increases, but we will add reading/writing skills if the npc is a certain age and has noble background
            if(npc.ageGroup != NPCAgeGroup.Young)
            {
                // Adulthood skills are added on every change into a group other than Young.
                HashSet<Skills.SkillName> skillsToAdd = NPCManager.instance.skillFactory.GetSkillsFromAdulthood();
                npc.AddSkills(skillsToAdd);
            }


        }
    }

    /// <summary>
    /// The active NPC is refreshed only when the WorldNPC currently has one.
    /// </summary>
    public void RefreshNPCVisuals(WorldNPC npc, bool forceAnimalWithoutRefresh)
    {
        baseNpcSubFactory.RefreshBaseNPCVisuals(npc.baseNPC);
        if(npc.HasActiveNPC())
        {
            activeNpcSubFactory.RefreshActiveNPCVisuals(npc.activeNPC, forceAnimalWithoutRefresh);
        }
    }

    /// <summary>
    /// Adds unrelated adults of random gender at profession level 1, each with a newly drawn
    /// surname. Every draw uses up a unique surname while any remain.
    /// </summary>
    public void GenerateAdditionalOrganizationMembers(WorldOrganization worldOrganization, OrganizationTypeClassification typeClassification, int numberOfNewMembers)
    {
        for (int i = 0; i < numberOfNewMembers; i++)
        {
            NPCTemplateData data = new NPCTemplateData();
            data.RandomizeDefaultValues(NPCAgeGroup.Adult, UnityEngine.Random.Range(0, 2) == 0 ? Gender.Male : Gender.Female, false, false, typeClassification.socialClassType == SocialClassType.Noble, typeClassification.defaultEquipmentSet, -1);
            BaseNPC newMember = baseNpcSubFactory.GenerateBaseNPCFromTemplate(null, null, typeClassification, data, false);
            WorldNPC worldNPC = worldNpcSubFactory.GenerateWorldNPC(newMember, null, null, typeClassification, 1);
            newMember.SetFixedLastName(GenerateNPCLastName(typeClassification.socialClassType == SocialClassType.Noble));

            worldOrganization.AddMember(worldNPC, true);
        }
    }

    /// <summary>
    /// This and the Restore and Generate methods below pass their argument unchanged to the
    /// matching sub-factory.
    /// </summary>
    public BaseOrganization RestoreBaseOrganization(BaseOrganizationSaveData saveData)
    {
        return baseOrganizationSubFactory.RestoreBaseOrganization(saveData);
    }

    public WorldOrganization RestoreWorldOrganization(WorldOrganizationSaveData saveData)
    {
        return worldOrganizationSubFactory.RestoreWorldOrganization(saveData);
    }

    public ActiveOrganization RestoreActiveOrganization(OrganizationSaveData saveData)
    {
        return activeOrganizationSubFactory.RestoreActiveOrganization(saveData);
    }

    public BaseNPC RestoreBaseNPC(BaseNPCSaveData saveData)
    {
        return baseNpcSubFactory.RestoreBaseNPC(saveData);
    }

    public WorldNPC RestoreWorldNPC(WorldNPCSaveData saveData)
    {
        return worldNpcSubFactory.RestoreWorldNPC(saveData);
    }

    public ActiveNPC RestoreActiveNPC(ActiveNPCSaveData saveData)
    {
        return activeNpcSubFactory.RestoreActiveNPC(saveData);
    }

    public ActiveOrganization GenerateActiveOrganization(WorldOrganization worldOrganization)
    {
        return activeOrganizationSubFactory.GenerateActiveOrganization(worldOrganization);
    }

    public ActiveNPC GenerateActiveNPC(WorldNPC npc)
    {
        return activeNpcSubFactory.GenerateActiveNPC(npc);
    }

    /// <summary>
    /// Renders a portrait texture from template data without creating an NPC, using a temporary
    /// equipment set built from the stored IDs.
    /// </summary>
    public Texture2D CreateNPCVisuals(NPCTemplateData familyMemberSaveData)
    {
        Dictionary<EquipmentSlot, Equipment> equipments = new Dictionary<EquipmentSlot, Equipment>();
        EquipmentName preferredBodyEquipment = (EquipmentName)familyMemberSaveData.bodyEquipmentID;
        EquipmentName preferredHeadEquipment = (EquipmentName)familyMemberSaveData.headEquipmentID;
        EquipmentName preferredLefthandEquipment = (EquipmentName)familyMemberSaveData.lefthandEquipmentID;
        EquipmentName preferredRighthandEquipment = (EquipmentName)familyMemberSaveData.righthandEquipmentID;

        // Each item is keyed by its definition's slot, and Dictionary.Add throws if two IDs
        // resolve to the same slot. Only the body and head items copy a style index into
        // visualSubtype.
        if (preferredBodyEquipment != EquipmentName.None)
        {
            Equipment createdEquipment = EconomyManager.instance.CreateEquipment(preferredBodyEquipment);
            equipments.Add(createdEquipment.equipmentDefinition.equipmentSlot, createdEquipment);
            createdEquipment.visualSubtype = familyMemberSaveData.bodyEquipmentStyleIndex;
        }
        if (preferredHeadEquipment != EquipmentName.None)
        {
            Equipment createdEquipment = EconomyManager.instance.CreateEquipment(preferredHeadEquipment);
            equipments.Add(createdEquipment.equipmentDefinition.equipmentSlot, createdEquipment);
            createdEquipment.visualSubtype = familyMemberSaveData.headSlotStyleIndex;
        }
        if (preferredLefthandEquipment != EquipmentName.None)
        {
            Equipment createdEquipment = EconomyManager.instance.CreateEquipment(preferredLefthandEquipment);
            equipments.Add(createdEquipment.equipmentDefinition.equipmentSlot, createdEquipment);
        }
        if (preferredRighthandEquipment != EquipmentName.None)
        {
            Equipment createdEquipment = EconomyManager.instance.CreateEquipment(preferredRighthandEquipment);
            equipments.Add(createdEquipment.equipmentDefinition.equipmentSlot, createdEquipment);
        }

        // skinToneIndex is used directly as an index into the skin tone library, so it must be in
        // range here.
        return baseNpcSubFactory.CreateNPCVisualsGPU((NPCAgeGroup)familyMemberSaveData.ageGroupID, (Gender)familyMemberSaveData.sexID, NPCManager.instance.npcFactory.baseNpcSubFactory.skinToneLibrary[familyMemberSaveData.skinToneIndex], familyMemberSaveData.hairStyleIndex, familyMemberSaveData.hairColorIndex, familyMemberSaveData.beardStyleIndex, familyMemberSaveData.decorationStyleIndex, default, equipments);
    }

    public Sprite CreateNPCSprite(Texture2D texture, int i, int j)
    {
        return baseNpcSubFactory.CreateNPCSprite(texture, i, j);
    }

    /// <summary>
    /// Only the two sub-factories built with the compute shader receive OnDestroy.
    /// </summary>
    public void OnDestroy()
    {
        baseNpcSubFactory.OnDestroy();
        worldOrganizationSubFactory.OnDestroy();
    }
}
