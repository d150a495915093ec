/*
 * Holds the members of one level of the opposition hierarchy and that level's cap. Level 1 allows
 * one member, the last OppositionLevelName value is unlimited, and every other level grows from
 * the previous level's cap.
 */
using System.Collections.Generic;
using UnityEngine;

public class OppositionHierarchyLevel
{
    public List<ActiveNPC> levelMembers;
    public int maxMembers;

    public OppositionHierarchyLevel(int previousMax, int level)
    {
        if (level == 1)
        {
            maxMembers = 1;
        }
        else if (level == System.Enum.GetValues(typeof(OppositionLevelName)).Length - 1)
        {
            maxMembers = int.MaxValue;
        }
        else
        {
            // For example, a previous cap of 1 gives ceil(1.5) + 1 = 3, and a cap of 3 then gives
            // ceil(4.5) + 1 = 6.
            maxMembers = Mathf.CeilToInt(previousMax * 1.5f) + 1;
        }

        levelMembers = new();
    }

    public void ClearMembers()
    {
        levelMembers.Clear();
    }
}
