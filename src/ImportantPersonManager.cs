/*
 * Tracks which NPCs hold special roles and enforces the rules for granting and removing them.
 * Awake loads each role definition from Resources into a type-keyed map and creates a registry
 * list for every enum value. The registry lists only holders whose organization is owned by the
 * Settlement. ValidateImportantPersonAssignment checks a candidate against the role's definition.
 * AssignImportantPerson swaps roles with penalties, debuffs, bishop seating and partner roles, and
 * the listeners hooked in AfterLoadingFinished keep the registry current on deaths and ownership
 * changes. Serialize returns an empty record and the load steps only yield, so InitNewGameData is
 * where the registry is filled from all NPCs.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;
using Debuffs;

public class ImportantPersonManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Set in Awake. If several instances wake, the last one wins.
    /// </summary>
    public static ImportantPersonManager instance;

    /// <summary>
    /// Keyed by each definition's own type. Methods that index it directly throw
    /// KeyNotFoundException for a type without a loaded definition, while the TryGetValue checks
    /// return false instead.
    /// </summary>
    Dictionary<ImportantPersonType, ImportantPersonDefinition> importantPersonDefinitions;
    /// <summary>
    /// Holds every enum value from Awake on, so indexing by type never misses. Index 0 is what
    /// GetImportantPerson treats as the single holder.
    /// </summary>
    Dictionary<ImportantPersonType, List<WorldNPC>> worldImportantPersonDictionary;

    public OnWorldNPCChange onWorldImportantPersonRemoved;
    public OnWorldNPCChange onWorldImportantPersonAdded;

    void Awake()
    {
        instance = this;

        // Created before any registry change can invoke them.
        onWorldImportantPersonRemoved = new OnWorldNPCChange();
        onWorldImportantPersonAdded = new OnWorldNPCChange();
        
        importantPersonDefinitions = new Dictionary<ImportantPersonType, ImportantPersonDefinition>();
        foreach(ImportantPersonDefinition importantPersonDefinition in Resources.LoadAll<ImportantPersonDefinition>(@"ScriptableObjects/ImportantPersonDefinitions/"))
        {
            // Dictionary.Add throws ArgumentException if two assets declare the same
            // importantPersonType.
            importantPersonDefinitions.Add(importantPersonDefinition.importantPersonType, importantPersonDefinition);
        }

        worldImportantPersonDictionary = new Dictionary<ImportantPersonType, List<WorldNPC>>();
        // One empty list per enum value, Undefined included.
        foreach (ImportantPersonType type in Enum.GetValues(typeof(ImportantPersonType)))
        {
            worldImportantPersonDictionary.Add(type, new List<WorldNPC>());
        }

    }

    public ISerializableItem Serialize()
    {
        // The record has no fields. The role itself is kept on each BaseNPC through
        // SetImportantPersonType, not in this manager.
        return new ImportantPersonManagerSaveData();
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        yield return 0;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield return 0;
    }
    public IEnumerator AfterLoadingFinished()
    {
        // Subscriptions start only here, so deaths and ownership changes before loading finishes
        // never reach the registry.
        NPCManager.instance.OnWorldNPCDeathWithFamily.AddListener(OnWorldNPCDeathWithFamily);
        NPCManager.instance.OnWorldOrganizationOwnerChanged.AddListener(OnOrganizationOwnerChange);

        yield return 0;
    }
    /// <summary>
    /// TryAddWorldImportantPerson skips NPCs without a role and members of organizations not owned
    /// by the Settlement, and it ignores NPCs already listed.
    /// </summary>
    public void InitNewGameData()
    {
        // The ruling family is generated with the world, before this runs, already holding its roles.
        foreach (WorldNPC npc in NPCManager.instance.worldNPCDB.GetAllItems())
            TryAddWorldImportantPerson(npc);
    }

    public Sprite GetImportantPersonIcon(ImportantPersonType type)
    {
        // Throws KeyNotFoundException when the type has no definition.
        return importantPersonDefinitions[type].icon;
    }

    public bool CanWorkGroupHaveImportantPersonType(ImportantPersonType importantPersonType, WorkGroup newWorkGroup)
    {
        if (!importantPersonDefinitions.TryGetValue(importantPersonType, out ImportantPersonDefinition importantPersonDefinition))
            return false;

        // Both sides are bit masks. For example, an allowed mask of 0b0101 and a group name of
        // 0b0100 AND to nonzero and pass, while a group name of 0b0010 gives 0 and fails.
        if ((newWorkGroup.GetWorkGroupName() & importantPersonDefinition.allowedWorkGroupName) == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// An NPC who already holds a role is rejected, with one exception the condition lets through:
    /// a current General being given Marshal. Everything else goes on to the full validation.
    /// </summary>
    public bool CanBeAssignedImportantPerson(WorldNPC worldNpc, ImportantPersonType importantPersonType, WorkGroup newWorkGroup)
    {
        //Los generales nunca dejan de ser generales excepto que asciendan a ruler (en cuyo caso pierden la rama general). En cambio, los mariscales asceendiendo a general.
        if (worldNpc.baseNPC.IsImportantPerson() && (importantPersonType != ImportantPersonType.Marshal || worldNpc.baseNPC.GetImportantPersonType() != ImportantPersonType.General))
        {
            return false;
        }

        return ValidateImportantPersonAssignment(worldNpc, importantPersonType, newWorkGroup);
    }

    /// <summary>
    /// The checks run in order and the first failure returns false. When newWorkGroup is null, the
    /// NPC's current group is checked instead.
    /// </summary>
    public bool ValidateImportantPersonAssignment(WorldNPC worldNpc, ImportantPersonType importantPersonType, WorkGroup newWorkGroup)
    {
        if (!importantPersonDefinitions.TryGetValue(importantPersonType, out ImportantPersonDefinition importantPersonDefinition))
            return false;

        WorldOrganization assignmentOrganization = worldNpc.GetWorldOrganization();
        BaseNPC assignmentNPC = worldNpc.baseNPC;
        WorkGroup assignmentWorkGroup = newWorkGroup != null ? newWorkGroup : worldNpc.GetAssignedWorkGroup();

        // Rejects when the candidate's organization stands below zero with the ruling
        // organization. Unlike the later check, this one does not exempt the ruling organization
        // itself.
        if (importantPersonDefinitions[importantPersonType].positiveDemesneRelationship)
        {
            if (assignmentNPC.worldNPC.GetWorldOrganization().GetFamilyRelationshipStandard(PlayerManager.instance.GetWorldRulingOrganization()) < 0)
                return false;
        }

        if (importantPersonDefinitions[importantPersonType].onlyAdults && !assignmentNPC.IsAdult())
        {
            return false;
        }


        // A single-in-world role fails while another NPC is registered for it. The current holder
        // passes, because of the Contains check.
        if(importantPersonDefinition.singleInWorld)
        {
            if(worldImportantPersonDictionary[importantPersonType].Count > 0 && !worldImportantPersonDictionary[importantPersonType].Contains(worldNpc))
            {
                return false;
            }
        }

        // Every prerequisite role needs at least one registered holder. Holders outside
        // Settlement-owned organizations are not listed, so they do not count.
        foreach (var prerequisity in importantPersonDefinition.prerequisities)
        {
            if (!ImportantPersonExists(prerequisity))
                return false;
        }

        // Fails if the target group already has this role, refuses UI edits, or has a name outside
        // the allowed mask.
        if (assignmentWorkGroup.HasImportantPerson(importantPersonType) || !assignmentWorkGroup.CanBeUIModified() || (assignmentWorkGroup.GetWorkGroupName() & importantPersonDefinition.allowedWorkGroupName) == 0)
        {
            return false;
        }

        if (assignmentOrganization.GetOrganizationOwner() != OrganizationOwner.Settlement)
        {
            return false;
        }

        // Same bit-mask test as the group name, applied to the organization type.
        if ((assignmentOrganization.baseOrganization.GetOrganizationType() & importantPersonDefinition.allowedOrganizationType) == 0)
        {
            return false;
        }

        WorldOrganization worldRulingOrganization = PlayerManager.instance.GetWorldRulingOrganization();//si la organización en que se encuentra es diferente a la de la del rey, la relaciçon entre la organización del personaje y la del rey tiene que ser positiva.
        if (importantPersonDefinition.positiveDemesneRelationship)
        {
            if (assignmentOrganization != worldRulingOrganization)
            {
                if (assignmentOrganization.GetFamilyRelationshipStandard(worldRulingOrganization) < 0)
                {
                    return false;
                }
            }
        }

        // All three of the NPC's masks must overlap the definition's allowed masks. Any one that
        // ANDs to 0 rejects.
        if ((assignmentNPC.GetSocialClassType() & importantPersonDefinition.allowedClassType) == 0 ||
            (assignmentNPC.GetWorkGroupCategory() & importantPersonDefinition.allowedWorkGroupCategory) == 0 ||
            (assignmentNPC.GetWorkGroupHierarchyType() & importantPersonDefinition.allowedWorkGroupHierarchyTypes) == 0)
        {
            return false;
        }


        return true;
    }


    #region Assignators
    /// <summary>
    /// Performs no validation itself. It undoes the previous role, sets the new type, moves the
    /// work group, applies the new role, redistributes members, resets the AI and finally handles
    /// the partner. Passing Undefined runs only the undo steps. For example, moving between two
    /// roles that both grant debuffs adds Demoted and then Promoted.
    /// </summary>
    public void AssignImportantPerson(WorldNPC worldNpc, ImportantPersonType importantPersonType, WorkGroup newWorkGroup = null, bool applyPenalties = true, bool notify = true)
    {
        //If it has previous job type, remove its added penalties or personal relationship changes
        ImportantPersonType previousImportantPersonType = worldNpc.baseNPC.GetImportantPersonType();

        //If it had a previous type, untrigger some stuff
        if (previousImportantPersonType != ImportantPersonType.Undefined)
        {
            // Throws KeyNotFoundException if the previous type has no definition.
            ImportantPersonDefinition previousImportantPersonDefinition = importantPersonDefinitions[previousImportantPersonType];

            if(applyPenalties)
            {
                if (previousImportantPersonDefinition.hasRulerPersonalRelationshipBonusAndPenalty)
                {
                    WorldNPC RulerWorldNpc = GetImportantPerson(ImportantPersonType.Ruler);
                    // Skipped when there is no registered Ruler, or when the NPC being reassigned
                    // is the Ruler.
                    if (RulerWorldNpc != null && RulerWorldNpc != worldNpc)
                    {
                        worldNpc.ChangeRelationship(RulerWorldNpc, NPCManager.instance.relationshipData.importantPersonRulerPersonalRelationshipSinglePenalty);
                    }
                }

                if (previousImportantPersonDefinition.hasRulingOrganizationRelationshipBonusAndPenalty)
                {
                    WorldOrganization assignationOrganization = worldNpc.GetWorldOrganization();
                    WorldOrganization rulerOrganization = PlayerManager.instance.GetWorldRulingOrganization();
                    // Skipped when the NPC already belongs to the ruling organization, so it never
                    // changes its relationship with itself.
                    if (assignationOrganization != rulerOrganization)
                    {
                        assignationOrganization.ChangeRelationship(rulerOrganization, NPCManager.instance.relationshipData.importantPersonRulerOrganizationRelationshipSinglePenalty);
                    }
                }

                if (previousImportantPersonDefinition.grantsPromotionAndDemotionDebuffs)
                {
                    worldNpc.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.Demoted)); 
                }
            }

            //Eliminamos al NPC de la silla episcopal
            if (previousImportantPersonDefinition.importantPersonType == ImportantPersonType.Bishop)
            {
                // The NPC's own organization gives up the NPC as head here. The seat is set again
                // below only if the new role is also Bishop.
                worldNpc.GetWorldOrganization().TryRemoveHeadOfOrganization(worldNpc);
            }

            //Unassignamos si estaba designado para la pareja
            TryRemovePartnerImportantRole(worldNpc);

            TryRemoveWorldImportantPerson(worldNpc);

            // No notification when notify is false, for non-council roles, or when the Ruler loses
            // the role.
            if (notify && previousImportantPersonDefinition.isHighCouncilRole && previousImportantPersonDefinition.importantPersonType != ImportantPersonType.Ruler)
            {
                NotificationManager.instance.TriggerNotification(NotificationName.HighCouncilMemberLost);
            }

        }

        worldNpc.baseNPC.SetImportantPersonType(importantPersonType);

        //If it's a work group change, we set the work group
        if (newWorkGroup != null)
        {
            // Leaves the current group before joining the new one. A null newWorkGroup leaves
            // membership untouched.
            worldNpc.GetAssignedWorkGroup().RemoveMember(worldNpc);
            newWorkGroup.AddMember(worldNpc);
        }

        //Apply changes if is transcendent and interesting type (non default)
        if (importantPersonType != ImportantPersonType.Undefined)
        {
            ImportantPersonDefinition importantPersonDefinition = importantPersonDefinitions[importantPersonType];

            //Ponemos al NPC a sentarse en la silla episcopal
            if (importantPersonDefinition.importantPersonType == ImportantPersonType.Bishop)
            {
                worldNpc.GetWorldOrganization().SetHeadOfOrganization(worldNpc);
            }
            
            if(importantPersonDefinition.grantsPromotionAndDemotionDebuffs)
            {
                worldNpc.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.Promoted));
            }

            // Registers only if the organization is owned by the Settlement, so roles in other
            // organizations are set on the NPC but not listed.
            TryAddWorldImportantPerson(worldNpc);
        }

        // Runs on every call, including clearing to Undefined.
        worldNpc.GetWorldOrganization().RedistributeMembersIntoWorkGroups();

        if (worldNpc.HasActiveNPC())
        {
            // NPCs without an active presence keep no AI state to reset.
            worldNpc.activeNPC.AIAgent.ResetGoalAndActivities();
        }

        // Reads the type just set, so the partner gets the role the new definition awards.
        TryAssignPartnerImportantRole(worldNpc);
    }

    /// <summary>
    /// Clears the partner only when the partner currently holds exactly the role this NPC's role
    /// awards. A partner holding any other role is left alone. The call uses the default penalties
    /// and notifications.
    /// </summary>
    public void TryRemovePartnerImportantRole(WorldNPC worldNpc)
    {
        ImportantPersonType previousImportantPersonType = worldNpc.baseNPC.GetImportantPersonType();
        if (previousImportantPersonType != ImportantPersonType.Undefined)
        {
            ImportantPersonDefinition previousImportantPersonDefinition = importantPersonDefinitions[previousImportantPersonType];
            if (previousImportantPersonDefinition.roleAwardedToPartner != null && worldNpc.GetPartner() != null && previousImportantPersonDefinition.roleAwardedToPartner.importantPersonType == worldNpc.GetPartner().baseNPC.GetImportantPersonType())
            {
                AssignImportantPerson(worldNpc.GetPartner(), ImportantPersonType.Undefined);
            }
        }
    }

    /// <summary>
    /// The partner is assigned directly, without ValidateImportantPersonAssignment. The check at
    /// the inner if skips the call when the partner already holds that role.
    /// </summary>
    public void TryAssignPartnerImportantRole(WorldNPC worldNpc)
    {
        ImportantPersonType importantPersonType = worldNpc.baseNPC.GetImportantPersonType();
        if (importantPersonType != ImportantPersonType.Undefined)
        {
            ImportantPersonDefinition importantPersonDefinition = importantPersonDefinitions[importantPersonType];
            if (importantPersonDefinition.roleAwardedToPartner != null && worldNpc.GetPartner() != null)
            {
                if (importantPersonDefinition.roleAwardedToPartner.importantPersonType != worldNpc.GetPartner().baseNPC.GetImportantPersonType())
                {
                    AssignImportantPerson(worldNpc.GetPartner(), importantPersonDefinition.roleAwardedToPartner.importantPersonType);
                }
            }
        }
    }

    /// <summary>
    /// Counts registered holders only, so role holders in organizations not owned by the Settlement
    /// do not count.
    /// </summary>
    public bool ImportantPersonExists(ImportantPersonType importantPersonType)
    {
        return worldImportantPersonDictionary[importantPersonType].Count > 0;
    }

    /// <summary>
    /// Returns the earliest registered holder, because entries are appended in order.
    /// </summary>
    public WorldNPC GetImportantPerson(ImportantPersonType importantPersonType)
    {
        if (worldImportantPersonDictionary[importantPersonType].Count > 0)
        {
            return worldImportantPersonDictionary[importantPersonType][0];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the first holder's activeNPC as stored, without the HasActiveNPC test used in
    /// GetActiveImportantPersons.
    /// </summary>
    public ActiveNPC GetActiveImportantPerson(ImportantPersonType importantPersonType)
    {
        if (worldImportantPersonDictionary[importantPersonType].Count > 0)
        {
            return worldImportantPersonDictionary[importantPersonType][0].activeNPC;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the registry's own list rather than a copy, so changes made by a caller change the
    /// registry.
    /// </summary>
    public List<WorldNPC> GetImportantPersons(ImportantPersonType importantPersonType)
    {
        return worldImportantPersonDictionary[importantPersonType];
    }

    /// <summary>
    /// Builds a new list on every call, keeping only holders that currently have an active NPC.
    /// </summary>
    public List<ActiveNPC> GetActiveImportantPersons(ImportantPersonType importantPersonType)
    {
        List<WorldNPC> worldImportantPersons = GetImportantPersons(importantPersonType);
        List<ActiveNPC> activeImportantPersons = new List<ActiveNPC>();
        foreach (WorldNPC worldNPC in worldImportantPersons)
        {
            if (worldNPC.HasActiveNPC())
            {
                activeImportantPersons.Add(worldNPC.activeNPC);
            }
        }
        return activeImportantPersons;
    }
    #endregion

    #region Property checkers

    public bool HasImportantPersonRulerPersonalRelationshipBonus(BaseNPC baseNPC)
    {
        // The && short-circuits, so the definition map is indexed only for NPCs that hold a role.
        return baseNPC.IsImportantPerson() && importantPersonDefinitions[baseNPC.GetImportantPersonType()].hasRulerPersonalRelationshipBonusAndPenalty;
    }

    public bool HasImportantPersonRulerOrganizationRelationshipBonus(BaseNPC baseNPC)
    {
        return baseNPC.IsImportantPerson() && importantPersonDefinitions[baseNPC.GetImportantPersonType()].hasRulingOrganizationRelationshipBonusAndPenalty;
    }
    #endregion

    #region Conditional unassignment triggers
    public void TryUnassignOnNegativeDemesneRelationship(WorldNPC member)
    {
        if (member.baseNPC.IsImportantPerson() && importantPersonDefinitions[member.baseNPC.GetImportantPersonType()].unassignOnNegativeDemesneRelationship)
        {
            // Clears the role without relationship penalties or the Demoted debuff. Notifications
            // still follow the default.
            AssignImportantPerson(member, ImportantPersonType.Undefined, null, false);
        }
    }
    #endregion

    #region WorldImportantPersonHandling

    /// <summary>
    /// Only drops the NPC from the registry. The role type stored on the NPC is unchanged.
    /// </summary>
    void OnWorldNPCDeathWithFamily(WorldNPC npc , AIAgentDamageType damageType)
    {
        TryRemoveWorldImportantPerson(npc);
    }

    void OnOrganizationOwnerChange(WorldOrganization organization)
    {
        // Settlement ownership registers every member who holds a role. Any other owner sends
        // every member through AssignImportantPerson with Undefined, which also redistributes work
        // groups and resets the AI for members who had no role.
        if(organization.GetOrganizationOwner() == OrganizationOwner.Settlement)
        {
            foreach (WorldNPC npc in organization.GetMembers())
            {
                TryAddWorldImportantPerson(npc);
            }
        }
        else
        {
            foreach (WorldNPC npc in organization.GetMembers())
            {
                AssignImportantPerson(npc, ImportantPersonType.Undefined);
            }
        }
    }

    public void TryAddWorldImportantPerson(WorldNPC npc)
    {
        if (npc.baseNPC.IsImportantPerson() && npc.GetWorldOrganization().GetOrganizationOwner() == OrganizationOwner.Settlement)
        {
            ImportantPersonType importantPersonAdded = npc.baseNPC.GetImportantPersonType();

            // The Contains test keeps each NPC listed once, and the added event fires only on a
            // real insertion.
            if(!worldImportantPersonDictionary[importantPersonAdded].Contains(npc))
            {
                worldImportantPersonDictionary[importantPersonAdded].Add(npc);
                onWorldImportantPersonAdded.Invoke(npc);
            }
        }
    }

    void TryRemoveWorldImportantPerson(WorldNPC npc)
    {
        if (npc.baseNPC.IsImportantPerson())
        {
            // List.Remove does nothing when the NPC is absent, but the removed event below still
            // fires.
            worldImportantPersonDictionary[npc.baseNPC.GetImportantPersonType()].Remove(npc);
            onWorldImportantPersonRemoved.Invoke(npc);
        }
    }

    #endregion

    #region Privileges
    public bool HasPrivileges(ImportantPersonType importantPersonType)
    {
        // Throws KeyNotFoundException when the type has no definition.
        return importantPersonDefinitions[importantPersonType].hasPrivileges;
    }

    public bool IsPaidByHighCouncil(ImportantPersonType importantPersonType)
    {
        // A fixed set of three types that is independent of the loaded definitions. The next
        // method works the same way.
        return importantPersonType == ImportantPersonType.Executioner || importantPersonType == ImportantPersonType.IntelligenceOfficer || importantPersonType == ImportantPersonType.Marshal;
    }

    public bool IsRulingFamilyHighCouncilRole(ImportantPersonType importantPersonType)
    {
        return importantPersonType == ImportantPersonType.MasterOfAffairs || importantPersonType == ImportantPersonType.MasterOfLaw || importantPersonType == ImportantPersonType.MasterOfCoin;
    }


    #endregion
}
