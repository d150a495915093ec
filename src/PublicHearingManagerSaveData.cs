/*
 * Holds the public hearing manager's saved state as plain integer lists for the chairs, thrones,
 * speaking tables, councilor chairs and presenters. It also holds NPC lists and encounter save
 * records for unresolved and delayed encounters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PublicHearingManagerSaveData : ISerializableItem
{
    public List<int> publicHearingChairs;
    public List<int> publicHearingThrones;
    public List<int> publicHearingSpeakingTables;
    public List<int> publicHearingCouncilorChairs;
    public List<int> presenters;
    public List<int> unresolvedEncountersNPCs;
    public List<PublicHearingEncounterSaveData> unresolvedEncountersData;
    public List<int> delayedEncountersNPCs;
    public List<PublicHearingEncounterSaveData> delayedEncountersData;
}
