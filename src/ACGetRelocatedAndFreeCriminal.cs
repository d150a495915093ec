/*
 * The prisoner's side of relocation and release. It extends ACGetRelocatedNPC, is not penalisable,
 * and adds the relocated-and-freed effect with the criminal-picked-up-to-free precondition. It
 * plans an edge only while the NPC is in jail and due for release.
 */
using System.Collections.Generic;

public class ACGetRelocatedAndFreeCriminal : ACGetRelocatedNPC
{
    public override bool ActivityIsPenalisable { get { return false; } }

    public ACGetRelocatedAndFreeCriminal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments) {
        AddStateEffect("NPC_relocatedAndFreedCriminal", true, true);
        AddStatePrecondition("NPC_criminalPickedUpToFree", true);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        ActiveNPC agent = this.AIAgent.AIAgentType as ActiveNPC;
        if (!agent.IsInJail() || !agent.ShouldBeReleasedFromJail()) {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight);
    }
}
