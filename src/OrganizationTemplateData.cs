/*
 * Builds a family of NPCTemplateData records under one surname: a head, an optional partner,
 * children, each child's partner and grandchildren. The size, royalty and ruling-family entry
 * points choose the counts and partner flags, and all of them end in RandomizeDefaultValues. That
 * method rolls each member so partners' orientations match and children inherit a parent's skin
 * tone. Children and their partners are kept as parallel lists, with a null partner entry for an
 * unpartnered child, while grandchildren sit in one flat list. The copy constructor deep-copies
 * all of this, and OrganizationTypeClassification is a separate set of presets for an
 * organization's class, owner, type, work group and equipment.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class OrganizationTemplateData 
{
    //References
    public string surname;
    
    /// <summary>
    /// Managed-reference serialization lets these fields and list entries be stored as null, which
    /// the null entries in the partner list depend on.
    /// </summary>
    [SerializeReference]
    public NPCTemplateData organizationHeadData;
    [SerializeReference]
    public NPCTemplateData organizationHeadPartnerData;

    [SerializeReference]
    public List<NPCTemplateData> childrenData;
    [SerializeReference]
    public List<NPCTemplateData> childrenPartnerData;
    /// <summary>
    /// Holds the grandchild count requested for each child, indexed like childrenData.
    /// RandomizeDefaultValues stores the caller's list itself here.
    /// </summary>
    public List<int> grandchildrenByChild;
    [SerializeReference]
    public List<NPCTemplateData> grandChildrenData;

    /// <summary>
    /// No randomize method here sets this; only the copy constructor carries it over.
    /// </summary>
    public int startingProfessionLvl = 1;

    /// <summary>
    /// The lists start empty and both head records are null, so a fresh instance has no members
    /// until it is randomized.
    /// </summary>
    public OrganizationTemplateData() 
    {
        childrenData = new List<NPCTemplateData>();
        childrenPartnerData = new List<NPCTemplateData>();

        grandchildrenByChild = new List<int>();
        grandChildrenData = new List<NPCTemplateData>();
    }

    /// <summary>
    /// Rolls a size-3 noble family, then overwrites the head's and partner's sex and orientation
    /// into a man-and-woman pair. Hair, beard and equipment style were rolled for the first-rolled
    /// gender and are not rolled again. Any other RoyaltyType keeps the rolled values.
    /// </summary>
    public void RandomizeDefaultValuesForRoyalty(RoyaltyType type)
    {
        // Size 3 always creates a partner, so organizationHeadPartnerData is non-null when the
        // lines below write to it.
        RandomizeDefaultValuesForGenericSpawn(3, true);

        if(type == RoyaltyType.King)
        {
            organizationHeadData.sexID = (int)Gender.Male;
            organizationHeadData.likeFemale = true;
            organizationHeadData.likeMale = false;

            organizationHeadPartnerData.sexID = (int)Gender.Female;
            organizationHeadPartnerData.likeFemale = false;
            organizationHeadPartnerData.likeMale = true;
        } else if (type == RoyaltyType.Queen)
        {
            organizationHeadData.sexID = (int)Gender.Female;
            organizationHeadData.likeFemale = false;
            organizationHeadData.likeMale = true;

            organizationHeadPartnerData.sexID = (int)Gender.Male;
            organizationHeadPartnerData.likeFemale = true;
            organizationHeadPartnerData.likeMale = false;
        }
    }

    /// <summary>
    /// Gives the head a partner and two unpartnered children with no grandchildren, always of noble
    /// origin.
    /// </summary>
    public void RandomizeDefaultValuesForRulingFamily()
    {
        bool withPartner = true;
        int childAmount = 2;

        List<bool> childHasPartner = new List<bool>();
        childHasPartner.Add(false);
        childHasPartner.Add(false);

        // This local list hides the field, and it is the list that RandomizeDefaultValues stores.
        List<int> grandchildrenByChild = new List<int>();
        grandchildrenByChild.Add(0);
        grandchildrenByChild.Add(0);

        RandomizeDefaultValues(withPartner, childAmount, childHasPartner, grandchildrenByChild, true);
    }

    /// <summary>
    /// size picks a preset: 0 is the head alone, 1 adds a partner, and 2 and 3 add children. Any
    /// other value changes nothing.
    /// </summary>
    public void RandomizeDefaultValuesForGenericSpawn(int size, bool hasNobleOrigin)
    {
        //small
        if(size == 0)
        {
            RandomizeDefaultValues(false, 0, new List<bool>(), new List<int>(), hasNobleOrigin);
        } else if(size == 1)
        {
            RandomizeDefaultValues(true, 0, new List<bool>(), new List<int>(), hasNobleOrigin);
        } else if(size == 2)
        {
            // The integer range excludes 3, so this gives 1 or 2 children. Each is partnered with
            // a 20% chance and none gets grandchildren.
            int childAmount = Random.Range(1, 3);

            List<bool> childHasPartner = new List<bool>();
            List<int> grandchildrenByChild = new List<int>();
            for (int i = 0; i < childAmount; i++)
            {
                childHasPartner.Add(MathUtils.RollChance(0.2f));
                grandchildrenByChild.Add(0);
            }

            RandomizeDefaultValues(true, childAmount, childHasPartner, grandchildrenByChild, hasNobleOrigin);
        } else if(size == 3)
        {
            // Random.Range(1, 2) on ints only returns 1, so this count is always 2, and it is
            // passed as the number of children.
            int totalPartners = 1 + Random.Range(1, 2);

            List<bool> childHasPartner = new List<bool>();
            List<int> grandchildrenByChild = new List<int>();

            // The first child always has a partner and 1 or 2 grandchildren.
            childHasPartner.Add(true);
            grandchildrenByChild.Add(Random.Range(1, 3));

            for (int i = 1; i < totalPartners; i++)
            {
                bool rolledChild = MathUtils.RollChance(0.2f);
                childHasPartner.Add(rolledChild);
                // A later child is partnered 20% of the time. Only a partnered child can get 1 or
                // 2 grandchildren, at a half chance, which gives 10% overall.
                grandchildrenByChild.Add(rolledChild && MathUtils.RollChance(0.5f) ? Random.Range(1, 3) : 0);
            }

            RandomizeDefaultValues(true, totalPartners, childHasPartner, grandchildrenByChild, hasNobleOrigin);
        }
    }

    /// <summary>
    /// childHasPartner and grandchildrenByChild need at least childrenAmount entries, or the
    /// indexing below throws. The head and partner are adults, the generations below them Young.
    /// </summary>
    public void RandomizeDefaultValues(bool withPartner, int childrenAmount, List<bool> childHasPartner, List<int> grandchildrenByChild, bool hasNobleOrigin = false)
    {
        // Without NPCManager the surname keeps its previous value.
        if(NPCManager.instance != null)
            surname = NPCManager.instance.npcFactory.GenerateNPCLastName(hasNobleOrigin);

        DefaultEquipmentSet equipmentSet = hasNobleOrigin ? DefaultEquipmentSet.Noble : DefaultEquipmentSet.Peasant;

        organizationHeadData = new NPCTemplateData();
        // The head's gender is cast from 0 or 1, since the integer range excludes 2.
        organizationHeadData.RandomizeDefaultValues(NPCAgeGroup.Adult, (Gender)Random.Range(0, 2), false, false, hasNobleOrigin, equipmentSet);
        // The caller's list is stored by reference, so later changes to it show here. Counts are
        // kept even for children who end up with no grandchildren.
        this.grandchildrenByChild = grandchildrenByChild;

        // Every member list is reset, so calling this again replaces the previous family instead
        // of adding to it.
        organizationHeadPartnerData = null;
        childrenData = new List<NPCTemplateData>();
        childrenPartnerData = new List<NPCTemplateData>();
        grandChildrenData = new List<NPCTemplateData>();

        // Children are only made inside this block, so with no partner childrenAmount is ignored
        // and the family is the head alone.
        if (withPartner)
        {
            //organizationHeadPartner
            Gender partnerGender;
            // A bisexual head gets a partner of either sex; otherwise the partner is of the one
            // sex the head likes.
            if(organizationHeadData.likeFemale && organizationHeadData.likeMale)
            {
                partnerGender = (Gender)Random.Range(0, 2);
            } else if (organizationHeadData.likeMale)
            {
                partnerGender = Gender.Male;
            } else
            {
                partnerGender = Gender.Female;
            }

            organizationHeadPartnerData = new NPCTemplateData();

            // The fix flags force the partner to like the head's sex, so the pair's attractions
            // agree. For example, a male head gives fixLikeMale true.
            organizationHeadPartnerData.RandomizeDefaultValues(NPCAgeGroup.Adult, partnerGender, organizationHeadData.sexID == (int)Gender.Male,
                organizationHeadData.sexID == (int)Gender.Female, hasNobleOrigin, equipmentSet);

            int skinToneToUseForChildren;

            //children 
            for (int i = 0; i < childrenAmount; i++)
            {
                NPCTemplateData childData = new NPCTemplateData();

                // Choose a random skin tone either from the father or the mother
                skinToneToUseForChildren = Random.Range(0, 2) == 0 ? organizationHeadData.skinToneIndex : organizationHeadPartnerData.skinToneIndex;

                // Each child is made Young whatever the grandchild count. No fix flags are passed,
                // so the child's orientation is rolled freely.
                childData.RandomizeDefaultValues(grandchildrenByChild.Count > 0 ? NPCAgeGroup.Young : NPCAgeGroup.Young, (Gender)Random.Range(0, 2), false, false, hasNobleOrigin, equipmentSet, skinToneToUseForChildren);
                childrenData.Add(childData);

                // Entries of childHasPartner past childrenAmount are never read.
                if (childHasPartner[i])
                {
                    Gender childPartnerGender;
                    if (childData.likeFemale && childData.likeMale)
                    {
                        childPartnerGender = (Gender)Random.Range(0, 2);
                    }
                    else if (childData.likeMale)
                    {
                        childPartnerGender = Gender.Male;
                    }
                    else
                    {
                        childPartnerGender = Gender.Female;
                    }

                    NPCTemplateData childPartnerData = new NPCTemplateData();

                    // As with the head's partner, the fix flags make the child's partner like the
                    // child's sex.
                    childPartnerData.RandomizeDefaultValues(
                        grandchildrenByChild.Count > 0 ? NPCAgeGroup.Young : NPCAgeGroup.Young, childPartnerGender, childData.sexID == (int)Gender.Male,
                        childData.sexID == (int)Gender.Female, hasNobleOrigin, equipmentSet
                    );

                    childrenPartnerData.Add(childPartnerData);

                    // Grandchildren are only made for partnered children. A nonzero count for an
                    // unpartnered child produces none, so grandChildrenData can hold fewer records
                    // than the counts add up to.
                    for (int z = 0; z < grandchildrenByChild[i]; z++)
                    {
                        NPCTemplateData grandChildData = new NPCTemplateData();
                        // Each grandchild takes its skin tone from the child or the child's
                        // partner, with even odds.
                        grandChildData.RandomizeDefaultValues(NPCAgeGroup.Young, (Gender)Random.Range(0, 2), false, false,
                            hasNobleOrigin, equipmentSet, Random.Range(0, 2) == 0 ? childData.skinToneIndex : childPartnerData.skinToneIndex);

                        grandChildrenData.Add(grandChildData);
                    }
                }
                else
                {
                    // The null keeps childrenPartnerData aligned with childrenData by index.
                    childrenPartnerData.Add(null);
                }
            }
        }


    }

    /// <summary>
    /// Makes a deep copy: every NPC record gets its own copy, nulls stay at the same positions, and
    /// the grandchild counts go into a new list. o and its four lists must be non-null, since the
    /// loops read them directly.
    /// </summary>
    public OrganizationTemplateData(OrganizationTemplateData o)
    {
        surname = o.surname;
        startingProfessionLvl = o.startingProfessionLvl;

        organizationHeadData = o.organizationHeadData != null ? new NPCTemplateData(o.organizationHeadData) : null;
        organizationHeadPartnerData = o.organizationHeadPartnerData != null ? new NPCTemplateData(o.organizationHeadPartnerData) : null;

        childrenData = new List<NPCTemplateData> ();
        childrenPartnerData = new List<NPCTemplateData> ();
        grandchildrenByChild = new List<int> ();
        grandChildrenData = new List<NPCTemplateData> ();

        foreach (NPCTemplateData child in o.childrenData) {
            childrenData.Add(child != null ? new NPCTemplateData(child) : null);
        }

        foreach (NPCTemplateData child in o.childrenPartnerData) {
            childrenPartnerData.Add(child != null ? new NPCTemplateData(child) : null);
        }

        foreach (int child in o.grandchildrenByChild) {
            grandchildrenByChild.Add(child);
        }

        foreach (NPCTemplateData child in o.grandChildrenData) {
            grandChildrenData.Add(child != null ? new NPCTemplateData(child) : null);
        }
    }


}

#region UniqueVariations

//Unique variants for different organizations.
public class OrganizationTypeClassification
{
    /// <summary>
    /// Each Init method replaces this with a new single-entry list.
    /// </summary>
    public List<NPCProfessionName> familyProfessions;
    public SocialClassType socialClassType;
    public OrganizationOwner organizationOwner;
    public OrganizationType organizationType;
    public WorkGroupCategory workGroupCategory;
    public WorkGroupHierarchyType workGroupMemberType;
    public DefaultEquipmentSet defaultEquipmentSet;
    /// <summary>
    /// Every Init method sets these two flags except InitForExistingPerson and
    /// InitForExistingOrganization, which leave them unchanged.
    /// </summary>
    public bool headHasParents;
    public bool headHasDeceasedPartner;

    /// <summary>
    /// Calls InitForExistingPerson on the head first, then replaces its Undefined profession with
    /// the organization's family profession. Reversing the order would lose that profession.
    /// </summary>
    public void InitForExistingOrganization(WorldOrganization worldOrganization)
    {
        InitForExistingPerson(worldOrganization.GetHeadOfOrganization());
        familyProfessions = new List<NPCProfessionName>() { worldOrganization.GetFamilyProfession() };
    }

    /// <summary>
    /// Reads the class, owner, type and work group category from the NPC's organization and
    /// assigned work group, so the NPC needs both. Nobles get the Noble equipment set and every
    /// other class gets Peasant.
    /// </summary>
    public void InitForExistingPerson(WorldNPC worldNPC)
    {
        WorldOrganization worldOrganization = worldNPC.GetWorldOrganization();
        familyProfessions = new List<NPCProfessionName>() { NPCProfessionName.Undefined };
        socialClassType = worldNPC.GetSocialClassType();
        organizationOwner = worldOrganization.GetOrganizationOwner();
        organizationType = worldOrganization.organizationType;
        WorkGroup currentWorkgroup = worldNPC.GetAssignedWorkGroup();
        workGroupCategory = currentWorkgroup.GetWorkGroupCategory();
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = socialClassType == SocialClassType.Noble ? DefaultEquipmentSet.Noble : DefaultEquipmentSet.Peasant;
    }

    /// <summary>
    /// The servant and military presets differ only in work group category and equipment set.
    /// </summary>
    public void InitForDemesneServants(NPCProfessionName professionName)
    {
        familyProfessions = new List<NPCProfessionName>() { professionName };
        socialClassType = SocialClassType.Peasant;
        organizationOwner = OrganizationOwner.Settlement;
        organizationType = OrganizationType.Demesne;
        workGroupCategory = WorkGroupCategory.Servant;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Peasant;

        headHasParents = false;
        headHasDeceasedPartner = false;
    }

    public void InitForDemesneMilitary(NPCProfessionName professionName)
    {
        familyProfessions = new List<NPCProfessionName>() { professionName };
        socialClassType = SocialClassType.Peasant;
        organizationOwner = OrganizationOwner.Settlement;
        organizationType = OrganizationType.Demesne;
        workGroupCategory = WorkGroupCategory.Military;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Soldier;

        headHasParents = false;
        headHasDeceasedPartner = false;
    }

    /// <summary>
    /// This preset and InitForVisitingFamilyBusiness set the same values, and InitForFamilyBusiness
    /// differs only in having a Settlement owner. All three take the social class from
    /// NPCManager.instance, which must exist.
    /// </summary>
    public void InitForFamilyBusinessOption(NPCProfessionName professionName)
    {
        familyProfessions = new List<NPCProfessionName>() { professionName };
        socialClassType = NPCManager.instance.GetClassTypeFromFamilyProfession(professionName);
        organizationOwner = OrganizationOwner.Self;
        organizationType = OrganizationType.FamilyBusiness;
        workGroupCategory = WorkGroupCategory.Worker;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Peasant;

        headHasParents = true;
        headHasDeceasedPartner = false;
    }

    public void InitForFamilyBusiness(NPCProfessionName professionName)
    {
        familyProfessions = new List<NPCProfessionName>() { professionName };
        socialClassType = NPCManager.instance.GetClassTypeFromFamilyProfession(professionName);
        organizationOwner = OrganizationOwner.Settlement;
        organizationType = OrganizationType.FamilyBusiness;
        workGroupCategory = WorkGroupCategory.Worker;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Peasant;

        headHasParents = true;
        headHasDeceasedPartner = false;
    }

    public void InitForVisitingFamilyBusiness(NPCProfessionName professionName)
    {
        familyProfessions = new List<NPCProfessionName>() { professionName };
        socialClassType = NPCManager.instance.GetClassTypeFromFamilyProfession(professionName);
        organizationOwner = OrganizationOwner.Self;
        organizationType = OrganizationType.FamilyBusiness;
        workGroupCategory = WorkGroupCategory.Worker;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Peasant;

        headHasParents = true;
        headHasDeceasedPartner = false;
    }

    public void InitForNobleHouse()
    {
        familyProfessions = new List<NPCProfessionName>() { NPCProfessionName.Politics };
        socialClassType = SocialClassType.Noble;
        organizationOwner = OrganizationOwner.Self;
        organizationType = OrganizationType.NobleHouse;
        workGroupCategory = WorkGroupCategory.Noble;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Noble;

        headHasParents = true;
        headHasDeceasedPartner = false;
    }

    public void InitForCaravan()
    {
        familyProfessions = new List<NPCProfessionName>() { NPCProfessionName.Trading };
        socialClassType = SocialClassType.Peasant;
        organizationOwner = OrganizationOwner.Self;
        organizationType = OrganizationType.Caravan;
        workGroupCategory = WorkGroupCategory.Worker;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Peasant;
        headHasParents = false;
        headHasDeceasedPartner = false;
    }

    /// <summary>
    /// Unlike the other presets, this marks the head as having a deceased partner. It shares the
    /// Demesne type and Settlement owner with the servant and military presets.
    /// </summary>
    public void InitForRulingFamily()
    {
        familyProfessions = new List<NPCProfessionName>() { NPCProfessionName.Politics };
        socialClassType = SocialClassType.Noble;
        organizationOwner = OrganizationOwner.Settlement;
        organizationType = OrganizationType.Demesne;
        workGroupCategory = WorkGroupCategory.Ruler;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Noble;

        headHasParents = false;
        headHasDeceasedPartner = true;
    }

    public void InitForRoyalFamily()
    {
        familyProfessions = new List<NPCProfessionName>() { NPCProfessionName.Politics };
        socialClassType = SocialClassType.Noble;
        organizationOwner = OrganizationOwner.King;
        organizationType = OrganizationType.RoyalFamily;
        workGroupCategory = WorkGroupCategory.Noble;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Noble;

        headHasParents = false;
        headHasDeceasedPartner = false;
    }

    /// <summary>
    /// Leaves socialClassType as it was set before, and starts members as Novice instead of
    /// Initiated.
    /// </summary>
    public void InitForClergy()
    {
        familyProfessions = new List<NPCProfessionName>() { NPCProfessionName.Undefined };
        organizationOwner = OrganizationOwner.Settlement;
        organizationType = OrganizationType.Clergy;
        workGroupCategory = WorkGroupCategory.Clergy;
        workGroupMemberType = WorkGroupHierarchyType.Novice;
        defaultEquipmentSet = DefaultEquipmentSet.Monk;

        headHasParents = false;
        headHasDeceasedPartner = false;
    }
    
    /// <summary>
    /// The delivery and adoption presets differ in profession, type and equipment set; both are
    /// Artisan and self-owned.
    /// </summary>
    public void InitForIncomingDelivery()
    {
        familyProfessions = new List<NPCProfessionName>() { NPCProfessionName.Accounting };
        socialClassType = SocialClassType.Artisan;
        organizationOwner = OrganizationOwner.Self;
        organizationType = OrganizationType.Delivery;
        workGroupCategory = WorkGroupCategory.Worker;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Peasant;
        headHasParents = false;
        headHasDeceasedPartner = false;
    }

    public void InitForAdoption()
    {
        familyProfessions = new List<NPCProfessionName>() { NPCProfessionName.Nursing };
        socialClassType = SocialClassType.Artisan;
        organizationOwner = OrganizationOwner.Self;
        organizationType = OrganizationType.Adoption;
        workGroupCategory = WorkGroupCategory.Worker;
        workGroupMemberType = WorkGroupHierarchyType.Initiated;
        defaultEquipmentSet = DefaultEquipmentSet.Monk;
        headHasParents = false;
        headHasDeceasedPartner = false;
    }
}
#endregion
