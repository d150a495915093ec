/*
 * A tile that always draws its own sprite, color, transform and flags. Placing or changing one
 * refreshes it and its eight neighbouring occupied cells.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "ZoneTile", menuName = "Tiles/Zone Tile", order = 4)]
public class ZoneTile : Tile {
	public override void GetTileData(Vector3Int location, ITilemap tilemap, ref TileData tileData) {
		tileData.color = color;
		tileData.transform = transform;
		tileData.gameObject = gameObject;
		tileData.flags = flags;
		tileData.sprite = sprite;
	}

	/// <summary>
	/// Only cells holding a tile are refreshed, all on the same layer as this one.
	/// </summary>
	public override void RefreshTile(Vector3Int location, ITilemap tilemap) {
		for (int yd = -1; yd <= 1; ++yd) {
			for (int xd = -1; xd <= 1; ++xd) {
				Vector3Int position = new Vector3Int(location.x + xd, location.y + yd, location.z);
				if (tilemap.GetTile(position) != null) {
					tilemap.RefreshTile(position);
				}
			}
		}
	}
}
