/*
 * A world map terrain tile whose sprite follows the current season, read from a shared season
 * asset. It shows either the first sprite of that season's array or one picked by its coordinates.
 * Any change to it also refreshes the occupied cells next to it.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using static Dictionaries;

[CreateAssetMenu(fileName = "World Map Terrain Tile", menuName = "Hex Tiles/World Map Terrain Tile", order = 1)]
public class WorldMapTerrainTile : Tile {
	public SeasonNameSO activeSeasonSO;
	
	public bool coordinatePattern;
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
		// Walks the 3×3 block centred on this cell on the same layer and refreshes each occupied
		// cell.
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
		// Spring is the default whenever the season is not Summer, Autumn or Winter.
		Sprite[] activeSprites = springSprite;
		if (activeSeason == SeasonName.Summer) activeSprites = summerSprite;
		else if (activeSeason == SeasonName.Autumn) activeSprites = autumnSprite;
		else if (activeSeason == SeasonName.Winter) activeSprites = winterSprite;
		// An empty array for the active season fails on both branches: the modulo divides by zero,
		// and index 0 does not exist.
		int Length = activeSprites.Length;

		if (coordinatePattern) {
			// Abs guards against C#'s signed %, which can return negative values. With Length 4,
			// x=6 and y=3 give (2+3)%4 = 1. With x=-1 and y=0, the result is -1, which Abs makes
			// 1.
			return activeSprites[Mathf.Abs(((x % Length) + (y % Length)) % Length)];
		}
		else {
			return activeSprites[0];
		}
	}
}
