/*
 * The jailer's side of relocation and release, carried out on the agent's reserved partner. Only
 * an NPC that is a guard or jailor of its demesne gets an edge. The target is a walkable cell near
 * the partner that is unzoned or lies in a non-jail zone owned by the ruling organization.
 * Execution re-checks that the partner is still jailed and due for release. It then frees the
 * partner through CriminalityManager and raises a CriminalFreed notification.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACRelocateAndFreeCriminal : AIActivity
{
    public override bool ActivityIsPenalisable { get { return false; } }

    public ACRelocateAndFreeCriminal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_relocatedAndFreedCriminal", true, true);
        AddStatePrecondition("NPC_criminalPickedUpToFree", true);
        this.weight = 4;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        ActiveNPC agent = this.AIAgent.AIAgentType as ActiveNPC;
        if (!agent.worldNPC.IsGuardOrJailorOfDemesne()) {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        // The result is null when there is no reserved partner or the partner is not an ActiveNPC,
        // and in either case no target is offered.
        ActiveNPC npc = this.AIAgent.reservedPartner?.AIAgentType as ActiveNPC;
        if (npc == null) {
            return null;
        }
        // endPos stays at (0,0) unless the callback below matches a cell.
        Vector3Int endPos = Vector3Int.zero;
        Vector3Int npcPos = npc.GetPosInGrid();
        ActiveOrganization rulingOrganization = PlayerManager.instance.GetActiveRulingOrganization();
        GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(npcPos.x, npcPos.y), (Vector3Int x) => {
            Zone zone = WorldManager.instance.mapData[x.x, x.y].zone;
            // A cell is accepted if it is unzoned, or if it is in a zone owned by the ruling
            // organization that is not a jail. Cells in a jail zone or in another organization's
            // zone are rejected, and the callback returns true for them.
            if (zone == null || (zone.GetZoneOwner() == rulingOrganization && !(zone.GetZoneBehaviour() is ZoneBehaviors.JailBehavior))) {
                endPos = x;
                return false;
            }
            return true;
        }, false, 0, 1, false);
        return new List<IAITargetable>() {WorldManager.instance.mapData[endPos.x, endPos.y].locationTargetable};
    }

    protected override IEnumerator ExecuteActivitySteps() {
        ActiveNPC prisonerNpc = this.AIAgent.reservedPartner?.AIAgentType as ActiveNPC;
        // The partner's jail state is checked again here because it can change between planning
        // and execution. If the check fails, the activity fails without freeing anyone.
        if (prisonerNpc == null || !prisonerNpc.IsInJail() || !prisonerNpc.ShouldBeReleasedFromJail()) {
            this.executedSuccessfuly = false;
            yield break;
        }

        // Success is set before the release and notification calls.
        this.executedSuccessfuly = true;
        CriminalityManager.instance.FreeFromJail(prisonerNpc);
        NotificationManager.instance.TriggerNotification(NotificationName.CriminalFreed, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { prisonerNpc });
    }

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return null;
    }
}
