/*
 * Serializable data record that pairs a resource definition with a priority and produced amount,
 * plus inspector-read-only rate and demand figures. It has no logic of its own.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class ZoneResourceProduction
{
	public ResourceDefinition resourceAsset;
	[ConditionalField(nameof(playerCanModifyPriority), false, true)]
	public int defaultPriority;

	public bool playerCanModifyPriority = true;
	public int producedAmount = 1;
	[MReadOnly]
	public float hourlyProduction;
	[MReadOnly]
	public float estimatedProductionPerDay;
	/// <summary>
	/// Lets data saved under the old field name still load into this field.
	/// </summary>
	[FormerlySerializedAs("hasNoMinimumDemand")] public bool doNotGenerateMinimumDemand;
	[MReadOnly]
	public List<ResourceCostTupleSO> minimumDemandPerPerson;
}
