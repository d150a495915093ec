/*
 * Serializable holder for the public celebration manager's saved values; it has fields only and no
 * logic.
 */
using System.Collections.Generic;
using UnityEngine;
using OdinSerializer;

[System.Serializable]
public class PublicCelebrationManagerSaveData : ISerializableItem
{
    public int selectedPeasantCelebrationZone;
    public int daysUntilNextCelebration;
    public List<int> publicCelebrationBar;
    public int selectedInnOrganization;
    public uint lastPublicCelebrationDayIndex;
}
