using UnityEngine;


/// <summary>
/// Tree planting that is not tied to a zone. The goal state uses TreeName.Undefined so that the
/// action can pick any tree; the spruce sprite only sets the speech bubble icon.
/// </summary>
public class GPlantRandomTree : AIGoal
{
    public GPlantRandomTree() : base(null, null)
    {
        goalName = "G_PlantRandomTree";
        AddGoalState("NPC_plantTree" + TreeName.Undefined.ToString(), true, true);
        speechBubbleIcon = BuildManager.instance.GetTreeAsset(TreeName.Spruce).menuSprite;
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {
        
    }

    public override void EndExecution()
    {
        
    }

    //Decides how important this goal is based on the NPCs weights, the goal group priority, and the current state of the world

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // The priority is constant and does not depend on world state.
        return AIGoalPriorities.basePriorities["GPlantRandomTree"];
    }
}
