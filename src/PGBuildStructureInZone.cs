/*
 * Tracks a counter goal for building allowed structures inside zones of one type, counting either
 * blueprints or finished structures depending on a flag. The constructor builds the allowed set
 * from either the main structure plus its paired alternative or every structure of a sub-category.
 * It picks the tutorial glow sequence from whichever asset library holds the first allowed entry.
 * Activation subscribes to the chosen add and remove event pair and passes existing blueprints or
 * structures from every zone of the type through the add handlers. In distinct-zone mode the
 * counter counts zones that hold at least one match; otherwise it counts items, with large beds
 * and chairs worth two.
 */
using System.Collections.Generic;
using UnityEngine;

public class PGBuildStructureInZone : PlayerGoal
{
    /*
     * This goal must be completed in a ZONE.
     * 
     */

    List<StructureName> allowedStructures;
    ZoneName zoneName;
    bool detectOnBlueprint;
    /// <summary>
    /// The main structure drives the label and the tutorial link; in specific mode it is also the
    /// first allowed entry, which selects the glow sequence.
    /// </summary>
    StructureName mainStructure;
    /// <summary>
    /// Number of matching items per zone; in distinct-zone mode, whether a zone has an entry is
    /// what the counter reflects.
    /// </summary>
    Dictionary<Zone, int> affectedZones;
    /// <summary>
    /// When true, several items in one zone count once, and the label adds the word for different.
    /// </summary>
    bool targetIsDifferentZones;

