/*
 * Holds one AI agent's saved state as public fields only, with no methods, so other code must fill
 * it before saving and read it back after loading. Paired name and value arrays stand in for
 * dictionaries.
 */
using Needs;
using System;
using System.Collections.Generic;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Vector3Int = UnityEngine.Vector3Int;

[Serializable]
public class AIAgentSaveData : ISerializableItem
{
    public bool isOccupyingTargetable;
    public string occupiedTargetableID;
    /// <summary>
    /// Vector3Int is a struct and can never be null, so the separate isOccupyingTargetable flag is
    /// what tells whether this point means anything.
    /// </summary>
    public Vector3Int occupiedTargetableAccessPoint;
    public Vector3Int positionInGrid;
    /// <summary>
    /// Unlike the integer grid cell, this keeps a fractional position, such as 2.5 between two
    /// cells.
    /// </summary>
    public Vector3 transformPosition;
    public bool isShuttingDown;
    public bool resetGoalAndActivitiesTriggered;
    public string[] availableActivityNames;
    public string[] availableActivitiesTypes;
    public AIActivitySaveData[] availableActivitiesData;
    public string[] availableGoalNames;
    public string[] availableGoalsTypes;
    public AIGoalSaveData[] availableGoalsData;
    public string[] NPCAIStatesNames;
    /// <summary>
    /// Nothing in the type keeps this array the same length as NPCAIStatesNames, so readers should
    /// not assume it.
    /// </summary>
    public bool[] NPCAIStatesValues;

    public string currentGoalNameID;
    public int currentGoalZoneID;
    public int currentGoalFamilyID;

    public string lastSuccessfulGoalNameID;
    public int lastSuccessfulGoalZoneID;
    public int lastSuccessfulGoalFamilyID;

    /// <summary>
    /// Current, last successful and last goal each use the same three values: a name, a zone and a
    /// family.
    /// </summary>
    public string lastGoalNameID;
    public int lastGoalZoneID;
    public int lastGoalFamilyID;

    public int[] CAPlan;
    public int CAPlanStep;

    // Target
    public string[] CATargetListIDs;
    public string CATargetID;

    // CostResource
    public int[] CAStepProductionKeys; // Ressource types
    public int[] CAStepProductionValues; // Ressource values
    public int CAExecutionCostResourceTicketID;

    // CostReservedResource
    public int[] CAExecutionCostReservedResourceID; // ResourcesIDs
    public int[] CAExecutionCostReservedResourceAmount; // ResourcesAmounts


    public Vector3Int[] CATargetAccessPointList; // Needed for targets that have multiple acess points

    public bool hasAccessPoint;
    /// <summary>
    /// Vector3Int cannot be null, so hasAccessPoint marks whether this value is set.
    /// </summary>
    public Vector3Int CAAccessPoint;
    public int currentExecutePlanState;

    public List<AgentNeedSaveData> needs;
    public bool hasDebuffs;

    public string draggableID;
    public string secondaryDraggableVisualID;

    public string reservedPartnerID;
    public string reservingPartnerID;
    public string plannedCoopReserverID;

    public float nextPartnerReservedPriority;

    public float bodyTemperature;

    public List<int> planningPlan;

    public uint reservedGoalTimestamp;

    public AIAgentFightingSaveData agentFightingSaveData;
}
