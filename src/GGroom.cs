/*
 * A cooperative goal to groom animals on the NiceToHave layer, shown with the horse's animal icon.
 * Both constructors run the same Init, one with a zone and one without.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GGroom : AICooperativeGoal
{
    public GGroom() : base(null, null)
    {
        Init();
    }

    public GGroom(Zone zone) : base(zone, null)
    {
        Init();
    }

    private void Init()
    {
        goalName = "GGroom";
        speechBubbleIcon = AnimalManager.instance.animalFactory.GetAnimalAsset(AnimalName.Horse).animalIcon;
        priorityLayer = AIGoalPriorityLayer.NiceToHave;
        AddGoalState("NPC_groomAnimal");
    }

    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }

    /// <summary>
    /// NPCs of the demesne who are not stablehands score -1, and every other NPC scores the base
    /// priority. Agents that are not ActiveNPC score 0.
    /// </summary>
    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC != null)
        {
            //Npc
            if (activeNPC.worldNPC.IsNonStablehandOfDemesne())
            {
                return -1;
            }

            return AIGoalPriorities.basePriorities["GGroom"];
        }

        return 0;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        // The partner bonus comes from the GGroom entry, whichever two agents are paired.
        return AIGoalPriorities.partnerBonuses["GGroom"];
    }
}
