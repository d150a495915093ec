/*
 * Moves a jailed prisoner onto their assigned jail bench, as the carrier's side of the handover.
 * Planning admits only agents whose NPC is military of the demesne. The targets are the map tiles
 * at the access points of the reserved partner's assigned bench. Execution re-checks that the
 * partner still needs the move and that the carrier stands on one of those tiles. It then places
 * the partner on the carrier's tile, seats them on the bench unless they are fainted, and marks
 * them as relocated.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Has the agent move a prisoner that has finished all outside working activity and is not scheduled for execution from the jail to their assigned jail bench.
/// </summary>
public class ACRelocateCriminalToBench : AIActivity
{
    public override bool ActivityIsPenalisable { get => false; }

    public ACRelocateCriminalToBench(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_relocatedCriminal", true, true);
        AddStatePrecondition("NPC_criminalPickedUpToLockUp", true);
        weight = 4;
    }

    /// <summary>
    /// Every targetable is rejected here; the tiles this activity goes to are built only in
    /// TryGetValidTargets.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Also used by ACGetRelocatedCriminalToBench during planning and again here before execution;
    /// it is true only for an NPC who is in jail, is not due for release and is flagged as needing
    /// bench relocation.
    /// </summary>
    public static bool RequireRelocationToBench(ActiveNPC npc)
    {
        return npc.IsInJail() && !npc.ShouldBeReleasedFromJail() && npc.RequireJailBenchRelocation();
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (!(AIAgent.AIAgentType as ActiveNPC).worldNPC.IsMilitaryOfDemesne())
        {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (AIAgent.reservedPartner == null)
        {
            return null;
        }

        ActiveNPC npc = AIAgent.reservedPartner.AIAgentType as ActiveNPC;
        if (npc == null)
        {
            return null;
        }

        StructureBehavior.ChairBehavior assignedJailBench = npc.GetAssignedJailBench();
        if (assignedJailBench == null)
        {
            return null;
        }

        // Each access point is turned into the location targetable of its map tile, so the carrier
        // is sent to those tiles rather than to the bench structure.
        List<AccessPoint> activityPoints = assignedJailBench.GetStructure().GetAllAccessPoints();

        List<IAITargetable> validTargetables = new List<IAITargetable>();
        foreach (AccessPoint accessPoint in activityPoints)
        {
            validTargetables.Add(WorldManager.instance.mapData[accessPoint.x, accessPoint.y].locationTargetable);
        }

        // A bench without access points yields no targets and returns null, like the other
        // failures above.
        if (validTargetables.Count == 0)
        {
            return null;
        }

        return validTargetables;
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        // Not valid if the npc has no partner or the partner is not a relocatable criminal
        // -> abort execution
        if (AIAgent.reservedPartner == null || !(AIAgent.reservedPartner.AIAgentType as ActiveNPC != null && RequireRelocationToBench(AIAgent.reservedPartner.AIAgentType as ActiveNPC)))
        {
            executedSuccessfuly = false;
            yield break;
        }

        ActiveNPC criminal = AIAgent.reservedPartner.AIAgentType as ActiveNPC;
        StructureBehavior.ChairBehavior assignedJailBench = criminal.GetAssignedJailBench();
        if (assignedJailBench == null)
        {
            executedSuccessfuly = false;
            yield break;
        }

        List<AccessPoint> activityPoints = assignedJailBench.GetStructure().GetAllAccessPoints();

        // The carrier must stand exactly on an access-point tile, with only x and y compared. For
        // example, a carrier at (5,3) with access points (4,3) and (5,4) makes the move fail.
        bool hasAccessPoint = false;
        Vector3Int position = AIAgent.GetPosInGrid();
        foreach (AccessPoint accessPoint in activityPoints)
        {
            if (position.x == accessPoint.x && position.y == accessPoint.y)
            {
                hasAccessPoint = true;
                break;
            }
        }
        if (!hasAccessPoint)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Success is set before the partner is moved because none of the remaining steps can fail.
        executedSuccessfuly = true;

        // No waiting
        criminal.AIAgent.SetPositionByGrid(AIAgent.GetPosInGrid());
        // A fainted criminal is still placed on the tile but does not occupy the bench.
        if (!criminal.AIAgent.isFainted)
        {
            criminal.AIAgent.OccupyTargetable(assignedJailBench.GetStructure(), false);
        }
        // This mark is set even when the criminal was fainted and therefore not seated.
        criminal.MarkWasRelocatedToJailBench();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
