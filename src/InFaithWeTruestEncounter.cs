/*
 * A family's relationship with the clergy family rises at the ruler's expense. The context names
 * the clergy family. Resolving lowers the ruling organization's relationship with the clergy by
 * relationshipChangeWithClergy and raises the requesting organization's relationship by the same
 * amount. Neglect adds nothing beyond the base class penalty.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "InFaithWeTruestEncounter", menuName = "PublicHearingEncounters/InFaithWeTruestEncounter")]
public class InFaithWeTruestEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public float rulerClergyRelationshipRequirement;
    public float relationshipChangeWithClergy;

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return new PublicHearingEncounterContextData()
        {
            worldOrganization = new List<WorldOrganization>() { ClergyManager.instance.GetWorldClergyFamily() }
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        return true;
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        WorldOrganization orgClergy = ClergyManager.instance.GetWorldClergyFamily();
        // Example: a value of 0.2 moves the ruler's clergy relationship by -0.2 and the family's
        // by +0.2.
        PlayerManager.instance.GetWorldRulingOrganization().ChangeRelationship(orgClergy, -relationshipChangeWithClergy);
        activeOrganization.worldOrganization.ChangeRelationship(orgClergy, relationshipChangeWithClergy);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
