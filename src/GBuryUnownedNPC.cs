/// <summary>
/// Work-group goal to bury corpses that no organization owns, tied to a zone and a work group name.
/// Priority comes through CalculatePriorityByWorkGroup, which here always returns the fixed base
/// value. Reservations are always accepted, and the execution hooks are empty.
/// </summary>
public class GBuryUnownedNPC : GWorkGroupGoal
{
    public GBuryUnownedNPC(Zone zone, WorkGroupName orderName) : base(zone, orderName)
    {
        this.zone = zone;
        this.goalName = "GBuryUnownedNPC";
        AddGoalState("NPC_buriedUnownedNPCCorpse");

		this.speechBubbleIcon = NPCManager.instance.GetProfessionIcon(NPCProfessionName.Graveyardkeeping);
        this.priorityLayer = AIGoalPriorityLayer.Standard;
    }

    //PRIORITY-------------------------------------------------

    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GBuryUnownedNPC"];
    }

    //BEGIN---------------------------------

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    //RESERVATIONS ---------------------------

    public override bool CanReserve(AIAgent aiAgent)
    {
        return true;
    }
}
