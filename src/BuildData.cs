/*
 * Asset holding the ordered construction tiers and the maximum side length for template zones.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BuildData", menuName = "Data/Build Data")]
public class BuildData: ScriptableObject
{
    public List<BuildableTierDefinition>         buildableTiersInOrder;

    public int buildingTemplateZoneMaxSideSize;
}
