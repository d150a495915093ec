/*
 * Base asset for public hearing encounters. Subclasses decide whether an NPC and organization may
 * request an encounter, build its context data, and decide whether it can still be resolved.
 * TriggerResolveEncounter and TriggerNeglectEncounter first apply the shared relationship bonus or
 * penalty and then run the subclass hook. Subclasses may also lower the request probability and
 * extend the pretext.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PublicHearingEncounterDefinition : ScriptableObject
{
    public PublicHearingEncounterName encounterName;

    [Header("General")]
    public PublicHearingEncounterType encounterType;
    public bool nonUniquePrioritizedEncounter;
    [Range(0, 1)]
    public float requestProbability;
    public bool canBeDelayed;
    public List<CityHallContextType> orderedContextTypes;
    public Sprite uiIcon;

    /// <summary>
    /// Added to the requesting NPC's relationship with the ruler on resolve and subtracted on
    /// neglect; 0.1 gives +0.1 or -0.1.
    /// </summary>
    [Header("Relationship changes")]
    public float personalRelationshipBonusAndPenalty;
    /// <summary>
    /// Same sign rule, applied to the requesting world organization's relationship with the ruling
    /// organization.
    /// </summary>
    public float organizationToDemesneRelationshipBonusAndPenalty;

    [Header("Locale")]
    public string encounterNoteLocale;

    public abstract bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization);
    public abstract PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization);
    public abstract bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context);
    protected abstract void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context);
    protected abstract void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context);

    /// <summary>
    /// The default reduction is zero; DeeplyInLoveEncounter overrides it.
    /// </summary>
    public virtual float GetRequestProbabilityReduction(ActiveNPC activeNpc)
    {
        return 0;
    }

    public virtual string ObtainEncounterPretext(PublicHearingEncounterContextData data)
    {
        return LocalizationManager.GetEncounterPretext(encounterName);
    }

    public void TriggerResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Relationship changes run before the hook, so the organization read there is the NPC's
        // organization before any change the hook makes.
        ApplyRelationshipChangeForPositiveResolution(activeNpc);
        OnResolveEncounter(activeNpc, activeOrganization, context);
    }

    public void TriggerNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        ApplyRelationshipChangeForNegativeResolution(activeNpc);
        OnNeglectEncounter(activeNpc, activeOrganization, context);
    }

    private void ApplyRelationshipChangeForPositiveResolution(ActiveNPC activeNpc)
    {
        // With no ruler, the personal change is skipped, but the organization change still
        // applies.
        WorldNPC worldNPC = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Ruler);
        if (worldNPC != null)
        {
            activeNpc.worldNPC.ChangeRelationship(worldNPC, personalRelationshipBonusAndPenalty);
        }
        WorldOrganization worldOrganization = activeNpc.GetWorldOrganization();
        // The ruling organization is given no relationship change toward itself.
        if (worldOrganization.IsRulingOrganization())
        {
            return;
        }
        worldOrganization.ChangeRelationship(PlayerManager.instance.GetWorldRulingOrganization(), organizationToDemesneRelationshipBonusAndPenalty);
    }

    private void ApplyRelationshipChangeForNegativeResolution(ActiveNPC activeNpc)
    {
        WorldNPC worldNPC = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Ruler);
        if (worldNPC != null)
        {
            // Mirrors the positive case with the signs reversed.
            activeNpc.worldNPC.ChangeRelationship(worldNPC, -personalRelationshipBonusAndPenalty);
        }
        WorldOrganization worldOrganization = activeNpc.GetWorldOrganization();
        if (worldOrganization.IsRulingOrganization())
        {
            return;
        }
        worldOrganization.ChangeRelationship(PlayerManager.instance.GetWorldRulingOrganization(), -organizationToDemesneRelationshipBonusAndPenalty);
    }
}
