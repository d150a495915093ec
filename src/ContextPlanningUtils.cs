/*
 * Works out how much of a resource a structure can still hand out after the consumption of its
 * planned reservers' steps is set aside.
 */
using System;
using System.Collections.Generic;

public static class ContextPlanningUtils
{
    public static Dictionary<ResourceName, int> GetTotalPlannedReservedResources(Structure structure)
    {
        var result = new Dictionary<ResourceName, int>();

        foreach (var reserverWithStep in structure.GetPlannedReserversWithPlanStep())
        {
            // Reservers with no step, or a step with no consumption, add nothing. With none at all
            // the result is an empty dictionary.
            if (reserverWithStep.step?.consumption != null)
            {
                Utils.AccumulateResourcesToDict(result, reserverWithStep.step.consumption);
            }
        }
        return result;
    }

    public static int GetFreeAmountByPlannedAndReserved(Structure structure, ResourceName resourceName)
    {
        var plannedReservedAmounts = GetTotalPlannedReservedResources(structure);
        plannedReservedAmounts.TryGetValue(resourceName, out var plannedReservedAmount);
        // A resource that no step consumes reads as 0 from TryGetValue. The result never drops
        // below 0: 10 free and 14 planned gives 0, while 10 free and 3 planned gives 7.
        return Math.Max(structure.GetInventory().GetFreeResourceAmount(resourceName) - plannedReservedAmount, 0);
    }
}
