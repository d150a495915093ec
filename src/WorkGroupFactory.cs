/*
 * Builds, once at construction, lookup tables from every WorkGroupDefinition asset found under one
 * Resources folder, and uses them to create, restore and describe work groups. The tables are
 * keyed by work group name, organization type, work group category and profession; the type and
 * category checks treat those enums as bit flags. CreateWorkGroup sets up a new group from its
 * definition, applies ruling-organization equipment and pay, and registers it in NPCManager's work
 * group database. RestoreWorkGroup rebuilds a group from save data under its saved ID. The
 * accessors hand back the stored lists themselves, so editing a returned list changes the table.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class WorkGroupFactory
{
    
    /// <summary>
    /// Holds only professions named by some definition; other professions are absent, and looking
    /// them up by indexer throws.
    /// </summary>
    Dictionary<NPCProfessionName, List<WorkGroupName>> professionToWorkGroupLib;

    private Dictionary<WorkGroupName, WorkGroupDefinition> workGroupDefinitionLib;
    private Dictionary<WorkGroupName, List<NPCProfessionName>> workGroupProfessionListLib;

    /// <summary>
    /// Each organization-type table is pre-filled with an empty list for every enum value, so
    /// lookups by any defined value succeed even when nothing matches.
    /// </summary>
    private Dictionary<OrganizationType, List<WorkGroupDefinition>> standardStartGeneratedWorkGroupByOrganizationTypeDict;
    private Dictionary<OrganizationType, List<WorkGroupDefinition>> tutorialStartGeneratedWorkGroupByOrganizationTypeDict;
    private Dictionary<OrganizationType, List<WorkGroupDefinition>> creatableWorkGroupByOrganizationTypeDict;
    private Dictionary<OrganizationType, List<WorkGroupDefinition>> allWorkGroupByOrganizationTypeDict;

    private Dictionary<WorkGroupCategory, List<NPCProfessionName>> professionNamesByFamilyTypeDict;

    public WorkGroupFactory()
    {
        CreateWorkGroupsLib();
    }

    #region Creating Lib and Init Data
    private void CreateWorkGroupsLib()
    {
        var allWorkGroupPurposeDefinitions = Resources.LoadAll<WorkGroupDefinition>("ScriptableObjects/WorkGroupDefinitions");

        workGroupDefinitionLib = new Dictionary<WorkGroupName, WorkGroupDefinition>();
        workGroupProfessionListLib = new Dictionary<WorkGroupName, List<NPCProfessionName>>();

        standardStartGeneratedWorkGroupByOrganizationTypeDict = new Dictionary<OrganizationType, List<WorkGroupDefinition>>();
        tutorialStartGeneratedWorkGroupByOrganizationTypeDict = new Dictionary<OrganizationType, List<WorkGroupDefinition>>();
        creatableWorkGroupByOrganizationTypeDict = new Dictionary<OrganizationType, List<WorkGroupDefinition>>();
        allWorkGroupByOrganizationTypeDict = new Dictionary<OrganizationType, List<WorkGroupDefinition>>();
        professionNamesByFamilyTypeDict = new Dictionary<WorkGroupCategory, List<NPCProfessionName>>();

        professionToWorkGroupLib = new Dictionary<NPCProfessionName, List<WorkGroupName>>();

        foreach (OrganizationType type in System.Enum.GetValues(typeof(OrganizationType)))
        {
            creatableWorkGroupByOrganizationTypeDict.Add(type, new List<WorkGroupDefinition>());
            standardStartGeneratedWorkGroupByOrganizationTypeDict.Add(type, new List<WorkGroupDefinition>());
            tutorialStartGeneratedWorkGroupByOrganizationTypeDict.Add(type, new List<WorkGroupDefinition>());
            allWorkGroupByOrganizationTypeDict.Add(type, new List<WorkGroupDefinition>());
        }

        foreach (var category in System.Enum.GetValues(typeof(WorkGroupCategory)))
        {
            professionNamesByFamilyTypeDict.Add((WorkGroupCategory)category, new List<NPCProfessionName>());
        }

        foreach (var groupDef in allWorkGroupPurposeDefinitions)
        {
            // The converted list is stored per work group and also used to build the category
            // table below.
            var professions = Utils.ToEnumList(groupDef.associatedProfessions);

            // Work group names must be unique across definitions, because Dictionary.Add throws on
            // a second definition with the same name.
            workGroupDefinitionLib.Add(groupDef.workGroupName, groupDef);
            workGroupProfessionListLib.Add(groupDef.workGroupName, professions);

            foreach (OrganizationType type in System.Enum.GetValues(typeof(OrganizationType)))
            {
                // Flag test: a definition whose addedToOrganizationType is A|B goes into the lists
                // for A and B, and an enum member whose value is 0 never matches.
                if ((groupDef.addedToOrganizationType & type) != 0)
                {
                    allWorkGroupByOrganizationTypeDict[type].Add(groupDef);

                    // The tutorial start list is a subset of the standard one: a definition needs
                    // both singleGeneratedFromStart and generatedInTutorial. The player-creatable
                    // list is filled independently.
                    if (groupDef.singleGeneratedFromStart)
                    {
                        standardStartGeneratedWorkGroupByOrganizationTypeDict[type].Add(groupDef);
                        if (groupDef.generatedInTutorial)
                            tutorialStartGeneratedWorkGroupByOrganizationTypeDict[type].Add(groupDef);
                    }

                    if (groupDef.canBeCreatedByPlayer)
                        creatableWorkGroupByOrganizationTypeDict[type].Add(groupDef);
                }
            }
            
            foreach( WorkGroupCategory category in System.Enum.GetValues(typeof(WorkGroupCategory)))
            {
                // Each category a definition's flags include collects that definition's
                // professions. The Contains check keeps each profession listed once per category,
                // even when several definitions share it.
                if ((category & groupDef.workGroupCategory) != 0)
                {
                    foreach (var p in professions)
                    {
                        if (!professionNamesByFamilyTypeDict[category].Contains(p))
                        {
                            professionNamesByFamilyTypeDict[category].Add(p);
                        }
                    }
                }
            }

            foreach (var profession in groupDef.associatedProfessions)
            {
                if (!professionToWorkGroupLib.ContainsKey(profession.professionName))
                {
                    professionToWorkGroupLib.Add(profession.professionName, new List<WorkGroupName>());
                }
                // A profession maps to every work group that lists it, collected in the order the
                // definitions are loaded.
                professionToWorkGroupLib[profession.professionName].Add(groupDef.workGroupName);
            }
        }
    }

    #endregion

    #region Creating Workgroups

    public WorkGroup CreateWorkGroup(WorkGroupDefinition workGroupDefinition, WorldOrganization createdByOrganization)
    {
        WorkGroup workGroup = new WorkGroup(workGroupDefinition);
        // The ID is taken first but assigned only after setup, just before the group is registered
        // under it.
        var newID = NPCManager.instance.workGroupDB.GetNewID();

        // Only slots the definition fills are set, so empty slots keep the WorkGroup's own
        // default.
        if (workGroupDefinition.headSlot != null)
        {
            workGroup.SetPreferredEquipment(EquipmentSlot.Head, workGroupDefinition.headSlot);
        }

        if (workGroupDefinition.bodySlot != null)
        {
            workGroup.SetPreferredEquipment(EquipmentSlot.Body, workGroupDefinition.bodySlot);
        }

        if (workGroupDefinition.leftHandSlot != null)
        {
            workGroup.SetPreferredEquipment(EquipmentSlot.LeftHand, workGroupDefinition.leftHandSlot);
        }

        if (workGroupDefinition.rightHandSlot != null)
        {
            workGroup.SetPreferredEquipment(EquipmentSlot.RightHand, workGroupDefinition.rightHandSlot);
        }

        if (workGroupDefinition.jewelrySlot != null)
        {
            workGroup.SetPreferredEquipment(EquipmentSlot.Jewelry, workGroupDefinition.jewelrySlot);
        }

        if (workGroupDefinition.shoesSlot != null)
        {
            workGroup.SetPreferredEquipment(EquipmentSlot.Feet, workGroupDefinition.shoesSlot);
        }

        // These overrides run after the definition's slots, so a Ruler group's FineClothes
        // replaces any body item the definition set. Groups of other organizations keep their
        // default pay.
        if (createdByOrganization.IsRulingOrganization())
        {
            if (workGroup.GetWorkGroupCategory() == WorkGroupCategory.Ruler)
                workGroup.SetPreferredEquipment(EquipmentSlot.Body, EquipmentName.FineClothes);

            // Military and Servant groups take the plain threshold. Because of the else-if, the
            // High Council multiplier applies only when the category is neither of those; a
            // threshold of 10 with a multiplier of 1.5 gives a pay of 15.
            if (workGroup.GetWorkGroupCategory() == WorkGroupCategory.Military ||
                workGroup.GetWorkGroupCategory() == WorkGroupCategory.Servant)
               workGroup.SetIndividualPayAmount( DemesneManager.instance.demesneData.demesnePayHappinessThreshold);
            else if( workGroup.GetWorkGroupName() == WorkGroupName.HighCouncil)
                workGroup.SetIndividualPayAmount(Mathf.RoundToInt(DemesneManager.instance.demesneData.demesnePayHappinessThreshold * DemesneManager.instance.demesneData.highCouncilPayMultiplier));
        }

        workGroup.id = newID;
        // The group is added to the database under the ID already stored on it, so the two always
        // agree.
        NPCManager.instance.workGroupDB.AddToDB(newID, workGroup);

       

        return workGroup;
    }

    public WorkGroup RestoreWorkGroup(WorkGroupSaveData workGroupSaveData)
    {
        // The saved purpose ID is cast back to a name; that name needs a loaded definition, or the
        // indexer throws.
        WorkGroupName groupName = (WorkGroupName)workGroupSaveData.workGroupPurposeID;
        

        var workGroup = new WorkGroup(workGroupDefinitionLib[groupName]);
        // The saved ID is kept instead of requesting a new one, and the group is not added to the
        // database here.
        workGroup.id = workGroupSaveData.id;

        var enumerator = workGroup.LoadSaveData(workGroupSaveData);

        // The load coroutine is advanced once only, so any part of LoadSaveData after its first
        // yield is not run here.
        enumerator.MoveNext();

        return workGroup;
    }

    #endregion

    #region Access Data

    public List<WorkGroupName> GetWorkGroupPurposeTypeForProfession(NPCProfessionName professionName)
    {
        // Throws for a profession that no definition names; see the note on the table.
        return professionToWorkGroupLib[professionName];
    }

    public List<WorkGroupDefinition> GetAllWorkGroups(OrganizationType organizationType)
    {
        return allWorkGroupByOrganizationTypeDict[organizationType];
    }

    /// <summary>
    /// The tutorial uses the tutorial start list; every other mode uses the standard one.
    /// </summary>
    public List<WorkGroupDefinition> GetWorkGroupsForStart(OrganizationType organizationType)
    {
        if (GameManager.instance.gameMode == GameMode.Tutorial)
            return tutorialStartGeneratedWorkGroupByOrganizationTypeDict[organizationType];
        else
            return standardStartGeneratedWorkGroupByOrganizationTypeDict[organizationType];
    }

    public List<WorkGroupDefinition> GetCreatableWorkGroups(OrganizationType organizationType)
    {
        return creatableWorkGroupByOrganizationTypeDict[organizationType];
    }
    
    public List<NPCProfessionName> GetProfessionsForWorkGroup(WorkGroupName workGroupPurpose)
    {
        return workGroupProfessionListLib[workGroupPurpose];
    }

    
    public List<NPCProfessionName> GetAllWorkGroupProfessionsForFamilyType(WorkGroupCategory workGroupCategory)
    {
        return professionNamesByFamilyTypeDict[workGroupCategory];
    }



    public Sprite GetWorkGroupIcon(WorkGroupName workGroupName)
    {
        // Unlike the other name lookups, an unknown name returns null here instead of throwing.
        if (workGroupDefinitionLib.TryGetValue(workGroupName, out WorkGroupDefinition workGroupDefinition))
        {
            return workGroupDefinition.icon;
        }

        return null;
    }


    /// <summary>
    /// These one-line lookups use the indexer, so a name with no loaded definition throws
    /// KeyNotFoundException.
    /// </summary>
    public WorkGroupCategory GetWorkGroupCategory(WorkGroupName workGroupName) => workGroupDefinitionLib[workGroupName].workGroupCategory;

    public bool CanBeCreatedByPlayer(WorkGroupName workGroupName) => workGroupDefinitionLib[workGroupName].canBeCreatedByPlayer;

    public WorkGroupDefinition GetWorkGroupDefinition(WorkGroupName workGroupName) => workGroupDefinitionLib[workGroupName];

    #endregion
}
