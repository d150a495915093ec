/*
 * Hex world-map base tile that always shows baseSprite and refreshes the occupied 3×3 block around
 * it when it changes.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[UnityEngine.CreateAssetMenu(fileName = "World Map Base Tile", menuName = "Hex Tiles/World Map Base Tile", order = 1)]
public class WorldMapBaseTile : Tile
{
    public Sprite baseSprite;



    public override void GetTileData(Vector3Int location, ITilemap tilemap, ref TileData tileData)
    {
        tileData.color = color;
        tileData.transform = transform;
        tileData.gameObject = gameObject;
        tileData.flags = flags;
        tileData.sprite = baseSprite;
    }

    /// <summary>
    /// Refreshing neighbours lets them re-select their sprites after this cell changes, even though
    /// this tile's own sprite never depends on them.
    /// </summary>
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


}
