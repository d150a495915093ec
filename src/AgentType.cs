/*
 * Agent kinds; Undefined is 0, so an unset field reads as Undefined.
 */
using UnityEngine;

public enum AgentType
{
    Undefined = 0,
    
    NPC = 1,
    Animal = 2
}
