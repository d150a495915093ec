/*
 * Tracks a counter goal to assign zones of one type to at least a target number of distinct
 * families. The families map keys each owning organization to how many such zones it holds, so the
 * visible counter is the number of keys, not the number of zones. Activation seeds the map from
 * owned zones in the database and subscribes to the tenure assigned and family lost tenure events.
 * Those handlers adjust per-family counts, refresh the label, and complete or undo the goal as the
 * key count crosses the target.
 */
using System.Collections.Generic;
using UnityEngine;

public class PGAssignLandToUniqueFamilies : PlayerGoal
{
    /// <summary>
    /// The per-family zone count lets a family that holds two zones lose one without dropping out
    /// of the distinct total.
    /// </summary>
    private Dictionary<ActiveOrganization, int> families;
    private ZoneName zoneType;

    /// <summary>
    /// With a target of 1 the label asks for any family; any other target asks for different
    /// families.
    /// </summary>
    public PGAssignLandToUniqueFamilies(ZoneName zone, int targetAmount) : base(null, LocalizationManager.GetUIText("PGAssign") + " " + LocalizationManager.GetDisplayNameAkuzativ(zone) + " " + (targetAmount == 1? LocalizationManager.GetUIText("PGToAnyFamily") : LocalizationManager.GetUIText("PGToDifferentFamilies")), new TutorialSequenceLinkedData(GlowSequenceID.AssignFeaf, GlowSequenceID.Undefined, zone, StructureName.Undefined, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined))
    {
        families = new Dictionary<ActiveOrganization, int>();
        this.zoneType = zone;
        target = targetAmount;
        isCounterType = true;
        UpdateUIText();
    }

    public override void ActivateGoal()
    {    
        BuildManager.instance.zoneTenureAssignedEvent.AddListener(OnZoneAddedAction);
        BuildManager.instance.familyLostTenureEvent.AddListener(OnZoneRemoveAction);

        foreach (Zone z in BuildManager.instance.zoneDB.GetZonesByType(zoneType))
        {
            if (z.IsOwned())
            {
                ActiveOrganization org = z.GetZoneTenure().GetOwner();
                if (families.ContainsKey(org))
                {
                    families[org]++;
                }
                else
                {
                    families.Add(org, 1);
                }
            }
        }
        // For example, three owned zones held by families A, A and B give {A:2, B:1}, so the
        // counter is 2.
        counter = families.Count;
        UpdateUIText();
        if (!IsCompleted() && families.Count >= target)
        {
            CompleteGoal();
        }
    }

    public override void DeactivateGoal()
    {
        BuildManager.instance.zoneTenureAssignedEvent.RemoveListener(OnZoneAddedAction);
        BuildManager.instance.familyLostTenureEvent.RemoveListener(OnZoneRemoveAction);


        if (uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }
    public void OnZoneAddedAction(Zone zone, ActiveOrganization activeOrganization)
    {
        if (zone.GetZoneAsset().zoneName == zoneType)
        {
            if (families.ContainsKey(activeOrganization))
            {
                families[activeOrganization]++;
            }
            else
            {
                families.Add(activeOrganization, 1);
            }
        }
        // The counter and completion check run even when the zone type does not match; the map is
        // then unchanged, so the value stays the same.
        counter = families.Count;
        UpdateUIText();
        if (!IsCompleted() && families.Count >= target)
        {
            CompleteGoal();
        }
    }
    public void OnZoneRemoveAction(Zone zone, ActiveOrganization activeOrganization)
    {
        if (zone.GetZoneAsset().zoneName == zoneType)
        {
            if (families.ContainsKey(activeOrganization))
            {
                families[activeOrganization]--;
                // A family leaves the map only when its last zone of this type is gone, for
                // example {A:2} becomes {A:1} and A is still counted.
                if(families[activeOrganization] == 0)
                {
                    families.Remove(activeOrganization);
                }
            }

            counter = families.Count;
            UpdateUIText();
            // The goal is undone as soon as the distinct-family count falls below the target, for
            // example from 2 to 1 with a target of 2.
            if (IsCompleted() && families.Count < target)
            {
                UndoCompletion();
            }
        }
    }
}
