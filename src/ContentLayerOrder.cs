/*
 * Explicit ranks from 0 to 30 without gaps. Blank lines group them into floor and walls, ground
 * content, blueprints and objects, effects, overlays, roof, weather and zones, and erase markers.
 * Because the values are explicit, inserting a member means renumbering every member after it.
 */
using UnityEngine;

public enum ContentLayerOrder
{
    Floor = 0,
    Wall = 1,
    WallCrack = 2,

    BlueprintFloor = 3,
    GroundShadow = 4,
    GroundObjects = 5,
    GroundCrop = 6,
    Corpses = 7,

    TrashpileShadows = 8,
    Trashpiles = 9,
    BlueprintWall = 10,
    BlueprintObjects = 11,

    ObjectsAndNPCShadows = 12,
    ObjectsAndNPC = 13,
    BlueprintDecorations = 14,

    Effects = 15,

    Overlay = 16,
    NPCOverheadUI = 17,
    NPCOverheadUIIcon = 18,

    RoofShadows = 19,
    BlueprintRoof = 20,
    RoofWalls = 21,
    RoofTop = 22,

    Weather = 23,
    Zone = 24,
    VisualizationOverlay = 25,

    EraseMarkers = 26,
    EraseMarkersFloor = 27,
    EraseMarkersWall = 28,
    EraseMarkersObjects = 29,
    EraseMarkersDecorations = 30
}
