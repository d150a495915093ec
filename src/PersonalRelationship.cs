/*
 * Keeps the relationship state between two base NPCs: a value clamped to [-1, 1], one-way
 * special-interest flags with a record of whether each direction has been rolled, timestamps for
 * interaction cooldowns, and history flags. Setup is InitializePersonalRelationship, then
 * TryRollForSpecialInterest, then TryCreateRomance (which needs mutual interest and a value above
 * the threshold), and finally SetMarried. PersonalRelationshipSaveData mirrors the state, storing
 * the participants as IDs. Loading runs LoadSaveData for plain values, then BindSaveData to
 * resolve participants from baseNPCDB, then AfterLoadingFinished, which needs both participants
 * bound so it can cache the ancestry value.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Flat save form of PersonalRelationship, with participants stored as baseNPCDB IDs. The cached
/// ancestry value and the run-once guard are not saved.
/// </summary>
[System.Serializable]
public class PersonalRelationshipSaveData : IDBItemSaveData, ISerializableItem
{
    #region Properties

    public int id;

    public int participantAID;
    public int participantBID;

    public bool specialInterestAtoB;
    public bool specialInterestBtoA;
    public bool specialInterestAtoBRolled;
    public bool specialInterestBtoARolled;

    public float relationshipValue;

    /// <summary>
    /// World-time stamps that the CanPerform* checks compare against the current time.
    /// </summary>
    public uint lastInteractionTimestamp;
    public uint lastDateTimestamp;
    public uint lastFightTimestamp;
    public uint lastArgumentTimestamp;

    public bool badAncestry;
    public bool wasPartners;

    public bool wasRomance;

    /// <summary>
    /// Separate from unattractiveMarriageTolerated so that "not rolled yet" can be told apart from
    /// a roll that came out false.
    /// </summary>
    public bool unattractiveMarriageToleranceRollMade;

    public bool unattractiveMarriageTolerated;

    public int pregnancyAttemptsCounter;

    #endregion

    public int GetNumID()
    {
        return id;
    }
}

public class PersonalRelationship : IDBItem, ISerializable
{
    public int id;

    public BaseNPC participantA;
    public BaseNPC participantB;

    /// <summary>
    /// A-to-B means A's interest in B. A Rolled flag marks that its direction has been decided, so
    /// TryRollForSpecialInterest decides each direction at most once.
    /// </summary>
    public bool specialInterestAtoB;
    public bool specialInterestBtoA;
    public bool specialInterestAtoBRolled;
    public bool specialInterestBtoARolled;

    /// <summary>
    /// Raw value, kept in [-1, 1] by SetValue. GetRelationshipValue adds the ruler bonus on top, so
    /// the reported value can go past 1.
    /// </summary>
    private float relationshipValue;

    private uint lastInteractionTimestamp;
    private uint lastDateTimestamp;
    private uint lastFightTimestamp;
    private uint lastArgumentTimestamp;

    /// <summary>
    /// Set when the closest-ancestor check gives a nonzero Item1. It blocks every special-interest
    /// roll and force.
    /// </summary>
    private bool badAncestry;

    /// <summary>
    /// Not saved, so the guard only stops repeat calls on the same instance.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished;

    private bool wasPartners;

    private bool wasRomance;

    /// <summary>
    /// Filled only by AfterLoadingFinished. Until that runs, GetAncestryValue returns the default
    /// (0, 0).
    /// </summary>
    private (int, int) ancestryValue;

    public int pregnancyAttemptsCounter;

    private bool unattractiveMarriageToleranceRollMade;

    private bool unattractiveMarriageTolerated;

    /// <summary>
    /// Both participants must be set, because each one is dereferenced for its ID.
    /// </summary>
    public ISerializableItem Serialize()
    {
        PersonalRelationshipSaveData data = new PersonalRelationshipSaveData();
        data.id = id;

        data.participantAID = participantA.GetNumID();
        data.participantBID = participantB.GetNumID();

        data.specialInterestAtoB = specialInterestAtoB;
        data.specialInterestBtoA = specialInterestBtoA;
        data.specialInterestAtoBRolled = specialInterestAtoBRolled;
        data.specialInterestBtoARolled = specialInterestBtoARolled;

        data.relationshipValue = relationshipValue;

        data.lastInteractionTimestamp = lastInteractionTimestamp;
        data.lastDateTimestamp = lastDateTimestamp;
        data.lastFightTimestamp = lastFightTimestamp;
        data.lastArgumentTimestamp = lastArgumentTimestamp;

        data.badAncestry = badAncestry;
        data.wasRomance = wasRomance;
        data.wasPartners = wasPartners;

        data.unattractiveMarriageToleranceRollMade = unattractiveMarriageToleranceRollMade;

        data.unattractiveMarriageTolerated = unattractiveMarriageTolerated;

        data.pregnancyAttemptsCounter = pregnancyAttemptsCounter;

        return data;
    }

    /// <summary>
    /// Restores only plain values. The participants come later in BindSaveData.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        PersonalRelationshipSaveData data = (PersonalRelationshipSaveData)saveData;

        id = data.id;

        specialInterestAtoB = data.specialInterestAtoB;
        specialInterestBtoA = data.specialInterestBtoA;
        specialInterestAtoBRolled = data.specialInterestAtoBRolled;
        specialInterestBtoARolled = data.specialInterestBtoARolled;

        relationshipValue = data.relationshipValue;

        lastInteractionTimestamp = data.lastInteractionTimestamp;
        lastDateTimestamp = data.lastDateTimestamp;
        lastFightTimestamp = data.lastFightTimestamp;
        lastArgumentTimestamp = data.lastArgumentTimestamp;

        badAncestry = data.badAncestry;
        wasRomance = data.wasRomance;
        wasPartners = data.wasPartners;

        unattractiveMarriageToleranceRollMade = data.unattractiveMarriageToleranceRollMade;

        unattractiveMarriageTolerated = data.unattractiveMarriageTolerated;

        pregnancyAttemptsCounter = data.pregnancyAttemptsCounter;

        // Mathf.Clamp passes NaN through unchanged, so a NaN loaded here would stay NaN through
        // every later ChangeValue. It is reset to neutral instead.
        if (float.IsNaN(relationshipValue))
        {
            relationshipValue = 0f;
        }

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        PersonalRelationshipSaveData data = (PersonalRelationshipSaveData)saveData;

        participantA = NPCManager.instance.baseNPCDB.GetItemByID(data.participantAID);
        participantB = NPCManager.instance.baseNPCDB.GetItemByID(data.participantBID);
        yield break;
    }

    /// <summary>
    /// Reads participantA and participantB, so it must run after BindSaveData.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }
        hasExecutedAfterLoadingFinished = true;

        ancestryValue = participantA.ancestry.GetClosestAncestorValue(participantB.ancestry);
    }

    /// <summary>
    /// Partners start from the engaged range and are marked wasPartners. Other pairs start from the
    /// strangers range, which is replaced by the family range when both share a base organization.
    /// If their world organizations differ and have no relationship yet, one is created. The value
    /// is clamped through SetValue without firing change events.
    /// </summary>
    public void InitializePersonalRelationship(WorldNPC npcA, WorldNPC npcB)
    {
        participantA = npcA.baseNPC;
        participantB = npcB.baseNPC;

        float initialValue = 0f;
        if(npcA.GetPartner() == npcB)
        {
            wasPartners = true;
            initialValue = UnityEngine.Random.Range(NPCManager.instance.relationshipData.initialMinMaxRelationshipEngaged.x, NPCManager.instance.relationshipData.initialMinMaxRelationshipEngaged.y);
        }
        else
        {
            initialValue = UnityEngine.Random.Range(NPCManager.instance.relationshipData.initialMinMaxRelationshipStrangers.x, NPCManager.instance.relationshipData.initialMinMaxRelationshipStrangers.y);
            if(npcA.GetBaseOrganization() == npcB.GetBaseOrganization())
            {
                initialValue = UnityEngine.Random.Range(NPCManager.instance.relationshipData.initialMinMaxRelationshipFamily.x, NPCManager.instance.relationshipData.initialMinMaxRelationshipFamily.y);
            }
            else if(npcA.GetWorldOrganization().HasRelationship(npcB.GetWorldOrganization()) == false)
            {
                NPCManager.instance.CreateOrganizationRelationship(npcA.GetWorldOrganization(), npcB.GetWorldOrganization());
            }
        }

        // Any nonzero Item1 from the closest-ancestor check marks the pair as badAncestry,
        // whatever the relationship type.
        if(participantA.ancestry.GetClosestAncestorValue(participantB.ancestry).Item1 != 0)
        {
            badAncestry = true;
        }

        SetValue(initialValue);
    }

    private void SetValue(float value)
    {
        relationshipValue = Mathf.Clamp(value, -1f, 1f);
    }

    /// <summary>
    /// Only this path fires both participants' personalRelationshipChangedEvent. SetValue on its
    /// own, as used during initialization, stays silent. Example: a value of 0.9 with a change of
    /// +0.3 is stored as 1.
    /// </summary>
    public void ChangeValue(float relationshipChange)
    {
        SetValue(relationshipValue + relationshipChange);

        participantA.personalRelationshipChangedEvent.Invoke(participantA);
        participantB.personalRelationshipChangedEvent.Invoke(participantB);
    }

    /// <summary>
    /// Maps [-1, 1] onto [0, 1]. For example, a value of 0.2 gives 0.6. Because the bonus is
    /// included, the result can exceed 1.
    /// </summary>
    public float GetRelationshipValueNormalized()
    {
        return (GetRelationshipValue() + 1f) / 2f;
    }

    public float GetRelationshipValue()
    {
        return relationshipValue + GetRelationshipBonus();
    }

    /// <summary>
    /// The bonus is given once if either participant is a Ruler and ImportantPersonManager grants
    /// the ruler bonus for the other participant. It is not doubled when both conditions hold.
    /// </summary>
    private float GetRelationshipBonus()
    {
        if(participantA.GetImportantPersonType() == ImportantPersonType.Ruler && ImportantPersonManager.instance.HasImportantPersonRulerPersonalRelationshipBonus(participantB) == true ||
            participantB.GetImportantPersonType() == ImportantPersonType.Ruler && ImportantPersonManager.instance.HasImportantPersonRulerPersonalRelationshipBonus(participantA) == true)
        {
            return NPCManager.instance.relationshipData.importantPersonRulerPersonalRelationshipPermanentBonus;
        }

        return 0f;
    }

    /// <summary>
    /// Compares the family professions of both participants' active organizations. Both world NPCs
    /// must have one.
    /// </summary>
    private bool HasSameFamilyProfession()
    {
        return participantA.worldNPC.GetActiveOrganization().GetFamilyProfession() == participantB.worldNPC.GetActiveOrganization().GetFamilyProfession();
    }

    /// <summary>
    /// Nothing happens with bad ancestry, when both directions are already rolled, when the age
    /// groups differ, or when both are Young. A direction is rolled only if that participant likes
    /// the other's gender and has no partner. Otherwise it stays unrolled and can be retried on a
    /// later call. The success chance is the base chance plus the profession bonus, so a base of
    /// 0.1 and a bonus of 0.15 succeed on a draw of 0.25 or less.
    /// </summary>
    public void TryRollForSpecialInterest()
    {
        if(badAncestry == true || specialInterestAtoBRolled == true && specialInterestBtoARolled == true)
        {
            return;
        }

        if(participantA.ageGroup != participantB.ageGroup || participantA.ageGroup == NPCAgeGroup.Young)
        {
            return;
        }

        // A
        if(specialInterestAtoBRolled == false)
        {
            if(participantA.GetLikes(participantB.gender) == true)
            {
                if(participantA.worldNPC.GetPartner() == null)
                {
                    specialInterestAtoBRolled = true;
                    specialInterestAtoB = UnityEngine.Random.Range(0f, 1f) <= NPCManager.instance.relationshipData.specialInterestBaseChance + (HasSameFamilyProfession() == true ? NPCManager.instance.relationshipData.specialInterestProfessionChance : 0f);
                }
            }
        }

        // B
        if (specialInterestBtoARolled == false)
        {
            if (participantB.GetLikes(participantA.gender) == true)
            {
                if (participantB.worldNPC.GetPartner() == null)
                {
                    specialInterestBtoARolled = true;
                    specialInterestBtoA = UnityEngine.Random.Range(0f, 1f) <= NPCManager.instance.relationshipData.specialInterestBaseChance + (HasSameFamilyProfession() == true ? NPCManager.instance.relationshipData.specialInterestProfessionChance : 0f);
                }
            }
        }

        // The marriage-tolerance roll happens once, on the first call that passes the age checks,
        // even if neither interest direction was eligible.
        if(unattractiveMarriageToleranceRollMade == false)
        {
            SetUnattractiveMarriageTolerated(MathUtils.RollChance(0.75f));
        }
    }

    /// <summary>
    /// Sets mutual interest no matter the gender preference, partner state or earlier rolls. It
    /// still respects bad ancestry and the age rules.
    /// </summary>
    public void TryForceSpecialInterests()
    {
        if (badAncestry == true)
        {
            return;
        }
        if (participantA.ageGroup != participantB.ageGroup || participantA.ageGroup == NPCAgeGroup.Young)
        {
            return;
        }

        specialInterestAtoBRolled = true;
        specialInterestBtoARolled = true;
        specialInterestAtoB = true;
        specialInterestBtoA = true;
    }

    /// <summary>
    /// Uses the raw relationshipValue without the ruler bonus, and it must be strictly above the
    /// threshold. Both world NPCs must be free of partners and romances. When it succeeds, each
    /// becomes the other's romance.
    /// </summary>
    public bool TryCreateRomance()
    {
        if(specialInterestAtoB == true && specialInterestBtoA == true && relationshipValue > NPCManager.instance.relationshipData.romanceRelationshipThreshold && participantA.worldNPC.GetPartner() == null && participantB.worldNPC.GetPartner() == null && participantA.worldNPC.GetRomance() == null && participantB.worldNPC.GetRomance() == null)
        {
            participantA.worldNPC.SetRomance(participantB.worldNPC);
            participantB.worldNPC.SetRomance(participantA.worldNPC);

            wasRomance = true;

            return true;
        }
        return false;
    }

    public bool HasMutalInterests()
    {
        return specialInterestAtoB == true && specialInterestBtoA == true;
    }

    /// <summary>
    /// Runs only when A's partner is B. Important partner roles are removed before the partner
    /// links are cleared. Romance links and interest flags stay as they are.
    /// </summary>
    public void BreakUpPartner()
    {
        if(participantA.worldNPC.GetPartner() != participantB.worldNPC)
        {
            Logger.LogAllWarning("Trying to break up bad partner");
            return;
        }

        ImportantPersonManager.instance.TryRemovePartnerImportantRole(participantA.worldNPC);
        ImportantPersonManager.instance.TryRemovePartnerImportantRole(participantB.worldNPC);

        participantA.worldNPC.SetPartner(null);
        participantB.worldNPC.SetPartner(null);
    }

    /// <summary>
    /// Clears both interests but leaves the Rolled flags set. After this, TryRollForSpecialInterest
    /// will not roll again, and only TryForceSpecialInterests can make TryCreateRomance possible
    /// again.
    /// </summary>
    public void BreakUpRomance()
    {
        if (participantA.worldNPC.GetRomance() != participantB.worldNPC)
        {
            Logger.LogAllWarning("Trying to break up bad romance");
            return;
        }

        participantA.worldNPC.SetRomance(null);
        participantB.worldNPC.SetRomance(null);

        specialInterestAtoB = false;
        specialInterestBtoA = false;
    }

    public void SetBecomeEngaged()
    {
        participantA.worldNPC.SetEngaged();
        participantB.worldNPC.SetEngaged();
    }

    public void SetPerformedInteraction(uint worldTime)
    {
        lastInteractionTimestamp = worldTime;
    }

    public uint GetLastPerformedDate()
    {
        return lastDateTimestamp;
    }

    public uint GetLastPerformedInteraction()
    {
        return lastInteractionTimestamp;
    }

    /// <summary>
    /// Each CanPerform* check hands the current time, its own stored timestamp and the caller's
    /// threshold to WorldTime.TimestampIsDeltaTimeAgo.
    /// </summary>
    public bool CanPerformInteraction(uint worldTime, uint threshold)
    {
        return WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastInteractionTimestamp, threshold);
    }

    public bool CanPerformDate(uint worldTime, uint threshold)
    {
        return WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastDateTimestamp, threshold);
    }

    public bool CanPerformFight(uint worldTime, uint threshold)
    {
        return WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastFightTimestamp, threshold);
    }

    public bool CanPerformArgument(uint worldTime, uint threshold)
    {
        return WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastArgumentTimestamp, threshold);
    }

    public void SetPerformedDate(uint worldTime)
    {
        lastDateTimestamp = worldTime;
    }

    public void SetPerformedFight(uint worldTime)
    {
        lastFightTimestamp = worldTime;
    }

    public void SetPerformedArgument(uint worldTime)
    {
        lastArgumentTimestamp = worldTime;
    }

    public bool MarriageUnattractiveRollMade()
    {
        return unattractiveMarriageToleranceRollMade;
    }

    /// <summary>
    /// Marks the roll as made, so a later TryRollForSpecialInterest will not overwrite a value set
    /// here.
    /// </summary>
    public void SetUnattractiveMarriageTolerated(bool val)
    {
        unattractiveMarriageToleranceRollMade = true;
        unattractiveMarriageTolerated = val;
    }

    public bool UnattractiveMarriageTolerated()
    {
        return unattractiveMarriageTolerated;
    }

    /// <summary>
    /// Both participants must like the other's gender. A one-sided preference gives false.
    /// </summary>
    public bool SatisfiesPreference()
    {
        if (participantA.worldNPC.baseNPC.GetLikes(participantB.gender) == true && participantB.worldNPC.baseNPC.GetLikes(participantA.gender) == true)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// For each side whose romance is not already the other, any existing romance is broken up
    /// first, then the romance is set to the other. After that both become partners, wasPartners is
    /// recorded, and important partner roles are assigned once the partner links exist.
    /// </summary>
    public void SetMarried()
    {
        if(participantA.worldNPC.GetRomance() != participantB.worldNPC)
        {
            participantA.worldNPC.TryBreakUpRomance();
            participantA.worldNPC.SetRomance(participantB.worldNPC);
        }
        if(participantB.worldNPC.GetRomance() != participantA.worldNPC)
        {
            participantB.worldNPC.TryBreakUpRomance();
            participantB.worldNPC.SetRomance(participantA.worldNPC);
        }
        participantA.worldNPC.SetPartner(participantB.worldNPC);
        participantB.worldNPC.SetPartner(participantA.worldNPC);
        wasPartners = true;

        ImportantPersonManager.instance.TryAssignPartnerImportantRole(participantA.worldNPC);
        ImportantPersonManager.instance.TryAssignPartnerImportantRole(participantB.worldNPC);
    }

    public bool WasPartners()
    {
        return wasPartners;
    }

    public bool WasRomance()
    {
        return wasRomance;
    }

    public (int, int) GetAncestryValue()
    {
        return ancestryValue;
    }

    /// <summary>
    /// Both world organizations must be controlled or owned by the player, and both participants
    /// must be a ruler or a worker.
    /// </summary>
    public bool AreAllowedToMarry()
    {
        return participantA.worldNPC.GetWorldOrganization().IsControlledOrOwnedByPlayer() && participantB.worldNPC.GetWorldOrganization().IsControlledOrOwnedByPlayer() && participantA.IsRulerOrWorker() && participantB.IsRulerOrWorker();
    }
    public string GetID()
    {
        return "NPCRelationship_" + id.ToString();
    }
    
    public int GetNumID()
    {
        return id;
    }
    /// <summary>
    /// No cleanup is needed on destruction.
    /// </summary>
    public void OnPrepareDestroyDBItem()
    {
    }

    public void OnDestroyDBItem()
    {
    }
}
