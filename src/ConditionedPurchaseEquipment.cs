/*
 * Declares a saved form made of parallel resource id and amount arrays, and a runtime list of
 * resource costs in priority order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ConditionedPurchaseEquipmentSaveData
{
    public int[] resourceNames;
    public int[] resourceAmounts;
}

public class ConditionedPurchaseEquipment
{
    public List<ResourceCostTuple> priorityOrder;
}
