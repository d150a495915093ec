/*
 * Save record holding integer lists for scene and chair structures, plus recent actors and
 * visitors as separate NPC and zone lists.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TheatreManagerSaveData : ISerializableItem
{
    public List<int> sceneStructures;
    public List<int> chairStructuers;

    public List<int> recentActorsInZoneNPC;
    public List<int> recentActorsInZoneZone;

    public List<int> recentVisitorsInZoneNPC;
    public List<int> recentVisitorsInZoneZone;
}
