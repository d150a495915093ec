/*
 * Cooperative goal for butchering an animal from a zone's pen, scored like other meat production.
 * Reserve and FreeReservation keep the committed agents in reservers, and that count feeds the
 * priority. ShouldSlaughter reads the zone's behaviour as IAnimalZone, so the priority path needs
 * a zone with that behaviour. The parameterless constructor leaves the zone null.
 */
using System.Collections.Generic;
using UnityEngine;
using ZoneBehaviors;

public class GButcherAnimal : AICooperativeGoal
{
    /// <summary>
    /// Its count is passed to the meat production priority calculation below.
    /// </summary>
    public List<AIAgent> reservers = new List<AIAgent>();

    public GButcherAnimal() : base(null, null)
    {
        Init();
    }

    public GButcherAnimal(Zone zone) : base(zone, null)
    {
        Init();
    }

    private void Init()
    {
        goalName = "GButcherAnimal";

        this.speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Meat);

        this.priorityLayer = AIGoalPriorityLayer.Standard;

        AddGoalState("AnimalButchered");
    }

    //BEGIN---------------------------------

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    //PRIORITY------------------

    private bool ShouldSlaughter(ActiveNPC npc)
    {
        IAnimalZone animalZoneInterface = (IAnimalZone)zone.GetZoneBehaviour();
        AnimalZone animalZone = animalZoneInterface.GetAnimalZone();
        Dictionary<AnimalName, List<ActiveAnimal>> actAnimalsDict = npc.GetActiveOrganization().GetFamilyActiveAnimalsDict();

        // Casting the indices 0 to n-1 to AnimalName covers every name only if the enum values run
        // consecutively from 0.
        for (int i = 0; i < System.Enum.GetNames(typeof(AnimalName)).Length; i++)
        {
            AnimalName animal = (AnimalName)i;
            if (actAnimalsDict.TryGetValue(animal, out var animals))
            {
                // A kind the family owns is judged by the zone's own count when the zone has a
                // record for it. Without a record, the family's count decides, so 3 family cows
                // with no zone cow entry return true.
                if (animalZone.zoneAnimalData.TryGetValue(animal, out var zAnimal))
                {
                    if (zAnimal.animals.Count > 0)
                        return true;
                }
                else
                {
                    if (animals.Count > 0)
                        return true;
                }
            }
        }
        return false;
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        var npc = aiAgent.AIAgentType as ActiveNPC;
        // Agents that are not NPCs get 0 rather than -1.
        if (npc == null)
            return 0;

        if (ShouldSlaughter(npc))
            return CalculateResourceProductionPriority(ResourceName.Meat, AIGoalPriorities.basePriorities["GProducePrioritisedResource"], AIGoalPriorities.dynamicRanges["GProducePrioritisedResource"], reservers.Count);

        return -1f;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GButcherAnimal"];
    }

    //RESERVATIONS ---------------------------

    public override bool CanReserve(AIAgent aiAgent)
    {
        return true;
    }

    public override void Reserve(AIAgent aiAgent)
    {
        reservers.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservers.Remove(aiAgent);
    }
}
