/*
 * Tracks a counter goal for building walls inside zones of one type, counting either wall
 * blueprints or finished walls according to a flag fixed at construction. Activation subscribes to
 * the chosen add and remove event pair. It then passes existing items found among each zone's
 * targetables through the add handlers. Every handler skips mountain walls and fences, so only
 * other kinds of wall move the counter and the per-zone tally. Each handler then completes or
 * undoes the goal as the counter crosses the target, and refreshes the label.
 */
using System.Collections.Generic;
using UnityEngine;

public class PGBuildWallInZone : PlayerGoal
{
    /*
 * This goal must be completed in a ZONE.
 * 
 */

    ZoneName zoneName;
    /// <summary>
    /// Selects the blueprint event pair or the wall event pair; activation and deactivation branch
    /// on it the same way, so the pair that was added is the one removed.
    /// </summary>
    bool detectOnBlueprint;
    /// <summary>
    /// Per-zone wall count, kept in step with the counter; entries are removed when they reach
    /// zero.
    /// </summary>
    Dictionary<Zone, int> affectedZones;

    /// <summary>
    /// The wall name is used only for the label and the tutorial link; the handlers accept any wall
    /// that is neither mountain nor fence.
    /// </summary>
    public PGBuildWallInZone(WallName wallName, ZoneName zoneName, int amountToBuild, bool detectOnBlueprint) : base(null,
        LocalizationManager.GetUIText("PGBuild") + " " + LocalizationManager.GetDisplayName(wallName) + " " + LocalizationManager.GetUIText("PGWithin") + " "
        + LocalizationManager.GetDisplayNameGenitive(zoneName), null)
    {
        this.zoneName = zoneName;
        this.target = amountToBuild;
        this.detectOnBlueprint = detectOnBlueprint;
        isCounterType = true;
        affectedZones = new Dictionary<Zone, int>();
        tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.BuildWallOrDoor, linkedZone: zoneName, linkedWall: wallName);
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
            BuildManager.instance.wallAddedToZoneEvent.AddListener(OnWallAddedAction);
            BuildManager.instance.WallRemovedFromZoneEvent.AddListener(OnWallRemovedAction);
        }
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
                        // Skips the wall check for a targetable already counted as a blueprint.
                        continue;
                    }
                }
                if (!detectOnBlueprint)
                {
                    Wall wall = target as Wall;
                    // The scan screens out mountain walls here as well; fences are screened by the
                    // add handler itself.
                    if (wall != null && !wall.wallAsset.isMountain)
                    {
                        OnWallAddedAction(wall, z);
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
            BuildManager.instance.wallAddedToZoneEvent.RemoveListener(OnWallAddedAction);
            BuildManager.instance.WallRemovedFromZoneEvent.RemoveListener(OnWallRemovedAction);
        }
        if (uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    public void OnBlueprintAddedAction(Blueprint blueprint, Zone zone)
    {
        WallAsset wallAsset = blueprint.GetBuildableObjectAsset() as WallAsset;
        // The same checks repeat in the remove handler, so a blueprint skipped on add is also
        // skipped on removal and the tally stays balanced.
        if (wallAsset != null && zone.GetZoneAsset().zoneName == zoneName && !wallAsset.isMountain && !wallAsset.isFence)
        {
            if (!affectedZones.ContainsKey(zone))
            {
                affectedZones.Add(zone, 0);
            }
            // The counter and the per-zone tally rise together; five wall blueprints across two
            // zones of the type give a counter of 5 and tallies that add up to 5.
            counter++;
            affectedZones[zone]++;
        }
        
        // Runs whether or not the blueprint matched, so every blueprint event re-checks completion
        // and refreshes the label.
        if (!IsCompleted() && counter >= target)
        {
            CompleteGoal();
        }
        UpdateUIText();
    }

    public void OnBlueprintRemovedAction(Blueprint blueprint, Zone zone)
    {
        WallAsset wallAsset = blueprint.GetBuildableObjectAsset() as WallAsset;
        if (wallAsset != null && zone.GetZoneAsset().zoneName == zoneName && !wallAsset.isMountain && !wallAsset.isFence)
        {
            // Removal lowers both counts and drops the zone from the map once its tally reaches
            // zero.
            affectedZones[zone]--;
            counter--;

            if (affectedZones[zone] == 0)
            {
                affectedZones.Remove(zone);
            }
        }

        // The goal is undone as soon as the count drops below target, for example from 4 to 3 with
        // a target of 4.
        if (IsCompleted() && counter < target)
        {
            UndoCompletion();
        }
        UpdateUIText();
    }

    public void OnWallAddedAction(Wall wall, Zone zone)
    {
        // Finished walls pass the same mountain and fence filters as blueprints, so the two modes
        // count the same wall kinds.
        if (zone.GetZoneAsset().zoneName == zoneName && !wall.wallAsset.isMountain && !wall.wallAsset.isFence)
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

    public void OnWallRemovedAction(Wall wall, Zone zone)
    {
        if (zone.GetZoneAsset().zoneName == zoneName && !wall.wallAsset.isMountain && !wall.wallAsset.isFence)
        {
            affectedZones[zone]--;
            counter--;

            if (affectedZones[zone] == 0)
            {
                affectedZones.Remove(zone);
            }
        }

        // Mirrors the blueprint path: the goal reverts once removals take the counter below the
        // target.
        if (IsCompleted() && counter < target)
        {
            UndoCompletion();
        }
        UpdateUIText();
    }
}
