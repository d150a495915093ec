/*
 * A border tile that chooses a sprite by which of its eight grid neighbours belong to the same
 * zone. The zones come from WorldManager's map data, not from the tilemap. Matching neighbours set
 * bits in a mask, and a shared dictionary turns the mask into a sprite index. Changing a tile
 * refreshes the occupied 3×3 block around it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Dictionaries;

[CreateAssetMenu(fileName = "FloorTile", menuName = "Tiles/Zone Border Tile", order = 7)]
public class ZoneBorderTile : Tile {

	public Sprite[] sprites;

	public override void GetTileData(Vector3Int location, ITilemap tilemap, ref TileData tileData) {
		tileData.color = color;
		tileData.transform = transform;
		tileData.gameObject = gameObject;
		tileData.flags = flags;
		tileData.sprite = SelectSprite(location.x, location.y, tilemap);
	}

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

	public Sprite SelectSprite(int x, int y, ITilemap tilemap) {
		// Stays 0 if the mask has no entry, so unlisted patterns use sprites[0].
		int index;

		int[] maskValue = new int[1];
		// Activated by default in order: N, NE, E, SE, S, SW, W, NW
		BitArray BA = new BitArray(new bool[] { false, false, false, false, false, false, false, false });

		// The cell's own zone must be non-null, since GetID is called on it directly.
		string currentID = WorldManager.instance.mapData[x, y].zone.GetID();

		Zone z;

		Vector2Int worldSize = WorldManager.instance.GetWorldSize();

		for (int i = 0; i < 8; i++) {

			// Neighbours outside 0..worldSize are skipped and count as a different zone, so edge
			// cells always get a border on their outer side.
			if ((x + Dictionaries.directions[i, 0] >= 0) && (y + Dictionaries.directions[i, 1] >= 0)
				&& (x + Dictionaries.directions[i, 0] < worldSize.x) && (y + Dictionaries.directions[i, 1] < worldSize.y)
			) {
				z = WorldManager.instance.mapData[x + Dictionaries.directions[i, 0], y + Dictionaries.directions[i, 1]].zone;
				// A neighbour with no zone, or with a different ID, leaves its bit false.
				if (z != null && z.GetID() == currentID) { 
					BA[i] = true;
				}
			}
		}
		// Bit i of the BitArray becomes bit i of the integer. For example, matches at directions
		// 0, 2 and 4 give 1 + 4 + 16 = 21.
		BA.CopyTo(maskValue, 0);

		Dictionaries.ComplexTileMaskKey.TryGetValue(maskValue[0], out index);
		return sprites[index];
	}
}
