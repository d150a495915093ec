/*
 * Lets an NPC ask for someone they personally dislike to be arrested. Targets come from the
 * requester's personal relationships: the value must be below relationshipThreshold and the person
 * must have a live active NPC. Targets must also belong to a settlement-owned organization and not
 * be jailed, ruling members or clergy. One target is picked at random for the context. At
 * resolution it is checked again, along with a free prisoner seat, and then marked for arrest.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SocialJusticeEncounter", menuName = "PublicHearingEncounters/SocialJusticeEncounter")]
public class SocialJusticeEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    [Range(-1.0f, 1.0f)]
    public float relationshipThreshold;

    /// <summary>
    /// The request, context and resolution steps all use this check, so changing it changes all
    /// three.
    /// </summary>
    private bool IsValidTarget(ActiveNPC npc)
    {
        return npc.GetWorldOrganization().GetOrganizationOwner() == OrganizationOwner.Settlement &&
                !npc.IsInJail() && !npc.IsRulingMember() && !npc.baseNPC.IsClergy();
    }

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        foreach (KeyValuePair<BaseNPC, PersonalRelationship> entry in activeNpc.baseNPC.personalRelationships.GetDictionary())
        {
            if (entry.Value.GetRelationshipValue() < relationshipThreshold &&
                entry.Key.activeNPC != null &&
                IsValidTarget(entry.Key.activeNPC))
            {
                return true;
            }
        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        List<ActiveNPC> validNpcs = new List<ActiveNPC>();
        foreach (KeyValuePair<BaseNPC, PersonalRelationship> entry in activeNpc.baseNPC.personalRelationships.GetDictionary())
        {
            if (entry.Value.GetRelationshipValue() < relationshipThreshold && 
                entry.Key.activeNPC != null && 
                IsValidTarget(entry.Key.activeNPC))
            {
                validNpcs.Add(entry.Key.activeNPC);
            }
        }

        // validNpcs is non-empty only when the identical loop in CanRequestEncounter would return
        // true.
        ActiveNPC npcToArrest = validNpcs[UnityEngine.Random.Range(0, validNpcs.Count)];
        return new PublicHearingEncounterContextData { activeNPC = npcToArrest };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // The relationship value is not checked again here, only that the target still exists and
        // is still a valid target.
        return context.activeNPC.worldNPC != null &&
                IsValidTarget(context.activeNPC) &&
                CriminalityManager.instance.HasFreePrisonerSeat();
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        CriminalityManager.instance.MarkNPCForArresting(context.activeNPC, null);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
