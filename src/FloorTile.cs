/*
 * Picks a floor tile's sprite from its surrounding tiles and map data. In dynamic mode, the eight
 * neighbours form a bit mask that a lookup table turns into an index into dynamicSprites;
 * otherwise a fixed or randomized sprite is used. ShouldDisplayTerrainTile can hide a tile with a
 * null sprite. Both modes read WorldManager.instance map data, so that data must exist before
 * tiles render.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class calculates rules for ground tiles and
/// gets proper sprite for a given combination of tiles.
/// Can be extended for creating tiles with various rules.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "FloorTile", menuName = "Tiles/Floor Tile", order = 2)]
public class FloorTile : Tile
{
    // support for dynamic tile binding
    public bool dynamic = false;
    public bool randomCenter = false;

    public UnityEngine.Sprite[] dynamicSprites;

    public TerrainTypeName terrainType = TerrainTypeName.Undefined;

    /// <summary>
    /// Flag mask: in dynamic mode, a neighbour whose map terrain shares any bit with it counts as
    /// connected.
    /// </summary>
    public TerrainTypeName interactWithTerrainMask;

    public override void GetTileData(UnityEngine.Vector3Int location, ITilemap tilemap, ref TileData tileData)
    {
        tileData.color = color;
        tileData.transform = transform;
        tileData.gameObject = gameObject;
        tileData.flags = flags;
        tileData.sprite = SelectSprite(location.x, location.y, tilemap);
    }

    /// <summary>
    /// Refreshes every occupied cell in the 3×3 block, this one included, so neighbours recompute
    /// their masks after this tile changes.
    /// </summary>
    public override void RefreshTile(UnityEngine.Vector3Int location, ITilemap tilemap)
    {
        for (int yd = -1; yd <= 1; yd++)
        {
            for (int xd = -1; xd <= 1; xd++)
            {
                UnityEngine.Vector3Int pos = new UnityEngine.Vector3Int(location.x + xd, location.y + yd, location.z);
                if (tilemap.GetTile(pos) != null)
                {
                    tilemap.RefreshTile(pos);
                }
            }
        }
    }

    public UnityEngine.Sprite SelectSprite(int x, int y, ITilemap tilemap)
    {
        if (dynamic)
        {
            int tileMaskKey;
            int[] tileMaskKeyConverter = new int[1];
            BitArray tileMask = new BitArray(new bool[8]);
            
            
            // Bit i is set when neighbour i (offset Dictionaries.directions[i]) is inside the map
            // with a terrain matching interactWithTerrainMask, holds any FloorTile, or lies
            // outside the world size, so off-map cells count as connected.
            for (int i = 0; i < 8; i++)
            {
                UnityEngine.Vector3Int tilePos = new UnityEngine.Vector3Int(x + Dictionaries.directions[i, 0], y + Dictionaries.directions[i, 1], 0);
                TileBase tile = tilemap.GetTile(tilePos);
                if (WorldManager.IsWithinMapBoundaries(tilePos) &&
                   ((WorldManager.instance.mapData[tilePos.x, tilePos.y].terrainType) & interactWithTerrainMask) != 0)
                {
                    tileMask[i] = true;
                }
                else if ((tile != null && tile is FloorTile) ||
                    (x + Dictionaries.directions[i, 0] < 0 || y + Dictionaries.directions[i, 1] < 0 ||
                    x + Dictionaries.directions[i, 0] >= WorldManager.instance.GetWorldSize().x || y + Dictionaries.directions[i, 1] >= WorldManager.instance.GetWorldSize().y))
                {
                    tileMask[i] = true;
                }
            }


            // BitArray.CopyTo packs bit 0 as the lowest bit, so neighbours 0 and 2 give 5; that
            // number is looked up in ComplexTileMaskKey to get the sprite index.
            tileMask.CopyTo(tileMaskKeyConverter, 0);
            Dictionaries.ComplexTileMaskKey.TryGetValue(tileMaskKeyConverter[0], out tileMaskKey);
            

            // With key 46, a Grass floor tile is hidden (null sprite) when its map cell and all
            // eight neighbours are Forest; tiles of other terrain types stay visible at this step.
            if (tileMaskKey == 46)
            {
                bool doShouldDisplay = true;
                if (terrainType == TerrainTypeName.Grass)
                {
                    doShouldDisplay = ShouldDisplayTerrainTile(x, y, new List<TerrainTypeName>() { TerrainTypeName.Forest });
                }
                
                if (!doShouldDisplay)
                {
                    return null;
                }
            }
            
            
            // Spreads key 46 over the tail of the array: with 51 sprites and randomizedFloorVal
            // 0.5, 46 + round(4 × 0.5) = 48, and a value of 1 reaches the last sprite.
            if (randomCenter && tileMaskKey == 46)
            {
                tileMaskKey = 46 + UnityEngine.Mathf.RoundToInt((dynamicSprites.Length - 47) * WorldManager.instance.mapData[x, y].randomizedFloorVal);
            }

            return dynamicSprites[tileMaskKey];

        }
        else
        {
            if (randomCenter)
            {
                bool shouldDisplay = true;
                // Only one of these checks can match, since terrainType holds one value. Each
                // check hides the tile when it and all its neighbours are of the listed terrains.
                if (terrainType == TerrainTypeName.Bedrock)
                {
                    shouldDisplay = ShouldDisplayTerrainTile(x, y, new List<TerrainTypeName>() { TerrainTypeName.Clay, TerrainTypeName.Grass, TerrainTypeName.Forest});
                }
                
                if (terrainType == TerrainTypeName.Clay)
                {
                    shouldDisplay = ShouldDisplayTerrainTile(x, y, new List<TerrainTypeName>() { TerrainTypeName.Water, TerrainTypeName.Sand, TerrainTypeName.Grass, TerrainTypeName.Forest});    
                }

                if (terrainType == TerrainTypeName.Sand)
                {
                    shouldDisplay = ShouldDisplayTerrainTile(x, y, new List<TerrainTypeName>() { TerrainTypeName.Grass, TerrainTypeName.Forest});    
                }
                
                if (!shouldDisplay)
                {
                    return null;
                }

                if (terrainType == TerrainTypeName.Bedrock)
                {
                    // x % 2 + y % 2 is 0, 1 or 2 for non-negative cells; for example, (3, 5) gives
                    // 2, so Bedrock needs at least three sprites.
                    return dynamicSprites[x % 2 + y % 2];
                }
                // Scales randomizedFloorVal over the whole array: 5 sprites and a value of 0.6
                // give round(4 × 0.6) = 2.
                return dynamicSprites[UnityEngine.Mathf.RoundToInt((dynamicSprites.Length - 1) * WorldManager.instance.mapData[x, y].randomizedFloorVal)];
            }
            else
            {
                return dynamicSprites[0];
            }
            
        }
    }

    /*
     * If the origin tile is not one of terrainToTest - return true.
     * Otherwise return true only if some nearby tile is outside the map or not one of terrainToTest.
     */
    private bool ShouldDisplayTerrainTile(int x, int y, List<TerrainTypeName> terrainToTest)
    {
        bool terrainToTestExistsOnOriginTile = false;
        for (int i = 0; i < terrainToTest.Count; i++)
        {
            if (WorldManager.instance.mapData[x, y].terrainType == terrainToTest[i])
            {
                terrainToTestExistsOnOriginTile = true;
            }
        }
        if (!terrainToTestExistsOnOriginTile)
        {
            return true;
        }
        
        
        for (int i = 0; i < 8; i++)
        {
            terrainToTestExistsOnOriginTile = false;
            UnityEngine.Vector3Int nearbyTile = new UnityEngine.Vector3Int(x + Dictionaries.directions[i, 0], y + Dictionaries.directions[i, 1], 0);

            // A neighbour outside the map makes the tile show, so tiles on the map edge are never
            // hidden.
            if (!WorldManager.IsWithinMapBoundaries(nearbyTile))
            {
                return true;
            }

            for (int j = 0; j < terrainToTest.Count; j++)
            {
                if (WorldManager.instance.mapData[nearbyTile.x, nearbyTile.y].terrainType == terrainToTest[j])
                {
                    terrainToTestExistsOnOriginTile = true;
                    break;
                }
            }

            if (!terrainToTestExistsOnOriginTile)
            {
                return true;
            }
        }

        // Reached only when the origin and all eight neighbours are listed terrains inside the
        // map.
        return false;
    }
}