    /// <summary>
    /// The label names the main structure when no sub-category is given, otherwise the sub-category
    /// in genitive form, followed by the zone type.
    /// </summary>
    public PGBuildStructureInZone(ZoneName zoneName, int targetAmount, bool targetIsDifferentZones, StructureName mainStructure, 
        StructureSubCategoryName subCategory = StructureSubCategoryName.Undefined, bool detectOnBlueprint = false) : base(null, (subCategory == StructureSubCategoryName.Undefined? 
            LocalizationManager.GetUIText("PGBuildStructure") + " " + LocalizationManager.GetDisplayName(mainStructure) : LocalizationManager.GetUIText("PGBuild") + " " + LocalizationManager.GetDisplayNameGenitive(subCategory))
            + " " + LocalizationManager.GetUIText("PGWithin") + " " + (targetIsDifferentZones ? LocalizationManager.GetUIText("PGDifferent") + " " : "") + LocalizationManager.GetDisplayNameGenitive(zoneName), null)
    {
        // In specific mode the list starts with the main structure and then gains its counterpart,
        // so either item of a pair satisfies the goal. The pairs are symmetric: a Barrel goal also
        // accepts SmallBarrel, and a SmallBarrel goal also accepts Barrel.
        if (subCategory == StructureSubCategoryName.Undefined) // Specific structure
        {
            this.allowedStructures = new List<StructureName>() { mainStructure };
            // Add the asset of others that are similar to this
            if (mainStructure == StructureName.Cabinet)
            {
                allowedStructures.Add(StructureName.Drawers);
            }
            else if (mainStructure == StructureName.Drawers)
            {
                allowedStructures.Add(StructureName.Cabinet);
            }
            else if (mainStructure == StructureName.Bookcase)
            {
                allowedStructures.Add(StructureName.RustyBookCase);
            }
            else if (mainStructure == StructureName.RustyBookCase)
            {
                allowedStructures.Add(StructureName.Bookcase);
            }
            else if (mainStructure == StructureName.GroundDepository)
            {
                allowedStructures.Add(StructureName.GroundStorage);
            }
            else if (mainStructure == StructureName.GroundStorage)
            {
                allowedStructures.Add(StructureName.GroundDepository);
            }
            else if (mainStructure == StructureName.Regal)
            {
                allowedStructures.Add(StructureName.SmallShelves);
            }
            else if (mainStructure == StructureName.SmallShelves)
            {
                allowedStructures.Add(StructureName.Regal);
            }
            else if (mainStructure == StructureName.Barrel)
            {
                allowedStructures.Add(StructureName.SmallBarrel);
            }
            else if (mainStructure == StructureName.SmallBarrel)
            {
                allowedStructures.Add(StructureName.Barrel);
            }
        }
        else // Sub category specific
        {
            this.allowedStructures = new List<StructureName>();
            // Sub-category mode takes every structure asset of that sub-category from the build
            // manager; the main structure is not added separately.
            foreach (StructureAsset asset in BuildManager.instance.GetStructureAssetsOfSubCategory(subCategory))
            {
                this.allowedStructures.Add(asset.structureName);
            }
        }
        this.mainStructure = mainStructure;
        this.zoneName = zoneName;
        this.target = targetAmount;
        this.targetIsDifferentZones = targetIsDifferentZones;
        this.detectOnBlueprint = detectOnBlueprint;
        isCounterType = true;
        affectedZones = new Dictionary<Zone, int>();

        // Manually assign the tutorial sequence to guide the player
        if (BuildManager.instance.storageSubAssetLibrary.ContainsKey(allowedStructures[0]))
        {
            tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.BuildStorageStructure, GlowSequenceID.Undefined, zoneName, mainStructure, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined);
        }
        else if (BuildManager.instance.furnitureSubAssetLibrary.ContainsKey(allowedStructures[0]))
        {
            tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.BuildFurnitureStructure, GlowSequenceID.Undefined, zoneName, mainStructure, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined);
        }
        else if (BuildManager.instance.doorSubAssetLibrary.ContainsKey(allowedStructures[0]))
        {
            tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.BuildWallOrDoor, GlowSequenceID.Undefined, zoneName, mainStructure, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined);
        }
        else if (BuildManager.instance.structuresInDecorationsSubLibrary.ContainsKey(allowedStructures[0]))
        {
            tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.BuildDecoration, GlowSequenceID.Undefined, zoneName, mainStructure, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined);
        }
        else
        {
            tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.BuildProductionStructure, GlowSequenceID.Undefined, zoneName, mainStructure, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined);
        }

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
            BuildManager.instance.structureAddedToZoneEvent.AddListener(OnStructureAddedAction);
            BuildManager.instance.structureRemovedFromZoneEvent.AddListener(OnStructureRemovedAction);
        }
        // Listeners are attached before this scan, and the scan uses the same add handlers, so
        // existing items set the counter, tallies and completion exactly as live events do.
        foreach (Zone z in BuildManager.instance.zoneDB.GetZonesByType(zoneName))
        {
            foreach(IAITargetable target in z.GetTargetables())
            {
                if (detectOnBlueprint)
                {
                    Blueprint blueprint = target as Blueprint;
                    if (blueprint != null)
                    {
                        OnBlueprintAddedAction(blueprint, z);
                        // Skips the structure check for a targetable already counted as a
                        // blueprint.
                        continue;
                    }
                }
                if (!detectOnBlueprint)
                {
                    Structure structure = target as Structure;
                    if (structure != null)
                    {
                        OnStructureAddedAction(structure, z);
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
            BuildManager.instance.structureAddedToZoneEvent.RemoveListener(OnStructureAddedAction);
            BuildManager.instance.structureRemovedFromZoneEvent.RemoveListener(OnStructureRemovedAction);
        }
        if (uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    /// <summary>
    /// The blueprint's asset must be a structure whose name is in the allowed list, inside a zone
    /// of the right type; each blueprint is worth one regardless of size.
    /// </summary>
    public void OnBlueprintAddedAction(Blueprint blueprint, Zone zone)
    {
        StructureAsset structureAsset = blueprint.GetBuildableObjectAsset() as StructureAsset;
        if (structureAsset != null && zone.GetZoneAsset().zoneName == zoneName && allowedStructures.Contains(structureAsset.structureName))
        {
            // A zone that already holds a match raises the counter only in item mode; in
            // distinct-zone mode only its tally grows. For example, two blueprints in one zone
            // give a counter of 2 in item mode and 1 in distinct-zone mode.
            if (affectedZones.ContainsKey(zone))
            {
                if (!targetIsDifferentZones)
                {
                    counter++;
                }
                affectedZones[zone]++;
            }
            else
            {
                counter++;
                affectedZones.Add(zone, 1);
            }
        }
        
        // Runs even for blueprints that did not match, so every blueprint event refreshes the
        // label.
        if (!IsCompleted() && counter >= target)
        {
            CompleteGoal();
        }
        UpdateUIText();
    }

    /// <summary>
    /// Blueprint removal mirrors the add handler, with every blueprint worth one.
    /// </summary>
    public void OnBlueprintRemovedAction(Blueprint blueprint, Zone zone)
    {
        StructureAsset structureAsset = blueprint.GetBuildableObjectAsset() as StructureAsset;
        if (structureAsset != null && zone.GetZoneAsset().zoneName == zoneName && allowedStructures.Contains(structureAsset.structureName))
        {
            // In distinct-zone mode the counter drops only when the zone's tally reaches zero and
            // the zone leaves the map.
            affectedZones[zone]--;
            if (!targetIsDifferentZones)
            {
                counter--;
            }

            if (affectedZones[zone] == 0)
            {
                affectedZones.Remove(zone);
                if (targetIsDifferentZones)
                {
                    counter--;
                }
            }
        }

        if (IsCompleted() && counter < target)
        {
            UndoCompletion();
        }
        UpdateUIText();
    }

    public void OnStructureAddedAction(Structure structure, Zone zone)
    {
        if (zone.GetZoneAsset().zoneName == zoneName && allowedStructures.Contains(structure.GetStructureAsset().structureName))
        {
                // In item mode, beds and chairs covering more than two positions count as two
                // items. For example, a bed covering four positions adds 2 and a single-tile chair
                // adds 1.
                int incrementVal = 1;
                if (structure.GetStructureAsset().subCategoryName == StructureSubCategoryName.Bed && structure.GetStructureAsset().coveringPositions.Count > 2)
                {
                    incrementVal = 2;
                }
                if (structure.GetStructureAsset().subCategoryName == StructureSubCategoryName.Chair && structure.GetStructureAsset().coveringPositions.Count > 2)
                {
                    incrementVal = 2;
                }

            // A zone that already has matches adds the weight only in item mode; in distinct-zone
            // mode it changes only the tally.
            if (affectedZones.ContainsKey(zone))
                {
                    if (!targetIsDifferentZones)
                    {
                        counter += incrementVal;
                    }
                    affectedZones[zone]++;
                }
                else
                {
                    // A new zone adds 1 in distinct-zone mode whatever the weight, and adds the
                    // weight in item mode; a double bed in an empty zone gives 1 or 2
                    // respectively.
                    counter += targetIsDifferentZones ? 1 : incrementVal;
                    affectedZones.Add(zone, 1);
                }
        }

        if (!IsCompleted() && counter >= target)
        {
            CompleteGoal();
        }
        UpdateUIText();
    }

    public void OnStructureRemovedAction(Structure structure, Zone zone)
    {
        if (zone.GetZoneAsset().zoneName == zoneName && allowedStructures.Contains(structure.GetStructureAsset().structureName))
        {
            // The weight is recomputed with the same asset rules, so a removal subtracts what the
            // matching addition added.
            int incrementVal = 1;
            if (structure.GetStructureAsset().subCategoryName == StructureSubCategoryName.Bed && structure.GetStructureAsset().coveringPositions.Count > 2)
            {
                incrementVal = 2;
            }
            if (structure.GetStructureAsset().subCategoryName == StructureSubCategoryName.Chair && structure.GetStructureAsset().coveringPositions.Count > 2)
            {
                incrementVal = 2;
            }

            // The tally counts items, not weight, so a zone holding one double bed has a tally of
            // 1 and leaves the map once that bed is removed.
            affectedZones[zone]--;
            if (!targetIsDifferentZones)
            {
                counter -= incrementVal;
            }

            if (affectedZones[zone] == 0)
            {
                affectedZones.Remove(zone);
                if (targetIsDifferentZones)
                {
                    // In distinct-zone mode each zone counts once, whatever the size of its items.
                    counter--;
                }
            }

            // Floors the counter at zero so the shown count never goes negative.
            if (counter < 0)
            {
                counter = 0;
            }

        }

        // Undo fires only on a completed goal with the counter below target; with a target of 2 in
        // item mode, removing the only double bed drops the counter from 2 to 0 and undoes the
        // goal.
        if (IsCompleted() && counter < target)
        {
            UndoCompletion();
        }
        UpdateUIText();
    }
}
