/*
 * Defines three activities in which a jailed or leashed criminal NPC is picked up by a cooperating
 * NPC. Each adds its own state effect and differs in when the criminal qualifies and which NPCs
 * may be its partner. As initiator, the activity's agent is treated as the criminal. It checks its
 * own condition, then walks candidate NPCs in order of squared grid distance and returns an edge
 * naming the first whose agent accepts through TestCooperativePriority, or null if none accepts.
 * As cooperator, the agent only has to hold the right role, and the edge it gets has no partner.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Release variant: the criminal must be in jail and due for release, and any demesne jailor or
/// guard may be its partner.
/// </summary>
public class ACPickupCriminalToFree: ACPickupCriminal
{
    public ACPickupCriminalToFree(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(agent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_criminalPickedUpToFree", true, true);
    }
    public override string GetActivityGerund()
    {
        // The approaching label is used only when a current plan step exists and has no
        // cooperative partner. With no plan step, or with a partner set, the gerund of the
        // relocation activity is shown instead.
        if (AIAgent.CAPlanStep != null && AIAgent.CAPlanStep.cooperativePartner == null)
        {
            return LocalizationManager.GetDisplayName(GenericActivityGerund.ApproachingCriminal);
        }
        return LocalizationManager.GetActivityGerund(nameof(ACGetRelocatedAndFreeCriminal));
    }
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        // This path expects the agent to be an ActiveNPC, since the `as` result is used without a
        // null check.
        ActiveNPC criminalNPC = AIAgent.AIAgentType as ActiveNPC;

        //must be in jail
        if(!criminalNPC.IsInJail() || !criminalNPC.ShouldBeReleasedFromJail())
        {
            // Failing either test returns no edge, so a criminal who is not jailed or not due for
            // release cannot start this pickup.
            return null;
        }

        // Sort reorders the returned list in place.
        List<ActiveNPC> npcs = CriminalityManager.instance.GetDemesneJailorsAndGuards();
        Vector3Int pos = AIAgent.GetPosInGrid();
        // The comparator subtracts squared grid distances, so nearer NPCs come first. For example,
        // with the criminal at (0,0,0), a jailor at (3,4,0) scores 25 and one at (1,1,0) scores 2,
        // so the second is asked first.
        npcs.Sort(delegate (ActiveNPC jailorA, ActiveNPC jailorB) {
            return (jailorA.GetPosInGrid() - pos).sqrMagnitude - (jailorB.GetPosInGrid() - pos).sqrMagnitude;
        });

        foreach (ActiveNPC npc in npcs)
        {
            // Skips the criminal itself in case it also appears in the candidate list.
            if (npc != criminalNPC)
            {
                // The first candidate whose agent accepts this activity for the node's goal wins,
                // so the nearest willing NPC becomes the partner.
                if(npc.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, AIAgent))
                {
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, cooperativePartner: npc.AIAgent);
                }
            }
        }

        return null;
    }
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // The cooperator only has to be a guard or jailor of the demesne; the edge it receives has
        // no partner of its own.
        if(!(AIAgent.AIAgentType as ActiveNPC).worldNPC.IsGuardOrJailorOfDemesne())
        {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

}
/// <summary>
/// Execution variant: the criminal must be jailed and scheduled for execution today, and its
/// partners are jailors plus the executioner.
/// </summary>
public class ACPickupCriminalToExecution : ACPickupCriminal
{
    public ACPickupCriminalToExecution(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(agent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_criminalPickedUpForExecution", true, true);
    }
    public override string GetActivityGerund()
    {
        if (AIAgent.CAPlanStep != null && AIAgent.CAPlanStep.cooperativePartner == null)
        {
            return LocalizationManager.GetDisplayName(GenericActivityGerund.ApproachingCriminal);
        }
        return LocalizationManager.GetActivityGerund(nameof(ACGetRelocatedCriminalToExecution));
    }
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC criminalNPC = AIAgent.AIAgentType as ActiveNPC;

        if(!criminalNPC.IsInJail() || !CriminalityManager.instance.IsScheduledForExecutionToday(criminalNPC))
        {
            // Either a criminal not in jail or one not on today's execution schedule yields no
            // edge.
            return null;
        }

        // Only jailors are gathered here, not guards.
        List<ActiveNPC> npcs = CriminalityManager.instance.GetDemesneJailors();
        Vector3Int pos = AIAgent.GetPosInGrid();
        npcs.Sort(delegate (ActiveNPC jailorA, ActiveNPC jailorB) {
            return (jailorA.GetPosInGrid() - pos).sqrMagnitude - (jailorB.GetPosInGrid() - pos).sqrMagnitude;
        });

        ActiveNPC executioner = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Executioner);
        if (executioner != null)
        {
            // The executioner is appended after the sort, so it is asked last, whatever its
            // distance.
            npcs.Add(executioner);
        }

        foreach (ActiveNPC npc in npcs)
        {
            if (npc != criminalNPC)
            {
                if(npc.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, AIAgent))
                {
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, cooperativePartner: npc.AIAgent);
                }
            }
        }

        return null;
        
    }
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // The cooperator passes its own NPC to CanLeashCriminal, and it gets an edge only if that
        // check succeeds.
        if (!GRelocateCriminalToExecution.CanLeashCriminal(AIAgent.AIAgentType as ActiveNPC))
        {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

}
/// <summary>
/// Lock-up variant: a criminal who needs relocating to a bench is picked up, first by its
/// prioritized guard leasher and otherwise by the nearest willing jailor or guard.
/// </summary>
public class ACPickupCriminalToLockUp: ACPickupCriminal
{
    public ACPickupCriminalToLockUp(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(agent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_criminalPickedUpToLockUp", true, true);
    }
    public override string GetActivityGerund()
    {
        if(AIAgent.CAPlanStep != null && AIAgent.CAPlanStep.cooperativePartner == null)
        {
            return LocalizationManager.GetDisplayName(GenericActivityGerund.ApproachingCriminal);
        }
        return LocalizationManager.GetActivityGerund(nameof(ACGetRelocatedCriminalToBench));
    }
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC criminalNPC = AIAgent.AIAgentType as ActiveNPC;
        // Only criminals for which RequireRelocationToBench holds can start this pickup.
        if (!ACRelocateCriminalToBench.RequireRelocationToBench(criminalNPC))
        {
            return null;
        }

        // The prioritized leasher is asked before any distance search, and only if it is military
        // of the demesne. If it declines, the sorted list below may ask the same NPC again.
        ActiveNPC guardLeasher = criminalNPC.GetPrioritizedGuardLeasher();
        if(guardLeasher != null && guardLeasher.worldNPC.IsMilitaryOfDemesne())
        {
            if(guardLeasher.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, AIAgent))
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, cooperativePartner: guardLeasher.AIAgent);
            }
        }

        List<ActiveNPC> npcs = CriminalityManager.instance.GetDemesneJailorsAndGuards();
        Vector3Int pos = AIAgent.GetPosInGrid();
        npcs.Sort(delegate (ActiveNPC jailorA, ActiveNPC jailorB) {
            return (jailorA.GetPosInGrid() - pos).sqrMagnitude - (jailorB.GetPosInGrid() - pos).sqrMagnitude;
        });

        foreach (ActiveNPC npc in npcs)
        {
            if (npc != criminalNPC)
            {
                if(npc.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, AIAgent))
                {
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, cooperativePartner: npc.AIAgent);
                }
            }
        }

        return null;
    }
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // The cooperator must be military of the demesne.
        if(!(AIAgent.AIAgentType as ActiveNPC).worldNPC.IsMilitaryOfDemesne())
        {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }
    protected override void OnPickup()
    {
        // The base pickup runs first, and the inventory is dropped afterwards.
        base.OnPickup();

        ActiveNPC criminal = AIAgent.AIAgentType as ActiveNPC;
        // The relocation requirement is checked again at pickup time. Only when it still holds is
        // the whole inventory dropped at the criminal's grid cell, with the ruling organization
        // passed in.
        if (ACRelocateCriminalToBench.RequireRelocationToBench(criminal))
        {
            ((Inventory)criminal.GetInventory()).DropFullInventory(PlayerManager.instance.rulingActiveOrganization, criminal.GetPosInGrid(), false);
        }
    }

}
