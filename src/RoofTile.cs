/*
 * Picks a roof sprite by marking which of the eight surrounding cells hold a RoofTile or lie
 * outside the world, then turns that mask into an index through ComplexTileMaskKey. RefreshTile
 * re-runs the selection for the occupied 3×3 block around a change.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections;

/// <summary>
/// This class calculates rules for roof tiles and
/// gets proper sprite for a given combination of tiles.
/// Can be extended for creating tiles with various rules.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "RoofTile", menuName = "Tiles/Roof Tile", order = 1)]
public class RoofTile : UnityEngine.Tilemaps.Tile
{
    public UnityEngine.Sprite[] dynamicSprites;

    Tilemap secondaryTilemap;

    public void SetSecondaryTilemap(Tilemap secondary)
    {
        secondaryTilemap = secondary;
    }

    public override void GetTileData(UnityEngine.Vector3Int location, ITilemap tilemap, ref TileData tileData)
    {
        tileData.color = color;
        tileData.transform = transform;
        tileData.gameObject = gameObject;
        tileData.flags = flags;
        tileData.sprite = SelectSprite(location.x, location.y, tilemap);
    }

    public override void RefreshTile(UnityEngine.Vector3Int location, ITilemap tilemap)
    {
        for (var yd = -1; yd <= 1; yd++)
        {
            for (var xd = -1; xd <= 1; xd++)
            {
                var pos = new UnityEngine.Vector3Int(location.x + xd, location.y + yd, location.z);
                if (tilemap.GetTile(pos) != null)
                {
                    tilemap.RefreshTile(pos);
                }
            }
        }
    }

    private bool IsSameTile(RoofTile tileA, RoofTile tileB)
    {
        return tileA.sprite == tileB.sprite;
    }

    public UnityEngine.Sprite SelectSprite(int x, int y, ITilemap tilemap)
    {
        int tileMaskKey;
        int[] tileMaskKeyConverter = new int[1];
        BitArray tileMask = new BitArray(new bool[8]);
        TileBase tile;

        // Cells outside 0..mapSize on either axis count as roof, so roofs at the world edge draw
        // as if they continued past it.
        var mapSize = WorldManager.instance.GetWorldSize();

        for (var i = 0; i < 8; i++)
        {
            tile = tilemap.GetTile(new UnityEngine.Vector3Int(x + Dictionaries.directions[i, 0], y + Dictionaries.directions[i, 1], 0));
            if ((tile != null && tile is RoofTile) ||
                (x + Dictionaries.directions[i, 0] < 0 || y + Dictionaries.directions[i, 1] < 0 ||
                 x + Dictionaries.directions[i, 0] >= mapSize.x ||
                 y + Dictionaries.directions[i, 1] >= mapSize.y))
            {
                tileMask[i] = true;
            }
        }

        // Bits pack with neighbour 0 as the lowest bit, so neighbours 1 and 3 give 10.
        tileMask.CopyTo(tileMaskKeyConverter, 0);
        Dictionaries.ComplexTileMaskKey.TryGetValue(tileMaskKeyConverter[0], out tileMaskKey);
        // Keys past the end of dynamicSprites fall back to the first sprite, so a shorter sprite
        // set still renders instead of indexing out of range.
        if (tileMaskKey >= dynamicSprites.Length)
        {
            return dynamicSprites[0];
        }
        else
        {
            return dynamicSprites[tileMaskKey];
        }
    }
}
