/*
 * Wall-mining activities share one base class. It provides a roof-support check, a salvage
 * fraction based on Mining level, and execution steps that salvage the target wall. ACMine mines
 * walls of one WallName for one resource. Its planning sums the salvage resources of minable walls
 * until the node's demand for that resource is covered. At run time, targets are limited to walls
 * that hold the resource, lie outside fog of war, and pass the support check. The check runs again
 * after the timed wait before any salvage happens.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MineActivity : AIActivity
{
    public MineActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
    }

    /// <summary>
    /// Scans a square of (2R+1)² cells around the target, where R is wallSupportCellRange. With R =
    /// 2 that is 25 cells. Mining is refused if any in-map cell with a roof or a roof blueprint has
    /// wallSupportIndex 1. Cells outside the map are skipped.
    /// </summary>
    protected bool AllowedToMine(IAITargetable target)
    {
        Vector3Int posInGrid = target.GetPosInGrid();
        int effectR = GameManager.instance.gameSettings.wallSupportCellRange;
        for (int x = -effectR; x <= effectR; x++) {
            for (int y = -effectR; y <= effectR; y++) {
                Vector3Int pos = new Vector3Int(posInGrid.x + x, posInGrid.y + y);
                if (WorldManager.IsWithinMapBoundaries(pos)) {
                    if (WorldManager.instance.mapData[pos.x, pos.y].roof != null || WorldManager.instance.mapData[pos.x, pos.y].roofBlueprint != null) {
                        if (WorldManager.instance.mapData[pos.x, pos.y].wallSupportIndex == 1) {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// This is linear in level with no clamp. Level 0 gives 0.1, level 5 gives 0.3 and level 10
    /// gives 0.5.
    /// </summary>
    public static float GetSalvageAmountByMiningProfessionLevel(int profLvl)
    {
        return (0.4f * profLvl / 10.0f) + 0.1f;
    }

    /// <summary>
    /// The support check runs both before and after the wait, because roofs can be planned while
    /// the work runs. If it fails, the activity reports success even though nothing is salvaged.
    /// </summary>
    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        if (AllowedToMine(activityExecutionTarget) == false) {
            executedSuccessfuly = true;
            yield break;
        }

        ActiveNPC activeNPC = (ActiveNPC)this.AIAgent.AIAgentType;
        // Reading this level requires the NPC to have a Mining profession entry, or the dictionary
        // indexer throws.
        int profLvl = activeNPC.professions[NPCProfessionName.Mining].GetProfessionLvl();

        Wall mountain = activityExecutionTarget as Wall;
        // The wait uses the wall's salvage recipe time when one exists, otherwise
        // baseExecutionTime. CalculateTargetTime then adjusts it.
        float targetTime = CalculateTargetTime(mountain.GetWallAsset().salvageProduction != null ? mountain.GetWallAsset().salvageProduction.recipeTimeTotalInSeconds : baseExecutionTime);

        yield return ExecuteForTime(targetTime, true, null, true);

        if (AllowedToMine(activityExecutionTarget) == false) {
            executedSuccessfuly = true;
            yield break;
        }

        if (!IsExecutionInterrupted()) {
            executedSuccessfuly = true;
            // If finished properly, update inventories
            List<ResourceCostTuple> salvageYield = mountain.SalvageWall(GetSalvageAmountByMiningProfessionLevel(profLvl));
            if (mountain.GetHP() == 0) {
                AIAgent.audioPlayer.PlaySFX(new SFXData(SFXName.MountainCollapse));
            }
            if (salvageYield.Count > 0) {
                AIAgent.ProcessProduction(salvageYield, activityExecutionTarget);
            }
        }

    }
}

public class ACMine : MineActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// These fields are fixed per instance: the resource requested from planning and the only wall
    /// type accepted as a target.
    /// </summary>
    ResourceName resourceToMine;
    WallName mountainWall;

    public ACMine(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName resourceToMine, WallName mountainWall) : base(aiAgent, sfxData, bonusEquipments, resourceToMine.ToString())
    {
        this.resourceToMine = resourceToMine;
        this.mountainWall = mountainWall;
        // The resource name suffixes both the state effect and the activity name. This keeps one
        // instance per resource apart from the others.
        AddStateEffect("NPC_mineMountain" + resourceToMine.ToString(), true);
        resourcesProduced.Add(resourceToMine);
        weight = 2;
        requiredProfession = NPCProfessionName.Mining;
        requiresProfession = true;
        baseExecutionTime = 10800; // 3 hrs
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Wall wall = targetable as Wall;
        if (wall != null && wall.GetWallAsset().wallName == mountainWall) {
            return true;
        }

        return false;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Mining) + " " + LocalizationManager.GetDisplayName(mountainWall);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0) {
            return null;
        }

        // If no target passes the support check, there is no edge at all.
        bool allowedToMine = false;
        foreach (IAITargetable target in activityTargets) {
            if (AllowedToMine(target)) {
                allowedToMine = true;
                break;
            }
        }

        if (allowedToMine == false) {
            return null;
        }

        int allowedProductionQuantity = 0;
        int conditionQuantity = 0;
        Dictionary<ResourceName, int> desiredResourceFlow = new Dictionary<ResourceName, int>();
        if (node.GetResourceFlow().ContainsKey(resourceToMine)) {
            allowedProductionQuantity = node.GetResourceFlow()[resourceToMine].GetMaximumDemand();
        }

        // When the node demands none of this resource, the edge carries no resources but still
        // offers the state effect.
        if (allowedProductionQuantity == 0) {
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight);
        }

        // Adds every salvage resource of each minable wall, by-products included. It stops once
        // the requested resource covers the demand. Example: with a demand of 5 and walls yielding
        // 3 and then 4, the total is 7 after the second wall, so the loop breaks. The check runs
        // only after a wall that passed the support check.
        for (int i = 0; i < activityTargets.Count; i++) {
            if (AllowedToMine(activityTargets[i])) {
                var needs = (activityTargets[i] as Wall).GetSalvageResources();
                foreach (KeyValuePair<ResourceName, int> need in needs) {
                    if (desiredResourceFlow.ContainsKey(need.Key) == false) {
                        desiredResourceFlow.Add(need.Key, need.Value);
                    }
                    else {
                        desiredResourceFlow[need.Key] += need.Value;
                    }

                    if (need.Key == resourceToMine) {
                        conditionQuantity += need.Value;
                    }
                }

                if (conditionQuantity >= allowedProductionQuantity) {
                    break;
                }
            }
        }

        if (desiredResourceFlow.Count == 0) {
            return null;
        }

        List<ResourceCostTuple> neededCost = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> itemNeed in desiredResourceFlow) {
            neededCost.Add(new ResourceCostTuple(itemNeed.Key, itemNeed.Value));
        }

        // The summed salvage becomes the production of a new transaction with null consumption,
        // separate from the class's own transaction.
        ActivityTransaction trans = new ActivityTransaction(null, neededCost);

        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, trans.consumption, trans.production, stateEffects, statePreconditions, node, weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0) {
            return null;
        }

        // Filter for walls that hold the resource to mine
        List<IAITargetable> zonesWithResource = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++) {
            Wall wall = activityTargets[i] as Wall;
            if (wall.CanSalvageResource(resourceToMine)) {
                // Cells still under fog of war are excluded, so only revealed walls are offered.
                if (WorldManager.instance.mapData[wall.GetPosInGrid().x, wall.GetPosInGrid().y].fogOfWar == false) {
                    if (AllowedToMine(activityTargets[i])) {
                        zonesWithResource.Add(activityTargets[i]);
                    }
                }
            }
        }

        if (zonesWithResource.Count == 0) {
            return null;
        }

        return SortTargetsByDistance(zonesWithResource, this.AIAgent.posInGrid);
    }
}
