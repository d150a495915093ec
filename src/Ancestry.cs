/*
 * Records how closely related an individual is to its ancestors and compares two such records for
 * shared lineage. Each parent is stored with closeness 3, and each inherited ancestor loses 1 per
 * generation until it reaches 0 and is dropped, so great-grandparents are the deepest kept.
 * GetClosestAncestorValue finds the closest shared link, treating each individual itself as
 * closeness 4. Serialize flattens the dictionary into parallel arrays, and LoadSaveData restores
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AncestrySaveData : ISerializableItem
{
    /// <summary>
    /// ID of the individual this ancestry belongs to, not of an ancestor.
    /// </summary>
    public int id;
    /// <summary>
    /// When false, ids and values are left unallocated and loading skips them.
    /// </summary>
    public bool hasAncestors;
    public int[] ids;
    public int[] values;
}

public class Ancestry : ISerializable
{
    /// <summary>
    /// Ancestor ID mapped to closeness: 3 for a parent, 2 for a grandparent and 1 for a
    /// great-grandparent.
    /// </summary>
    private Dictionary<int, int> ancestors;
    private int id;
    public Ancestry(Ancestry ancestorA, Ancestry ancestorB, int selfID)
    {
        this.id = selfID;
        this.ancestors = new Dictionary<int, int>();
        if (ancestorA != null)
        {
            foreach (KeyValuePair<int, int> item in ancestorA.ancestors)
            {
                // For example, a parent's grandparent at 2 becomes 1 here, and a parent's
                // great-grandparent at 1 becomes 0 and is not added.
                int value = item.Value - 1;
                if (value > 0)
                {
                    TryAddAncestor(item.Key, value);
                }
            }
        }
        if (ancestorB != null)
        {
            foreach (KeyValuePair<int, int> item in ancestorB.ancestors)
            {
                int value = item.Value - 1;
                if (value > 0)
                {
                    TryAddAncestor(item.Key, value);
                }
            }
        }
        // Parents are added last at 3, and TryAddAncestor keeps the higher value, so a parent that
        // was also inherited at a lower value is raised to 3.
        if (ancestorA != null)
        {
            TryAddAncestor(ancestorA.id, 3);
        }
        if (ancestorB != null)
        {
            TryAddAncestor(ancestorB.id, 3);
        }
    }

    /// <summary>
    /// Keeps the largest value per ancestor; the same ancestor reached at 1 through one parent and
    /// 2 through the other ends at 2.
    /// </summary>
    private void TryAddAncestor(int id, int value)
    {
        if (ancestors.TryGetValue(id, out int val))
        {
            if (value > val)
            {
                ancestors[id] = value;
            }
        }
        else
        {
            ancestors.Add(id, value);
        }
    }

    /// <summary>
    /// Returns (value here, value in other) for the link whose larger side is highest, or (0, 0)
    /// when nothing is shared; on ties the first found in dictionary order wins.
    /// </summary>
    public (int, int) GetClosestAncestorValue(Ancestry otherAncestry)
    {
        int closestValue = 0;

        (int, int) returnVal = (0, 0);
        foreach (KeyValuePair<int, int> item in ancestors)
        {
            if (otherAncestry.ancestors.TryGetValue(item.Key, out int otherVal))
            {
                int comparedVal = Mathf.Max(item.Value, otherVal);
                if (comparedVal > closestValue)
                {
                    closestValue = comparedVal;
                    returnVal = (item.Value, otherVal);
                }
            }
        }
        
        // The other individual descends from this one, and this side counts as 4; if the other is
        // a child, (4, 3) beats any shared ancestor, which can reach at most 3.
        if (otherAncestry.ancestors.TryGetValue(id, out int selfVal))
        {
            int comparedVal = Mathf.Max(4, selfVal);
            if (comparedVal > closestValue)
            {
                closestValue = comparedVal;
                returnVal = (4, selfVal);
            }
        }
        
        // The reverse case: this individual descends from the other, so the pair is returned as
        // (stored value, 4).
        if (ancestors.TryGetValue(otherAncestry.id, out int otherID))
        {
            int comparedVal = Mathf.Max(4, otherID);
            if (comparedVal > closestValue)
            {
                closestValue = comparedVal;
                returnVal = (otherID, 4);
            }
        }
        return returnVal;
    }

    public bool HasCommonAncestry(BaseNPC npc)
    {
        (int, int) comparedVals = GetClosestAncestorValue(npc.ancestry);
        // Stored values are always above 0, so any match gives a nonzero pair.
        return comparedVals.Item1 != 0 || comparedVals.Item2 != 0;
    }
    
    public ISerializableItem Serialize()
    {
        AncestrySaveData saveData = new AncestrySaveData();
        saveData.id = this.id;
        if (ancestors.Count > 0)
        {
            saveData.hasAncestors = true;
            saveData.ids = new int[ancestors.Count];
            saveData.values = new int[ancestors.Count];
            int i = 0;
            // ids[i] and values[i] hold the same entry.
            foreach (KeyValuePair<int, int> item in ancestors)
            {
                saveData.ids[i] = item.Key;
                saveData.values[i] = item.Value;
                i++;
            }
        }
        else
        {
            saveData.hasAncestors = false;
        }
        return saveData;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        AncestrySaveData castSaveData = (AncestrySaveData)saveData;
        id = castSaveData.id;
        if (castSaveData.hasAncestors)
        {
            for (int i = 0; i < castSaveData.ids.Length; i++)
            {
                // Entries are added to the dictionary the constructor created, so an ID already
                // present makes Add throw.
                ancestors.Add(castSaveData.ids[i], castSaveData.values[i]);
            }
        }
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
}
