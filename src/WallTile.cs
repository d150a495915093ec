/*
 * Chooses a wall sprite by one of three behaviours: a fixed first sprite, a four-neighbour mask of
 * any WallTile, or an eight-neighbour mask of Complex walls only. A lookup table maps each mask to
 * a sprite index. Complex centre tiles may show a fog-of-war sprite instead. In that case sprite
 * selection also writes the fog flag into WorldManager map data, so rendering changes game state.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class calculates rules for wall tiles and
/// gets proper sprite for a given combination of tiles.
/// Can be extended for creating tiles with various rules.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "WallTile", menuName = "Tiles/Wall Tile", order = 1)]
public class WallTile : UnityEngine.Tilemaps.Tile
{
    public bool randomCenter = false;
    public WallTileBehavior behavior;
    public UnityEngine.Sprite fogOfWarSprite;
    public bool fogOfWarEnabled;
    public UnityEngine.Sprite[] sprites;
    public override void GetTileData(UnityEngine.Vector3Int location, ITilemap tilemap, ref TileData tileData)
    {
        tileData.color = color;
        tileData.transform = transform;
        tileData.gameObject = gameObject;
        tileData.flags = flags;
        tileData.sprite = SelectSprite(location, tilemap);
    }

    /// <summary>
    /// Refreshes all eight neighbours at z 0, whether occupied or not, then this cell.
    /// </summary>
    public override void RefreshTile(UnityEngine.Vector3Int location, ITilemap tilemap)
    {
        for (var i = 0; i < 8; ++i)
        {
            var pos = new UnityEngine.Vector3Int(location.x + Dictionaries.directions[i, 0], location.y + Dictionaries.directions[i, 1], 0);
            tilemap.RefreshTile(pos);
        }

        tilemap.RefreshTile(location);
    }

    public UnityEngine.Sprite SelectSprite(UnityEngine.Vector3Int location, ITilemap tilemap)
    {
        int tileMaskKey;
        int[] tileMaskKeyConverter = new int[1];
        TileBase tile;

        switch (behavior)
        {
            case WallTileBehavior.Single:
                return sprites[0];
            case WallTileBehavior.Simple:

                BitArray simpleTileMask = new BitArray(new bool[4]);
                // Uses only the first four direction offsets; bit i is set for any WallTile there,
                // whatever its behaviour.
                for (int i = 0; i < 4; i++)
                {
                    UnityEngine.Vector3Int testLocation = new UnityEngine.Vector3Int(location.x + Dictionaries.directions[i, 0], location.y + Dictionaries.directions[i, 1], 0);
                    tile = tilemap.GetTile(testLocation);
                    if (tile != null && tile is WallTile)
                    {
                        simpleTileMask[i] = true;
                    }
                }
                simpleTileMask.CopyTo(tileMaskKeyConverter, 0);
                Dictionaries.SimpleTileMaskKey.TryGetValue(tileMaskKeyConverter[0], out tileMaskKey);

                return sprites[tileMaskKey];
            case WallTileBehavior.Complex:

                BitArray complexTileMask = new BitArray(new bool[8]);
                for (int i = 0; i < 8; i++)
                {
                    tile = tilemap.GetTile(new UnityEngine.Vector3Int(location.x + Dictionaries.directions[i, 0], location.y + Dictionaries.directions[i, 1], 0));
                    if (tile != null)
                    {
                        if ((tile as WallTile) != null)
                        {
                            WallTile wallTile = tile as WallTile;
                            // Only Complex walls join a complex mask, so Simple or Single walls
                            // next to it read as empty, as do off-map cells.
                            if (wallTile.behavior == WallTileBehavior.Complex)
                            {
                                complexTileMask[i] = true;
                            }
                        }
                    }
                }

                complexTileMask.CopyTo(tileMaskKeyConverter, 0);
                Dictionaries.ComplexTileMaskKey.TryGetValue(tileMaskKeyConverter[0], out tileMaskKey);

                // For these keys with randomCenter, fog-of-war tiles mark the map cell as fogged
                // and show fogOfWarSprite. Otherwise Random.Range(0, 4) adds 0 to 3, so sprites
                // needs entries up to the key + 3, and the pick can change on every refresh.
                if (tileMaskKey >= 46 && randomCenter)
                {
                    if (fogOfWarEnabled)
                    {
                        WorldManager.instance.mapData[location.x, location.y].fogOfWar = true;
                        return fogOfWarSprite;
                    }
                    tileMaskKey += UnityEngine.Random.Range(0, 4);
                }

                else
                {
                    // Any other outcome clears the cell's fog flag when fog is enabled, so the fog
                    // state follows the current mask.
                    if (fogOfWarEnabled)
                    {
                        WorldManager.instance.mapData[location.x, location.y].fogOfWar = false;
                    }
                }

                return sprites[tileMaskKey];

            default:
                return null;

        }
    }
}
