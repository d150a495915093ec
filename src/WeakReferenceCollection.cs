/*
 * Maps NPCs to relationship data while holding each NPC only through a weak reference, so entries
 * here do not keep NPCs alive. Entries whose NPC has been collected are removed whenever
 * GetDictionary runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class WeakReferenceCollection
{
    public class WeakReferenceDataPair
    {
        public WeakReference<BaseNPC> weakReference;
        public PersonalRelationship data;
    }

    private List<WeakReferenceDataPair> weakReferenceDataPairs;

    public WeakReferenceCollection()
    {
        weakReferenceDataPairs = new List<WeakReferenceDataPair>();
    }

    /// <summary>
    /// Removes entries whose key comes back null while it builds the dictionary; the --i step keeps
    /// the next entry from being skipped. Add does not check for duplicates, so an NPC added twice
    /// makes Dictionary.Add throw here.
    /// </summary>
    public Dictionary<BaseNPC, PersonalRelationship> GetDictionary()
    {
        Dictionary<BaseNPC, PersonalRelationship> outputDictionary = new Dictionary<BaseNPC, PersonalRelationship>(weakReferenceDataPairs.Count);

        for(int i = 0; i < weakReferenceDataPairs.Count; ++i)
        {
            BaseNPC key = weakReferenceDataPairs[i].weakReference.GetReferenceValue();

            if (key != null)
                outputDictionary.Add(key, weakReferenceDataPairs[i].data);
            else
            {
                weakReferenceDataPairs.RemoveAt(i);
                --i;
            }
        }

        return outputDictionary;
    }

    public void Add(BaseNPC inKey, PersonalRelationship inValue)
    {
        weakReferenceDataPairs.Add(new WeakReferenceDataPair()
        {
            weakReference = new WeakReference<BaseNPC>(inKey),
            data = inValue
        });
    }

    /// <summary>
    /// Removes only the first entry whose key matches inKey.
    /// </summary>
    public void Remove(BaseNPC inKey)
    {
        for (int i = 0; i < weakReferenceDataPairs.Count; ++i)
        {
            if (weakReferenceDataPairs[i].weakReference.GetReferenceValue() == inKey)
            {
                weakReferenceDataPairs.RemoveAt(i);
                --i;
                break;
            }
        }
    }
}
