/*
 * Declares non-generic UnityEvent subclasses for resource lists, name-to-amount dictionaries,
 * equipment lists and single integer values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class OnResourceChangeEvent : UnityEvent<List<ResourceCostTuple>>
{

}

public class OnResourceChangeDictEvent : UnityEvent<Dictionary<ResourceName, int>>
{

}
public class OnEquipmentChangedEvent : UnityEvent<List<Equipment>>
{

}

public class OnValueChangedEvent : UnityEvent<int>
{

}
