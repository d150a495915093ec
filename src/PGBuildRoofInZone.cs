/*
 * Tracks a counter goal for building roofs inside zones of one type. It counts either placed
 * blueprints or finished roofs, depending on a flag fixed at construction. Activation subscribes
 * to the matching pair of add and remove events. It then passes each existing blueprint or roof
 * among the targetables of every zone of that type through the same add handler. The add handlers
 * raise the counter and a per-zone tally and the remove handlers lower both; each one completes or
 * undoes the goal when the counter crosses the target, then refreshes the label.
 */
using System.Collections.Generic;
using UnityEngine;

public class PGBuildRoofInZone : PlayerGoal
{
    /*
 * This goal must be completed in a ZONE.
 * 
 */

    ZoneName zoneName;
    /// <summary>
    /// Chooses between the blueprint event pair and the roof event pair; activation and
    /// deactivation both branch on it, so the same pair is added and later removed.
    /// </summary>
    bool detectOnBlueprint;
    /// <summary>
    /// Per-zone count of counted items, raised and lowered in step with the counter; a zone entry
    /// is dropped once its count reaches zero.
    /// </summary>
    Dictionary<Zone, int> affectedZones;

    /// <summary>
    /// The roof name is used only in the label and the tutorial link; the handlers do not compare
    /// roof kinds.
    /// </summary>
    public PGBuildRoofInZone(RoofName roofName, ZoneName zoneName, int amountToBuild, bool detectOnBlueprint) : base(null,
        LocalizationManager.GetUIText("PGBuild") + " " + LocalizationManager.GetDisplayName(roofName) + " " + LocalizationManager.GetUIText("PGWithin") + " "
        + LocalizationManager.GetDisplayNameGenitive(zoneName), null)
    {
        this.zoneName = zoneName;
        this.target = amountToBuild;
        this.detectOnBlueprint = detectOnBlueprint;
        isCounterType = true;
        affectedZones = new Dictionary<Zone, int>();
        tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.BuildRoof, linkedZone: zoneName, linkedRoof: roofName);
        UpdateUIText();
    }

    public override void ActivateGoal()
    {
        if (detectOnBlueprint)
        {
            BlueprintManager.instance.blueprintAddedToZoneEvent.AddListener(OnBlueprintAddedAction);
            BlueprintManager.instance.blueprintRemovedFromZoneEvent.AddListener(OnBlueprintRemovedAction);
        }
        else
        {
            BuildManager.instance.roofAddedToZoneEvent.AddListener(OnRoofAddedAction);
            BuildManager.instance.roofRemovedFromZoneEvent.AddListener(OnRoofRemovedAction);
        }
        // Listeners are attached before this scan, and the scan feeds existing items through the
        // same add handlers, so they update the counter and completion just as live events do.
        foreach (Zone z in BuildManager.instance.zoneDB.GetZonesByType(zoneName))
        {
            foreach (IAITargetable target in z.GetTargetables())
            {
                if (detectOnBlueprint)
                {
                    Blueprint blueprint = target as Blueprint;
                    if (blueprint != null)
                    {
                        OnBlueprintAddedAction(blueprint, z);
                        // Skips the roof check for a targetable that was already counted as a
                        // blueprint.
                        continue;
                    }
                }
                if (!detectOnBlueprint)
                {
                    Roof roof = target as Roof;
                    if (roof != null)
                    {
                        OnRoofAddedAction(roof, z);
                    }
                }
            }
        }
    }

    public override void DeactivateGoal()
    {
        if (detectOnBlueprint)
        {
            BlueprintManager.instance.blueprintAddedToZoneEvent.RemoveListener(OnBlueprintAddedAction);
            BlueprintManager.instance.blueprintRemovedFromZoneEvent.RemoveListener(OnBlueprintRemovedAction);
        }
        else
        {
            BuildManager.instance.roofAddedToZoneEvent.RemoveListener(OnRoofAddedAction);
            BuildManager.instance.roofRemovedFromZoneEvent.RemoveListener(OnRoofRemovedAction);
        }
        if (uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    public void OnBlueprintAddedAction(Blueprint blueprint, Zone zone)
    {
        // Any blueprint whose asset is a roof counts, whatever the roof kind; with a target of 3,
        // the third roof blueprint in matching zones completes the goal.
        RoofAsset roofAsset = blueprint.GetBuildableObjectAsset() as RoofAsset;
        if (roofAsset != null && zone.GetZoneAsset().zoneName == zoneName)
        {
            if (!affectedZones.ContainsKey(zone))
            {
                affectedZones.Add(zone, 0);
            }
            counter++;
            affectedZones[zone]++;
        }
        
        // This check sits outside the match test, so unrelated blueprints still trigger a
        // completion check and a label refresh without changing the counter.
        if (!IsCompleted() && counter >= target)
        {
            CompleteGoal();
        }
        UpdateUIText();
    }

    public void OnBlueprintRemovedAction(Blueprint blueprint, Zone zone)
    {
        RoofAsset roofAsset = blueprint.GetBuildableObjectAsset() as RoofAsset;
        if (roofAsset != null && zone.GetZoneAsset().zoneName == zoneName)
        {
            affectedZones[zone]--;
            counter--;

            if (affectedZones[zone] == 0)
            {
                affectedZones.Remove(zone);
            }
        }

        // The goal is undone as soon as the counter drops below the target, for example from 3 to
        // 2 with a target of 3.
        if (IsCompleted() && counter < target)
        {
            UndoCompletion();
        }
        UpdateUIText();
    }

    public void OnRoofAddedAction(Roof roof, Zone zone)
    {
        // Finished roofs are filtered only by zone type, so every roof in a matching zone adds
        // one.
        if (zone.GetZoneAsset().zoneName == zoneName)
        {
            if (!affectedZones.ContainsKey(zone))
            {
                affectedZones.Add(zone, 0);
            }
            counter++;
            affectedZones[zone]++;
        }

        if (!IsCompleted() && counter >= target)
        {
            CompleteGoal();
        }
        UpdateUIText();
    }

    public void OnRoofRemovedAction(Roof roof, Zone zone)
    {
        // Mirrors the add handler: it lowers the same zone's tally and the counter by one.
        if (zone.GetZoneAsset().zoneName == zoneName)
        {
            affectedZones[zone]--;
            counter--;

            if (affectedZones[zone] == 0)
            {
                affectedZones.Remove(zone);
            }
        }

        if (IsCompleted() && counter < target)
        {
            UndoCompletion();
        }
        UpdateUIText();
    }
}
