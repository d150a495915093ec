/*
 * A world map town tile that picks its season's sprite by which of its six hex neighbours are also
 * town tiles. Rows with odd y use a different neighbour offset table from even rows. The matches
 * form a bitmask, and a shared dictionary maps that mask to a sprite index. Changing a tile
 * refreshes the occupied cells around it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Dictionaries;

[CreateAssetMenu(fileName = "World Map Town Tile", menuName = "Hex Tiles/World Map Town Tile", order = 1)]
public class WorldMapTownTile : Tile {
	public SeasonNameSO activeSeasonSO;

	public Sprite[] springSprite;
	public Sprite[] summerSprite;
	public Sprite[] autumnSprite;
	public Sprite[] winterSprite;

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
		/// <see cref="SeasonName"/>
		SeasonName activeSeason = activeSeasonSO.seasonName;
		// Spring is the default for any season other than Summer, Autumn or Winter.
		Sprite[] activeSprites = springSprite;
		if (activeSeason == SeasonName.Summer) activeSprites = summerSprite;
		else if (activeSeason == SeasonName.Autumn) activeSprites = autumnSprite;
		else if (activeSeason == SeasonName.Winter) activeSprites = winterSprite;

		// Stays 0 if the mask is missing from the dictionary, so unknown patterns show the first
		// sprite.
		int index;

		int[] maskValue = new int[1];
		// Activated by default in order: UL, U, UR, D, DL, DR
		BitArray BA = new BitArray(new bool[] { false, false, false, false, false, false });

		TileBase tile;
		// Offset hex rows have different neighbour offsets. y % 2 is also nonzero for negative odd
		// rows, such as -3, so those use the odd table too.
		int[,] activeNeighbours = Dictionaries.hexDirectionsEven;
		if (y % 2 != 0) {
			activeNeighbours = Dictionaries.hexDirectionsOdd;
		}

		// Check neighbours
		for (int i = 0; i < 6; i++) {

			// Neighbours are looked up on layer 0, whatever the z of the tile being drawn.
			Vector3Int otherPosition = new Vector3Int(x + activeNeighbours[i, 0], y + activeNeighbours[i, 1], 0);
			tile = tilemap.GetTile(otherPosition);
			// Only town tiles and their subclasses count as connected. Other tile types leave the
			// bit false.
			if (tile != null && tile as WorldMapTownTile != null) {
				BA[i] = true;
			}
		}

		// Bit i of the BitArray becomes bit i of the integer. For example, matches at slots 0 and
		// 2 give 1 + 4 = 5.
		BA.CopyTo(maskValue, 0);

		// TryGetValue sets index to 0 when the key is absent.
		Dictionaries.HexTileTownMaskKey.TryGetValue(maskValue[0], out index);
		return activeSprites[index];
	}
}
