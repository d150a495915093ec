/*
 * Stores a relationship value between two world organizations, kept within -1 to 1, plus a derived
 * bonus when one side is the ruling organization. LoadSaveData restores the id and value, and
 * BindSaveData resolves both participants from worldOrganizationDB. The participants are therefore
 * null between those two steps, and any method that reads them must wait until the bind step has
 * run. SetValue clamps the value, asks ImportantPersonManager to handle members when the value
 * turns negative, and raises OnFamilyRelationshipChanged for both sides. ChangeValue adds a delta
 * through SetValue.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class OrganizationRelationshipSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public int participantAID;
    public int participantBID;
    public float relationshipValue;

    #region IDBItemSaveData
    public int GetNumID()
    {
        return id;
    }
    #endregion
}


public class OrganizationRelationship : IDBItem, ISerializable
{
    public int id;
    public WorldOrganization participantA;
    public WorldOrganization participantB;
    private float relationshipValue;
    private bool hasExecutedAfterLoadingFinished;

    #region Save/Load
    public ISerializableItem Serialize()
    {
        OrganizationRelationshipSaveData saveData = new OrganizationRelationshipSaveData();
        saveData.id = id;
        saveData.participantAID = participantA.GetNumID();
        saveData.participantBID = participantB.GetNumID();
        saveData.relationshipValue = relationshipValue;
        return saveData;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        OrganizationRelationshipSaveData relationshipSaveData = (OrganizationRelationshipSaveData)saveData;

        id = relationshipSaveData.id;
        relationshipValue = relationshipSaveData.relationshipValue;
        // A NaN saved value is reset to 0, the midpoint of the -1 to 1 range.
        if (float.IsNaN(relationshipValue))
        {
            relationshipValue = 0;
        }
        yield break;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        OrganizationRelationshipSaveData relationshipSaveData = (OrganizationRelationshipSaveData)saveData;

        participantA = NPCManager.instance.worldOrganizationDB.GetItemByID(relationshipSaveData.participantAID);
        participantB = NPCManager.instance.worldOrganizationDB.GetItemByID(relationshipSaveData.participantBID);

        yield break;
    }

    /// <summary>
    /// The once-only flag has no other effect here beyond being reported by
    /// HasExecutedAfterLoadingFinished.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }
        hasExecutedAfterLoadingFinished = true;

        yield break;
    }

    public bool HasExecutedAfterLoadingFinished()
    {
        return hasExecutedAfterLoadingFinished;
    }

    #endregion

    public void InitializeOrganizationRelationship(WorldOrganization activeOrganizationA, WorldOrganization activeOrganizationB)
    {
        // The starting value is drawn from the x..y range of initialMinMaxFamilyRelationship and
        // is not clamped, unlike values set through SetValue.
        relationshipValue = Random.Range(NPCManager.instance.relationshipData.initialMinMaxFamilyRelationship.x, NPCManager.instance.relationshipData.initialMinMaxFamilyRelationship.y);

        participantA = activeOrganizationA;
        participantB = activeOrganizationB;
    }
    public float GetRelationshipValueNormalized()
    {
        // Maps -1..1 onto 0..1; for example, -0.5 gives 0.25 and 1 gives 1.
        return (GetRelationshipValue() + 1.0f) / 2.0f;
    }
    public float GetRelationshipValue()
    {
        // The bonus is added before clamping and never stored; for example, a stored 0.9 plus a
        // bonus of 0.2 reads as 1.
        return Mathf.Clamp(relationshipValue + GetRelationshipBonus(), -1f, 1f);
    }
    private float GetRelationshipBonus()
    {
        // Only members of the non-ruling side are counted. A is checked first, so if both sides
        // are ruling, B's members are counted; if neither is ruling, the total is 0.
        int total = 0;
        if (participantA.IsRulingOrganization())
        {
            foreach (WorldNPC member in participantB.GetMembers())
            {
                if (ImportantPersonManager.instance.HasImportantPersonRulerOrganizationRelationshipBonus(member.baseNPC))
                {
                    total++;
                }
            }
        }
        else if (participantB.IsRulingOrganization())
        {
            foreach (WorldNPC member in participantA.GetMembers())
            {
                if (ImportantPersonManager.instance.HasImportantPersonRulerOrganizationRelationshipBonus(member.baseNPC))
                {
                    total++;
                }
            }
        }
        // For example, with a per-person bonus of 0.1, three qualifying members give 0.3.
        return total * NPCManager.instance.relationshipData.importantPersonRulerOrganizationRelationshipPermanentBonus;
    }
    public void SetValue(float value)
    {
        // Mathf.Clamp passes NaN through unchanged, so a NaN input reaches this check and is
        // logged.
        relationshipValue = Mathf.Clamp(value, -1f, 1f);
        if (float.IsNaN(relationshipValue))
        {
            Debug.LogError("Value has become NaN");
        }

        // This test uses the stored value without the ruler bonus, so the stored value alone
        // decides whether members are passed to TryUnassignOnNegativeDemesneRelationship.
        if (relationshipValue < 0.0f)
        {
            //This is in case the ruler family handler has been unassigned demesne on positive relationship, but something then caused the relationship to become negative
            if (participantA.IsRulingOrganization())
            {
                foreach (WorldNPC member in participantB.GetMembers())
                {
                    ImportantPersonManager.instance.TryUnassignOnNegativeDemesneRelationship(member);
                }
            }
            else if (participantB.IsRulingOrganization())
            {
                foreach (WorldNPC member in participantA.GetMembers())
                {
                    ImportantPersonManager.instance.TryUnassignOnNegativeDemesneRelationship(member);
                }
            }
        }

        // Both participants are notified on every call, even when the clamped value did not
        // change.
        NPCManager.instance.OnFamilyRelationshipChanged.Invoke(participantA);
        NPCManager.instance.OnFamilyRelationshipChanged.Invoke(participantB);
    }
    public void ChangeValue(float relationshipChange)
    {
        // The delta applies to the stored value, not to the bonus-adjusted one; for example, a
        // stored 0.8 plus 0.5 is clamped to 1.
        SetValue(relationshipValue + relationshipChange);
    }

    public string GetID()
    {
        // For example, id 4 gives "OrganizationRelationship_4".
        return "OrganizationRelationship_" + id.ToString();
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
}
