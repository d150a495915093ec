/*
 * Personality kinds: aggressive, anxious, chaotic, friendly and loving.
 */
using UnityEngine;
public enum NPCPersonalityType
{
    Aggressive, Anxious, Chaotic, Friendly, Loving,
}
