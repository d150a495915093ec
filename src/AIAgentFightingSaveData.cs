/*
 * Serializable snapshot of one agent's fighting state: the current target and the agents focused
 * on it, health and knockdown state, the fighting state machine's current state with per-state
 * save data, and the timestamps that bound combat and fleeing.
 */
using System.Collections.Generic;

[System.Serializable]
public class AIAgentFightingSaveData
{
    public bool penalizeNextAttack;
    public bool intentionToKillFightingTarget;

    public string fightingTargetID;
    /// <summary>
    /// Other agents are held as string IDs rather than references so that the lists can be
    /// serialized.
    /// </summary>
    public List<string> focusedUsFightersIDs;

    // remember if it is fainted (knocked-down)
    public bool isFainted;
    public int lastDamageTypeID;

    public float maxHP;
    public float HP;
    public bool immobilized;
    public bool isMovingToFightingTargetMeetup;

    // fighting state machine
    public string currentFightingState;
    public List<string> availableFightingStatesIDs;
    public List<FightingStateBaseSaveData> availableFightingStatesSaveData;
    public int combatState;

    public uint startedCombatTimestamp;
    public uint stopFightingTimestamp;

    public uint stopFleeTimestamp;
    public uint startFleeingTimestamp;

    public List<string> fleeWorthyNearbyAgentsIDs;
    public List<string> fightWorthyNearbyAgentsIDs;
}
