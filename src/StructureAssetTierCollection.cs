/*
 * Pairs one structure subcategory with an ordered list of structure assets, editable as an asset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StructureAssetTierCollection", menuName = "Structure Tier Collection")]
public class StructureAssetTierCollection : ScriptableObject
{
    public StructureSubCategoryName categoryName;
    public List<StructureAsset> assetForTier;
}
