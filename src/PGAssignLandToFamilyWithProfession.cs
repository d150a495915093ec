/*
 * Tracks a goal that completes once at least one zone of a given type is held by a family whose
 * profession matches. The zones list holds every matching owned zone seen so far. Activation seeds
 * it from the zone database and subscribes to the tenure assigned and removed events. After that,
 * the add handler appends matches and the remove handler drops them. Completion fires when the
 * list grows to one entry and is undone just before its last entry is removed. Deactivation
 * unsubscribes both handlers and destroys the UI item.
 */
using System.Collections.Generic;
using UnityEngine;

public class PGAssignLandToFamilyWithProfession : PlayerGoal
{
    private List<Zone> zones;
    private ZoneName zoneType;
    private NPCProfessionName familyProfession;

    public PGAssignLandToFamilyWithProfession(ZoneName zone, NPCProfessionName familyProfession) : base(null, LocalizationManager.GetUIText("PGAssign") + " " + LocalizationManager.GetDisplayNameAkuzativ(zone) + " " + LocalizationManager.GetUIText("PGToFamilyWith") + " " + LocalizationManager.GetDisplayNameInstrumental(familyProfession) + " " + LocalizationManager.GetUIText("PGProfession"), new TutorialSequenceLinkedData(GlowSequenceID.AssignFeaf, GlowSequenceID.Undefined, zone, StructureName.Undefined, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, familyProfession, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined))
    {
        this.zoneType = zone;
        this.familyProfession = familyProfession;
        zones = new List<Zone>();
        UpdateUIText();
    }

    public override void ActivateGoal()
    {     
        BuildManager.instance.zoneTenureAssignedEvent.AddListener(OnZoneAddedAction);
        BuildManager.instance.zoneTenureRemovedEvent.AddListener(OnZoneRemoveAction);

        foreach (Zone z in BuildManager.instance.zoneDB.GetZonesByType(zoneType))
        {
            // Only owned zones are checked, and the owner's family profession must equal the
            // requested one.
            if (z.IsOwned() && z.GetZoneOwner().GetFamilyProfession() == familyProfession)
            {
                zones.Add(z);
                // Completion fires only on the change to exactly one match, so later matches do
                // not call it again.
                if(zones.Count == 1)
                {
                    CompleteGoal();
                }
            }
        }
    }

    public override void DeactivateGoal()
    {
        BuildManager.instance.zoneTenureAssignedEvent.RemoveListener(OnZoneAddedAction);
        BuildManager.instance.zoneTenureRemovedEvent.RemoveListener(OnZoneRemoveAction);


        if (uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }
    public void OnZoneAddedAction(Zone zone, ActiveOrganization activeOrganization)
    {
        // Both the zone type and the assigned organization's profession must match; any other
        // assignment leaves the list untouched.
        if (zone.GetZoneAsset().zoneName == zoneType && activeOrganization.GetFamilyProfession() == familyProfession)
        {
            zones.Add(zone);
            if (zones.Count == 1)
            {
                CompleteGoal();
            }
        }
    }
    public void OnZoneRemoveAction(Zone zone, ActiveOrganization activeOrganization)
    {
        // Zones never added, such as those of other types or professions, are ignored on removal.
        if (zones.Contains(zone))
        {
            // This is checked before removal: a count of 1 means this zone is the last match, so
            // completion is undone.
            if (zones.Count == 1)
            {
                UndoCompletion();
            }
            zones.Remove(zone);
        }
    }
}
