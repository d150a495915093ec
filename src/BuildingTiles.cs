/*
 * Holds a building's border and inner tile positions and tints those cells on both the walls and
 * floors tilemaps of the shared BuildManager instance. HighlightTilesOn paints every listed cell
 * red on both maps, and HighlightTilesOff paints the same cells white, so calling Off after On
 * with unchanged lists resets exactly the cells that were tinted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;

public class BuildingTiles {
    /// <summary>
    /// Positions on wallmap
    /// </summary>
    public List<Vector3Int> borderTiles;
    /// <summary>
    /// Positions on floormap
    /// </summary>
    public List<Vector3Int> innerTiles;

    public BuildingTiles(List<Vector3Int> borderTiles, List<Vector3Int> innerTiles) {
        this.borderTiles = borderTiles;
        this.innerTiles = innerTiles;
    }

    /// <summary>
    /// Both lists are applied to both tilemaps regardless of which map a position came from, and z
    /// is forced to 0, so every position tints the cell at layer 0.
    /// </summary>
    public void HighlightTilesOn() {
        foreach (var borderTile in borderTiles) {
            BuildManager.instance.wallsTilemap.SetColor(new Vector3Int(borderTile.x, borderTile.y, 0), new Color(255, 0, 0));
            BuildManager.instance.floorsTilemap.SetColor(new Vector3Int(borderTile.x, borderTile.y, 0), new Color(255, 0, 0));
        }
        foreach (var innerTile in innerTiles) {
            BuildManager.instance.wallsTilemap.SetColor(new Vector3Int(innerTile.x, innerTile.y, 0), new Color(255, 0, 0));
            BuildManager.instance.floorsTilemap.SetColor(new Vector3Int(innerTile.x, innerTile.y, 0), new Color(255, 0, 0));
        }
    }

    /// <summary>
    /// Writes white back to every cell that HighlightTilesOn tinted, using the same loops and the
    /// same z of 0.
    /// </summary>
    public void HighlightTilesOff() {
        foreach (var borderTile in borderTiles) {
            BuildManager.instance.wallsTilemap.SetColor(new Vector3Int(borderTile.x, borderTile.y, 0), new Color(255, 255, 255));
            BuildManager.instance.floorsTilemap.SetColor(new Vector3Int(borderTile.x, borderTile.y, 0), new Color(255, 255, 255));
        }
        foreach (var innerTile in innerTiles) {
            BuildManager.instance.wallsTilemap.SetColor(new Vector3Int(innerTile.x, innerTile.y, 0), new Color(255, 255, 255));
            BuildManager.instance.floorsTilemap.SetColor(new Vector3Int(innerTile.x, innerTile.y, 0), new Color(255, 255, 255));
        }
    }
}
