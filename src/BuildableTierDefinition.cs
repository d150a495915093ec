/*
 * Describes one building tier: blueprint colours, service prices for building and storing, its
 * repair material, the zone that builds it, its icon, and the resources that mark a building as
 * belonging to it. IsPartOfTier checks a build cost against those resources, and OnValidate
 * derives per-minute and per-hour prices from the per-second price.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BuildableTierDefinition", menuName = "Definitions/Buildable Tier")]
public class BuildableTierDefinition : ScriptableObject
{
	public BuildableTierName buildableTierName;

	[Header("Visuals")]
	public Color blueprintUnassignedColor;
	public Color blueprintAssignedColor;

	[Header("Price when building")]
	public int serviceFixedFinishedBuildingPrice;
	public float serviceByBuildTimeSecondsPrice;
	[MReadOnly] public float serviceByBuildTimeMinutesPrice;
	[MReadOnly] public float serviceByBuildTimeHourPrice;
	
	[Header("Price when storing")]
	public int serviceFixedStoringAllResourcesPrice;
	[Range(0, 1)] public float serviceByPercentageOfResourceCostPrice;

	[Header("General")]
	public ResourceDefinition repairMaterial;
	public ZoneAsset builtByZone;
	public List<ResourceDefinition> definingResources;
	public Sprite tierIcon;

	/// <summary>
	/// True if any cost resource shares a name with any defining resource. A tier with no defining
	/// resources accepts every cost list.
	/// </summary>
	public bool IsPartOfTier(List<ResourceCostTupleSO> buildingCost)
	{
		foreach (ResourceCostTupleSO resourceCost in buildingCost)
		{
			foreach (ResourceDefinition definingResource in definingResources)
			{
				if (resourceCost.first.resourceName == definingResource.resourceName)
				{
					return true;
				}
			}
		}

		if (definingResources.Count == 0)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// A price of 0.5 per second becomes 30 per minute and 1800 per hour.
	/// </summary>
	private void OnValidate()
	{
		serviceByBuildTimeMinutesPrice = serviceByBuildTimeSecondsPrice * 60;
		serviceByBuildTimeHourPrice = serviceByBuildTimeMinutesPrice * 60;
	}
}
