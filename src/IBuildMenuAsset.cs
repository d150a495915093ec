/*
 * What the build menu needs from a placeable asset: display data, resource cost, tiles by rotation
 * and variation, a placement check, ratings, walkability and tier.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

    public interface IBuildMenuAsset
    {
        string GetName();
        Sprite GetMenuGraphics();
        string GetUIFlavorText();
        List<ResourceCostTupleSO> GetResourceCost();
        PlayerManagerState GetBuildState();
        BuildMenuAssetType GetBuildMenuAssetType();
        Color GetTileSpriteColor();
        Tile GetBuildTile();
        Tile GetErrorTile();
        bool CanPlaceBlueprint(Vector3Int pos);
        /// <summary>
        /// Takes the same parameters as GetTileFromRotation, plus a flag for whether a builder has
        /// been assigned.
        /// </summary>
        Tile GetTileFromRotationForBuilding(int rotation, int variationID, bool hasAssignedBuilder);
        Tile GetTileFromRotation(int rotation, int variationID);
        bool IsUnlockedByGoals();

        BeautyRating GetBeautyRating();
        DeteriorationRating GetDeteriorationRating();
        InsulationRating GetInsulationRating();
        bool IsWalkable();
        BuildableTierDefinition GetBuildableTierDefinition();
    }
