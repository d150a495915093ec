/*
 * Chooses a road or river sprite from which of the six hex neighbours are roads, rivers or,
 * optionally, town tiles. It packs those neighbours into a mask that HexTileMaskKey maps to an
 * index into sprites. RefreshTile updates the occupied 3×3 block around a change so that
 * neighbours re-evaluate their sprites.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections;

[UnityEngine.CreateAssetMenu(fileName = "River Road Tile", menuName = "Hex Tiles/River Or Road Tile", order = 1)]
public class RoadOrRiverTile : Tile
{
    public Sprite[] sprites;
    public int maxAllowedConnections = 2;

    public bool connectsWithCities = false;
    
    /// <summary>
    /// A dummy draws nothing but is still a RoadOrRiverTile, so neighbouring roads and rivers still
    /// connect to it.
    /// </summary>
    public bool isDummy = false;



    public override void GetTileData(Vector3Int location, ITilemap tilemap, ref TileData tileData)
    {
        tileData.color = color;
        tileData.transform = transform;
        tileData.gameObject = gameObject;
        tileData.flags = flags;
        tileData.sprite = SelectSprite(location.x, location.y, tilemap);
    }

    public override void RefreshTile(Vector3Int location, ITilemap tilemap)
    {
        for (var yd = -1; yd <= 1; ++yd)
        {
            for (var xd = -1; xd <= 1; ++xd)
            {
                var pos = new Vector3Int(location.x + xd, location.y + yd, location.z);
                if (tilemap.GetTile(pos) != null)
                {
                    tilemap.RefreshTile(pos);
                }
            }
        }
    }

    public Sprite SelectSprite(int x, int y, ITilemap tilemap)
    {
        if (isDummy)
        {
            return null;
        }
        int tileMaskKey;
        int[] tileMaskKeyConverter = new int[1];
        BitArray tileMask = new BitArray(new bool[6]);
        TileBase tile;

        // is hex odd or even
        int[,] directionsToTest = Dictionaries.hexDirectionsEven;
        // Odd rows use a different neighbour offset table than even rows. A negative odd y also
        // gives a non-zero remainder and counts as odd.
        if (y % 2 != 0)
        {
            directionsToTest = Dictionaries.hexDirectionsOdd;
        }

        int connections = 0;

        for (var i = 0; i < 6; i++)
        {
            var tilePos = new Vector3Int(x + directionsToTest[i, 0], y + directionsToTest[i, 1], 0);
            tile = tilemap.GetTile(tilePos);
            if (tile != null)
            {
                if (tile is RoadOrRiverTile || (connectsWithCities && tile is WorldMapTownTile))
                {
                    tileMask[i] = true;
                    connections += 1;
                }
            }

            // Scanning stops once maxAllowedConnections neighbours are found, so later directions
            // stay unset. With a limit of 2 and roads at directions 0, 1 and 3, only bits 0 and 1
            // are set, giving 3.
            if (connections >= maxAllowedConnections)
            {
                break;
            }
        }

        tileMask.CopyTo(tileMaskKeyConverter, 0);
        Dictionaries.HexTileMaskKey.TryGetValue(tileMaskKeyConverter[0], out tileMaskKey);
        return sprites[tileMaskKey];
    }
}
