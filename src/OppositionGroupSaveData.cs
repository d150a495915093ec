/*
 * Serializable state of one opposition group: its type, leader and members stored as integers,
 * discovery levels, stage progress, and activity and planning flags.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class OppositionGroupSaveData : ISerializableItem
{
    public int oppositionGroupType;
    public int highestDiscoveredLevel;
    public int discoveryProgressionLevel;
    public int oppositionLeader;
    public List<int> oppositionMembers;
    public int oppositionStage;
    public int notifiedOppositionStage;
    public bool isOppositionTriggerDay;
    public bool isOppositionActive;
    public int membersOnOppositionActiveStart;
    public bool shouldPlanForOpposition;
}
