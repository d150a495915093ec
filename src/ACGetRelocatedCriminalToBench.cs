using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gets the relocated prisoner/criminal to their assigned jail bench.
/// Provides owner and criminal relocation as part of their planning.
/// </summary>
public class ACGetRelocatedCriminalToBench : ACGetRelocatedNPC
{
    public override bool ActivityIsPenalisable { get => false; }

    public ACGetRelocatedCriminalToBench(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_relocatedCriminal", true, true);

        // This is the prisoner-side counterpart of ACRelocateCriminalToBench. Both share the same
        // precondition and effect, so their plans join.
        AddStatePrecondition("NPC_criminalPickedUpToLockUp", true);

        weight = 4;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // The prisoner plans this path only while it needs to be moved back to its bench.
        if (!ACRelocateCriminalToBench.RequireRelocationToBench(AIAgent.AIAgentType as ActiveNPC))
        {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }
}
