/*
 * Holds the persistent identity of one NPC: name, gender, attraction, social class, work-group
 * standing, family links, looks, stats and equipment. It exposes queries and setters over that
 * data. Persistence runs in steps: Serialize flattens the NPC into a BaseNPCSaveData, storing
 * references as numeric IDs with -1 for none, and LoadSaveData restores the plain values.
 * BindSaveData then turns the saved IDs back into objects through NPCManager's databases, so every
 * referenced NPC, organization and relationship must already be in those databases.
 * AfterLoadingFinished runs once per instance, and the worldNPC link lets two setters rearrange
 * bed ownership in the NPC's active organization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BaseNPC : ISerializable, IMortalObject, IDBItem
{
    public int id;
    public ActiveNPC activeNPC;

    public WorldNPC worldNPC;
    public Corpse activeCorpse;
    public string firstName;
    /// <summary>
    /// Starts as an empty string; GetLastName falls back to it only when the NPC has neither a
    /// married-in nor an origin organization.
    /// </summary>
    string fixedLastName = "";
    private string customTitle;
    public Gender gender;
    public NPCAgeGroup ageGroup;
    public NPCPersonalityType personalityType;

    public bool likeMale;
    public bool likeFemale;

    public int decorationID = -1;

    public uint birthTime;
    public uint deathTimestamp;

    BaseOrganization marriedInOrganization;
    BaseOrganization originOrganization;

    ImportantPersonType importantPersonType;

    SocialClassType socialClassType;

    WorkGroupCategory workGroupCategory;
    /// <summary>
    /// World time at which workGroupCategory was last assigned through SetWorkGroupCategory; saved
    /// and restored with the NPC.
    /// </summary>
    uint workGroupCategorySetTime;
    WorkGroupHierarchyType workGroupHierarchyType;

    public int STR;

    public int INT;

    public int DEX;

    public BaseNPC mom;
    public BaseNPC dad;
    /// <summary>
    /// Both partner and romance links are saved as numeric IDs, with -1 for null, and are resolved
    /// back to NPCs in BindSaveData.
    /// </summary>
    private BaseNPC latestPartner;
    private BaseNPC latestRomance;

    public List<BaseNPC> children;
    public List<BaseNPC> siblings;

    public Ancestry ancestry;
    /// <summary>
    /// Keyed by the other NPC, with the shared PersonalRelationship as value; Serialize stores only
    /// the relationship ids and BindSaveData rebuilds the keys from each relationship's
    /// participants.
    /// </summary>
    public WeakReferenceCollection personalRelationships;

    public int hairStyleID;
    public int beardStyleID;
    public int hairColorID;
    public int underwearID;

    public SkinToneDefinition skinTone;

    Sprite npcPreview;

    /// <summary>
    /// Filled in the constructor with one entry per slot from GetNPCEquipmentSlots, each null until
    /// something is equipped, so indexing by any of those slots does not throw.
    /// </summary>
    public Dictionary<EquipmentSlot, Equipment> equipments;

    public NPCChangedEvent NPCChangedEvent;
    public NPCChangedEvent personalRelationshipChangedEvent;

    /// <summary>
    /// Guard that lets AfterLoadingFinished run its body at most once per instance.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished = false;

    /// <summary>
    /// Builds a default ancestry, empty relationship, sibling and child containers and both change
    /// events, then fills equipments with null slots; identity fields stay at their defaults until
    /// set or loaded.
    /// </summary>
    public BaseNPC()
    {

        ancestry = new Ancestry(null, null, -1);

        personalRelationships = new WeakReferenceCollection();

        NPCChangedEvent = new NPCChangedEvent();
        personalRelationshipChangedEvent = new NPCChangedEvent();

        siblings = new List<BaseNPC>();
        children = new List<BaseNPC>();

        InitAllowedEquipment();
    }

    /// <summary>
    /// Every NPC or organization reference becomes its GetNumID, with -1 standing for null,
    /// matching the -1 checks in BindSaveData. skinTone must be non-null because its name is read.
    /// Enums are stored as ints, and the work-group fields go into the socialPurpose* save fields,
    /// so renaming either side must keep that mapping in step.
    /// </summary>
    public ISerializableItem Serialize()
    {
        BaseNPCSaveData saveData = new();
        saveData.id = id;

        saveData.ancestry = (AncestrySaveData)ancestry.Serialize();

        saveData.birthTime = birthTime;
        saveData.deathTimestamp = deathTimestamp;
        saveData.skinTone = skinTone.name;
        saveData.personalityType = (int)personalityType;
        saveData.gender = (int)gender;
        saveData.fixedLastName = fixedLastName;
        saveData.hairStyleID = hairStyleID;
        saveData.hairColorID = hairColorID;
        saveData.beardStyleID = beardStyleID;
        saveData.likeMale = likeMale;
        saveData.likeFemale = likeFemale;
        saveData.decorationID = decorationID;
        saveData.underwearID = underwearID;
        saveData.importantPersonType = (int)importantPersonType;
        saveData.socialClassType = (int)socialClassType;
        saveData.socialPurposeType = (int)workGroupCategory;
        saveData.socialPurposeHierarchyType = (int)workGroupHierarchyType;
        saveData.socialPurposeSetTime = workGroupCategorySetTime;
        saveData.title = customTitle;
        saveData.firstName = firstName;
        saveData.STR = STR;
        saveData.DEX = DEX; 
        saveData.INT = INT;

        if (mom != null)
        {
            saveData.momID = mom.GetNumID();
        }
        else
        {
            saveData.momID = -1;
        }

        if (dad != null)
        {
            saveData.dadID = dad.GetNumID();
        }
        else
        {
            saveData.dadID = -1; 
        }

        if (originOrganization != null)
        {
            saveData.originOrganizationID = originOrganization.GetNumID();
        }
        else
        {
            saveData.originOrganizationID = -1;
        }

        if (marriedInOrganization != null)
        {
            saveData.marriedInOrganizationID = marriedInOrganization.GetNumID();
        }
        else
        {
            saveData.marriedInOrganizationID = -1;
        }

        if (latestPartner != null)
        {
            saveData.latestPartnerID = latestPartner.GetNumID();
        }
        else
        {
            saveData.latestPartnerID = -1;
        }

        if (latestRomance != null)
        {
            saveData.latestRomanceID = latestRomance.GetNumID();
        }
        else
        {
            saveData.latestRomanceID = -1;
        }

        // Children and siblings are written in list order; equipment below is written only for
        // occupied slots, so an empty slot leaves no entry at all.
        saveData.childrenID = new List<int>(children.Count);
        foreach (BaseNPC child in children)
        {
            saveData.childrenID.Add(child.GetNumID());
        }

        saveData.siblingsID = new List<int>(siblings.Count);
        foreach (BaseNPC sibling in siblings)
        {
            saveData.siblingsID.Add(sibling.GetNumID());
        }

        saveData.equipmentSaveData = new List<EquipmentSaveData>();
        foreach (KeyValuePair<EquipmentSlot, Equipment> keyValuePair in equipments)
        {
            if (keyValuePair.Value != null)
            {
                saveData.equipmentSaveData.Add((EquipmentSaveData)keyValuePair.Value.Serialize());
            }
        }

        saveData.personalRelationshipIDs = new List<int>();
        // Only the relationship's own id is kept; the NPC key is recovered from the relationship's
        // participants when binding.
        foreach (KeyValuePair<BaseNPC, PersonalRelationship> npcRelPair in personalRelationships.GetDictionary())
        {
            saveData.personalRelationshipIDs.Add(npcRelPair.Value.id);
        }

        return saveData;
    }

    /// <summary>
    /// Restores only values that need no other objects. birthTime is assigned before ageGroup is
    /// recomputed, because GetAgeInYears reads birthTime against the current world time; swapping
    /// those lines would derive the age group from the previous birth time.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        BaseNPCSaveData p_saveData = (BaseNPCSaveData)saveData;

        // MoveNext runs the nested enumerator synchronously up to its first yield instead of
        // handing it back to the caller.
        ancestry.LoadSaveData(p_saveData.ancestry).MoveNext();

        deathTimestamp = p_saveData.deathTimestamp;
        personalityType = (NPCPersonalityType)p_saveData.personalityType;
        fixedLastName = p_saveData.fixedLastName;
        likeMale = p_saveData.likeMale;
        likeFemale = p_saveData.likeFemale;
        importantPersonType = (ImportantPersonType)p_saveData.importantPersonType;
        socialClassType = (SocialClassType)p_saveData.socialClassType;
        workGroupCategory = (WorkGroupCategory)p_saveData.socialPurposeType;
        workGroupHierarchyType = (WorkGroupHierarchyType)p_saveData.socialPurposeHierarchyType;
        workGroupCategorySetTime = p_saveData.socialPurposeSetTime;
        customTitle = p_saveData.title;
        firstName = p_saveData.firstName;
        gender = (Gender)p_saveData.gender;
        birthTime = p_saveData.birthTime;
        ageGroup = GetAgeGroupFromAge(GetAgeInYears());

        STR = p_saveData.STR;
        DEX = p_saveData.DEX;
        INT = p_saveData.INT;
        yield break;
    }

    /// <summary>
    /// Resolves saved IDs against NPCManager's NPC, organization and relationship databases. NPC
    /// references saved as -1 become null, while the organization fields are assigned only when the
    /// ID is not -1 and otherwise keep their current value. Child and sibling IDs whose lookup
    /// returns null are skipped, and resolved entries are appended to the existing lists.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        BaseNPCSaveData p_saveData = (BaseNPCSaveData)saveData;

        ancestry.BindSaveData(p_saveData.ancestry).MoveNext();

        if (p_saveData.momID != -1)
        {
            mom = NPCManager.instance.baseNPCDB.GetItemByID(p_saveData.momID);
        }
        else
        {
            mom = null;
        }

        if (p_saveData.dadID != -1)
        {
            dad = NPCManager.instance.baseNPCDB.GetItemByID(p_saveData.dadID);
        }
        else
        {
            dad = null;
        }

        if (p_saveData.latestPartnerID != -1)
        {
            latestPartner = NPCManager.instance.baseNPCDB.GetItemByID(p_saveData.latestPartnerID);
        }
        else
        {
            latestPartner = null;
        }

        if (p_saveData.latestRomanceID != -1)
        {
            latestRomance = NPCManager.instance.baseNPCDB.GetItemByID(p_saveData.latestRomanceID);
        }
        else
        {
            latestRomance = null;
        }

        foreach (int id in p_saveData.childrenID)
        {
            BaseNPC child = NPCManager.instance.baseNPCDB.GetItemByID(id);
            if (child != null)
            {
                children.Add(child);
            }
        }

        foreach (int id in p_saveData.siblingsID)
        {
            BaseNPC sibling = NPCManager.instance.baseNPCDB.GetItemByID(id);
            if (sibling != null)
            {
                siblings.Add(sibling);
            }
        }

        if (p_saveData.originOrganizationID != -1)
        {
            originOrganization = NPCManager.instance.baseOrganizationDB.GetItemByID(p_saveData.originOrganizationID);
        }

        if (p_saveData.marriedInOrganizationID != -1)
        {
            marriedInOrganization = NPCManager.instance.baseOrganizationDB.GetItemByID(p_saveData.marriedInOrganizationID);
        }

        // The other participant is participantB when participantA is this NPC, otherwise
        // participantA; a missing relationship or a null other participant is logged and skipped.
        foreach (int relationshipID in p_saveData.personalRelationshipIDs)
        {
            PersonalRelationship personalRelationship = NPCManager.instance.relationshipDB.GetItemByID(relationshipID);
            if (personalRelationship != null)
            {
                BaseNPC otherNPC = personalRelationship.participantA == this ? personalRelationship.participantB : personalRelationship.participantA;

                if (otherNPC != null)
                {
                    personalRelationships.Add(otherNPC, personalRelationship);
                }
                else
                {
                    Logger.LogAllError("Trying to add relationship where npc participant is null.");
                }
            }
            else
            {
                Logger.LogAllError("Relationship is null for " + GetFullName());
            }

        }

        yield break;
    }

    /// <summary>
    /// The flag is set before the ancestry step, so any later call returns immediately.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }

        hasExecutedAfterLoadingFinished = true;

        ancestry.AfterLoadingFinished().MoveNext();

        yield break;
    }

    /// <summary>
    /// Cutoffs scale with NPCManager.instance.NPCMaxAge: below 20 % of it (rounded) is Young, below
    /// 75 % is Adult, anything else is Old. With a max age of 80 the cutoffs are 16 and 60, so ages
    /// 15, 16 and 60 map to Young, Adult and Old.
    /// </summary>
    public static NPCAgeGroup GetAgeGroupFromAge(uint age)
    {
        if (age < Mathf.RoundToInt(NPCManager.instance.NPCMaxAge * 0.2f))
        {
            return NPCAgeGroup.Young;
        }
        else if (age < Mathf.RoundToInt(NPCManager.instance.NPCMaxAge * 0.75f))
        {
            return NPCAgeGroup.Adult;
        }

        return NPCAgeGroup.Old;
    }

    /// <summary>
    /// Derived from birthTime and GameManager's current world time, so it grows as world time
    /// advances; within this class ageGroup is recomputed from it only in LoadSaveData.
    /// </summary>
    public uint GetAgeInYears()
    {
        return WorldTime.GetAgeInYears(GameManager.instance.GetWorldTime(), birthTime);
    }

    public Sprite GetPreviewSprite()
    {
        return npcPreview;
    }

    public void UpdateVisuals(Sprite npcPreview)
    {
        this.npcPreview = npcPreview;
    }

    public BaseNPC GetLatestPartner()
    {
        return latestPartner;
    }

    public BaseNPC GetLatestRomance()
    {
        return latestRomance;
    }

    public void SetLatestPartner(BaseNPC latestPartner)
    {
        this.latestPartner = latestPartner;
    }

    public void SetLatestRomance(BaseNPC latestRomance)
    {
        this.latestRomance = latestRomance;
    }

    public void SetTitle(string title)
    {
        customTitle = title;
    }

    /// <summary>
    /// Precedence is married-in organization name, then origin organization name, then
    /// fixedLastName, then empty; a null fixedLastName also yields empty.
    /// </summary>
    public string GetLastName()
    {
        if (marriedInOrganization != null)
        {
            return marriedInOrganization.GetOrganizationName();
        }
        else if (originOrganization != null)
        {
            return originOrganization.GetOrganizationName();
        }
        else if (fixedLastName != null)
        {
            return fixedLastName;
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// An empty last name drops the separating space, so an NPC with no organizations and an empty
    /// fixed last name gets just the first name.
    /// </summary>
    public string GetFullName()
    {
        string lastName = GetLastName();

        if (lastName != "")
        {
            return firstName + " " + lastName;
        }
        else
        {
            return firstName;
        }
    }

    /// <summary>
    /// Only a Ruler gets customTitle prefixed; every other type returns the bare first name.
    /// </summary>
    public string GetFirstNameWithTitle()
    {
        if(importantPersonType == ImportantPersonType.Ruler)
        {
            return customTitle + " " + firstName;
        }
        else
        {
            return firstName;
        }
    }

    public string GetFullNameWithTitle()
    {
        //Ruler custom title is more important than his actual ImportantPerson type fantasy title. so we return the custom one.
        if (importantPersonType == ImportantPersonType.Undefined)
        {
            return GetFullName();
        }
        else if(importantPersonType == ImportantPersonType.Ruler)
        {
            return customTitle + " " + GetFullName();
        }
        else
        {
            // Non-ruler important persons are prefixed with the localized name of their type
            // instead of customTitle.
            return LocalizationManager.GetDisplayName(importantPersonType) + " " + GetFullName();
        }
    }

    public void SetFixedLastName(string name)
    {
        fixedLastName = name;
    }

    /// <summary>
    /// The field is assigned before NPCChangedEvent fires and before BedBehavior rearranges beds,
    /// so listeners and the rearrangement both see the new type. The rearrangement happens only
    /// when the NPC is in the world and its WorldNPC has an active organization.
    /// </summary>
    public void SetImportantPersonType(ImportantPersonType type)
    {
        importantPersonType = type;
        NPCChangedEvent.Invoke(this);

        if (HasWorldNPC() && worldNPC.GetActiveOrganization() != null)
        {
            StructureBehavior.BedBehavior.RearrangeBedOwnership(worldNPC.GetActiveOrganization());
        }
    }

    public bool IsImportantPerson()
    {
        return importantPersonType != ImportantPersonType.Undefined;
    }

    /// <summary>
    /// Needs both an important-person type and ImportantPersonManager granting privileges to that
    /// type.
    /// </summary>
    public bool IsImportantPersonWithPrivileges()
    {
        return IsImportantPerson() && ImportantPersonManager.instance.HasPrivileges(importantPersonType);
    }

    public bool IsPaidByHighCouncil()
    {
        return IsImportantPerson() &&  ImportantPersonManager.instance.IsPaidByHighCouncil(importantPersonType);
    }

    public ImportantPersonType GetImportantPersonType()
    {
        return importantPersonType;
    }

    public SocialClassType GetSocialClassType()
    {
        return socialClassType;
    }

    public bool IsNobleClass()
    {
        return socialClassType == SocialClassType.Noble;
    }

    /// <summary>
    /// Whether this NPC is attracted to people of the given gender.
    /// </summary>
    public bool GetLikes(Gender gender)
    {
        // Any gender other than Male reads likeFemale.
        return gender == Gender.Male ? likeMale : likeFemale;
    }

    public bool IsNonRulingNoble()
    {
        // Ruling is judged by workGroupCategory, not by importantPersonType.
        return socialClassType == SocialClassType.Noble && !IsRuler();
    }

    public bool IsArtisanClass()
    {
        return socialClassType == SocialClassType.Artisan;
    }

    public bool IsPeasantClass()
    {
        return socialClassType == SocialClassType.Peasant;
    }

    public void SetSocialClassType(SocialClassType socialClassType)
    {
        this.socialClassType = socialClassType;
    }

    public bool IsNonNoviceWorkGroupMember()
    {
        return workGroupHierarchyType != WorkGroupHierarchyType.Novice;
    }

    /// <summary>
    /// Notifies only when the caller asks and the new level is Initiated; the notification targets
    /// activeNPC.
    /// </summary>
    public void SetWorkGroupHierarchyType(WorkGroupHierarchyType workGroupHierarchyType, bool triggerNotification = false)
    {
        this.workGroupHierarchyType = workGroupHierarchyType;

        if(triggerNotification && workGroupHierarchyType == WorkGroupHierarchyType.Initiated)
        {
            NotificationManager.instance.TriggerNotification(NotificationName.MonkInitiated, NotificationContextTypeName.Default, targets: new List<INotificationTarget> {activeNPC });
        }
    }

    public WorkGroupHierarchyType GetWorkGroupHierarchyType()
    {
        return workGroupHierarchyType;
    }

    /// <summary>
    /// Stamps workGroupCategorySetTime with the current world time on every call, even if the
    /// category is unchanged, then rearranges beds under the same condition as
    /// SetImportantPersonType.
    /// </summary>
    public void SetWorkGroupCategory(WorkGroupCategory workGroupCategory)
    {
        this.workGroupCategory = workGroupCategory;
        workGroupCategorySetTime = GameManager.instance.GetWorldTime();

        if (HasWorldNPC() && worldNPC.GetActiveOrganization() != null)
        {
            StructureBehavior.BedBehavior.RearrangeBedOwnership(worldNPC.GetActiveOrganization());
        }
    }

    public uint GetWorkGroupCategorySetTime()
    {
        return workGroupCategorySetTime;
    }

    public WorkGroupCategory GetWorkGroupCategory()
    {
        return workGroupCategory;
    }

    public bool IsRulerOrWorker()
    {
        return workGroupCategory == WorkGroupCategory.Ruler || workGroupCategory == WorkGroupCategory.Worker;
    }

    public bool IsRuler()
    {
        return workGroupCategory == WorkGroupCategory.Ruler;
    }

    public bool IsMilitary()
    {
        return workGroupCategory == WorkGroupCategory.Military;
    }

    public bool IsClergy()
    {
        return workGroupCategory == WorkGroupCategory.Clergy;
    }
    
    public bool IsServant()
    {
        return workGroupCategory == WorkGroupCategory.Servant;
    }

    public bool IsArtisanClassOutsideClergy()
    {
        return IsArtisanClass() && workGroupCategory != WorkGroupCategory.Clergy;
    }

    public bool IsPeasantClassOutsideClergy()
    {
        return IsPeasantClass() && workGroupCategory != WorkGroupCategory.Clergy;
    }

    /// <summary>
    /// True for nobles, for artisans outside the clergy, and for important persons whose type has
    /// privileges; peasants qualify only through the last case.
    /// </summary>
    public bool AppliesHigherStandards()
    {
        return IsNobleClass() || IsArtisanClassOutsideClergy() || IsImportantPersonWithPrivileges();
    }

    /// <summary>
    /// Returns a new list of seven slots on each call; this list decides which keys equipments
    /// holds.
    /// </summary>
    public static List<EquipmentSlot> GetNPCEquipmentSlots()
    {
        List<EquipmentSlot> list = new List<EquipmentSlot>();
        list.Add(EquipmentSlot.Head);
        list.Add(EquipmentSlot.Body);
        list.Add(EquipmentSlot.LeftHand);
        list.Add(EquipmentSlot.RightHand);
        list.Add(EquipmentSlot.Jewelry);
        list.Add(EquipmentSlot.Feet);
        list.Add(EquipmentSlot.Leg);
        return list;
    }

    private void InitAllowedEquipment()
    {
        List<EquipmentSlot> npcEquipmentSlots = GetNPCEquipmentSlots();
        equipments = new Dictionary<EquipmentSlot, Equipment>();

        foreach (EquipmentSlot slot in npcEquipmentSlots)
        {
            equipments.Add(slot, null);
        }
    }

    public string GetID()
    {
        return "NPCBase_" + id.ToString();
    }

    public int GetNumID()
    {
        return id;
    }

    public void OnPrepareDestroyDBItem()
    {
    }
    public void OnDestroyDBItem()
    {
    }

    /// <summary>
    /// Being alive is judged only by having a WorldNPC link, the same test as HasWorldNPC.
    /// </summary>
    public bool IsAlive()
    {
        return worldNPC != null;
    }

    public bool IsDirectLineageMember(BaseOrganization baseOrganization)
    {
        return originOrganization == baseOrganization;
    }

    public BaseOrganization GetOriginOrganization()
    {
        return originOrganization;
    }

    public void SetOriginOrganization(BaseOrganization baseOrganization)
    {
        originOrganization = baseOrganization;
    }

    public BaseOrganization GetMarriedInOrganization()
    {
        return marriedInOrganization;
    }

    public void SetMarriedInOrganization(BaseOrganization baseOrganization)
    {
        marriedInOrganization = baseOrganization;
    }

    public bool HasActiveNPC()
    {
        return activeNPC != null;
    }

    /// <summary>
    /// Old also counts as adult; only Young is excluded.
    /// </summary>
    public bool IsAdult()
    {
        return ageGroup != NPCAgeGroup.Young;
    }

    public bool HasWorldNPC()
    {
        return worldNPC != null;
    }

    /// <summary>
    /// Sums GetDefenceBonus over occupied slots; empty slots add zero.
    /// </summary>
    public float GetEquipmentDefenceArmorBonus()
    {
        float result = 0;

        foreach (KeyValuePair<EquipmentSlot, Equipment> keyValuePair in equipments)
        {
            if (keyValuePair.Value != null)
            {
                result += keyValuePair.Value.GetDefenceBonus();
            }
        }

        return result;
    }

    /// <summary>
    /// Counts only occupied slots, adding EconomyManager's best bonus for each such slot, so the
    /// total is the best achievable for the slots currently filled.
    /// </summary>
    public float GetBestPossibleDefenceArmorBonus()
    {
        float result = 0;

        foreach (KeyValuePair<EquipmentSlot, Equipment> keyValuePair in equipments)
        {
            if (keyValuePair.Value != null)
            {
                result += EconomyManager.instance.GetBestDefenceArmorBonusForSlot(keyValuePair.Key);
            }
        }

        return result;
    }

    /// <summary>
    /// True when the head slot is empty or its item's definition does not block eating; it relies
    /// on the Head key that InitAllowedEquipment adds.
    /// </summary>
    public bool CanEatWithHeadEquipment()
    {
        return equipments[EquipmentSlot.Head] == null || !equipments[EquipmentSlot.Head].equipmentDefinition.blocksEating;
    }

    /// <summary>
    /// Copies the organization name into fixedLastName with the same precedence as GetLastName, so
    /// that name remains the fallback if the organization links are later cleared; with neither
    /// organization, fixedLastName is left as it is.
    /// </summary>
    public void TrySetFixedName()
    {
        if (marriedInOrganization != null)
        {
            SetFixedLastName(marriedInOrganization.GetOrganizationName());
        } else if (originOrganization != null) 
        {
            SetFixedLastName(originOrganization.GetOrganizationName());
        }
    }


}
