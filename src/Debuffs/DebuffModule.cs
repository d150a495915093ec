/*
 * Per-owner store of the active debuffs of one enum type T, grouped by type value in debuffDict.
 * debuffMask ORs together the values of every type present, so HasDebuff is a single bit test.
 * AddDebuff starts a new group, merges into a non-stacking group, or appends a stack. OnMinuteTick
 * drops expired instances and empty groups, and the two remove methods take instances out by
 * position or by reference. Adding or removing a group updates the mask and fires the typed
 * events, and changes to the set fire onDebuffAddedOrRemoved. Saving flattens all instances into
 * one list, and loading rebuilds them through DebuffManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;

namespace Debuffs
{
    [System.Serializable]
    public class DebuffModuleSaveData : ISerializableItem
    {
        public List<DebuffSaveData> debuffs;
    }

    public class DebuffModule<T> : ISerializable where T : System.Enum
    {
        /// <summary>
        /// Carries the owner and the type value. It is raised when a type gains its first instance
        /// or loses its last.
        /// </summary>
        public class OnDebuffChangeEvent : UnityEvent<IDebuffModuleOwner<T>, T>
        {
        }

        /// <summary>
        /// A key stays only while its list is non-empty, and the mask bits follow the keys.
        /// </summary>
        private Dictionary<T, List<Debuff<T>>> debuffDict = new Dictionary<T, List<Debuff<T>>>();

        private int debuffMask = 0;
        /// <summary>
        /// Not raised when a non-stacking arrival only merges into an existing instance.
        /// </summary>
        public UnityEvent onDebuffAddedOrRemoved;
        public OnDebuffChangeEvent onDebuffTypeAdded;
        public OnDebuffChangeEvent onDebuffTypeRemoved;

        private IDebuffModuleOwner<T> ownerTarget;

        public DebuffModule(IDebuffModuleOwner<T> ownerTarget)
        {
            this.ownerTarget = ownerTarget;
            onDebuffAddedOrRemoved = new UnityEvent();
            onDebuffTypeAdded = new OnDebuffChangeEvent();
            onDebuffTypeRemoved = new OnDebuffChangeEvent();
        }

        public IDebuffModuleOwner<T> GetOWnerTarget()
        {
            return ownerTarget;
        }

        #region Serialization

        public ISerializableItem Serialize()
        {
            DebuffModuleSaveData debuffModuleSaveData = new DebuffModuleSaveData();
            debuffModuleSaveData.debuffs = new List<DebuffSaveData>();
            // Order follows dictionary enumeration, and every instance of every type is written
            // out.
            foreach (KeyValuePair<T, List<Debuff<T>>> pair in debuffDict)
            {
                foreach (Debuff<T> debuff in pair.Value)
                {
                    debuffModuleSaveData.debuffs.Add((DebuffSaveData) debuff.Serialize());
                }
            }

            return debuffModuleSaveData;
        }

        /// <summary>
        /// Adds to whatever the module already holds without clearing it, fires no events, and does
        /// not re-check stack limits. Entries that restore as null, such as unknown or obsolete
        /// types, are skipped.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            if (saveData == null)
                yield break;
            DebuffModuleSaveData debuffModuleSaveData = (DebuffModuleSaveData) saveData;
            if (debuffModuleSaveData != null && debuffModuleSaveData.debuffs != null)
            {
                foreach (DebuffSaveData debuffSaveData in debuffModuleSaveData.debuffs)
                {
                    Debuff<T> debuff = DebuffManager.instance.RestoreDebuff<T>(debuffSaveData);
                    if (debuff != null)
                    {
                        T debuffType = (T)(object) debuff.debuffType;
                        if (!debuffDict.ContainsKey(debuffType))
                        {
                            debuffDict.Add(debuffType, new List<Debuff<T>>());
                            // The saved int equals debuff.debuffType, because RestoreDebuff loads
                            // the type from this same save entry.
                            debuffMask |= debuffSaveData.debuffType;
                        }

                        debuffDict[debuffType].Add(debuff);
                    }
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

        #endregion

        public void OnMinuteTick()
        {
            List<T> debuffsToRemove = new List<T>();
            foreach (KeyValuePair<T, List<Debuff<T>>> pair in debuffDict)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    // Reads the world time separately for each instance.
                    if (pair.Value[i].ShouldRemoveOnMinuteTick(GameManager.instance.GetWorldTime()))
                    {
                        pair.Value.RemoveAt(i);
                        // Steps back so the element that shifted into slot i is checked too.
                        i--;
                    }
                }

                if (pair.Value.Count == 0)
                {
                    debuffsToRemove.Add(pair.Key);
                }
            }

            // Keys are removed after the foreach because a Dictionary cannot be modified while it
            // is being enumerated.
            for (int i = 0; i < debuffsToRemove.Count; i++)
            {
                debuffDict.Remove(debuffsToRemove[i]);
                debuffMask &= ~((int) (object) debuffsToRemove[i]);
                onDebuffTypeRemoved.Invoke(ownerTarget, debuffsToRemove[i]);
            }

            // One aggregate event per tick, however many types expired.
            if (debuffsToRemove.Count > 0)
            {
                onDebuffAddedOrRemoved.Invoke();
            }
        }

        /// <summary>
        /// Returns true only when a new group or a new stack is added. A non-stacking merge, an
        /// infinite non-stacking arrival, or a full stack returns false.
        /// </summary>
        public bool AddDebuff(Debuff<T> newDebuff)
        {
            uint t = GameManager.instance.GetWorldTime();
            T debuffType = (T)(object) newDebuff.debuffType;
            List<Debuff<T>> debuffs = null;

            // add new debuff
            if (!debuffDict.TryGetValue(debuffType, out debuffs))
            {
                debuffDict.Add(debuffType, new List<Debuff<T>>());
                debuffMask |= newDebuff.debuffType;

                debuffDict[debuffType].Add(newDebuff);
                onDebuffTypeAdded.Invoke(ownerTarget, debuffType);
                onDebuffAddedOrRemoved.Invoke();
                return true;
            }

            // combine with existing debuff
            if (!newDebuff.baseDebuffDefinition.stacking)
            {
                // A non-stacking group only ever holds its first instance, so the merge goes
                // there.
                Debuff<T> existingDebuff = debuffs[0];
                existingDebuff.CombineNonStackDebuff(newDebuff);
                // The multiplier merge above has already happened, even when this branch returns
                // false for an infinite arrival.
                if (!newDebuff.IsInfinite())
                {
                    if (newDebuff.baseDebuffDefinition.nonStackingTimeAdditive)
                    {
                        // Adds the newcomer's remaining time. For example, an existing end at
                        // t+100 plus a newcomer ending at t+50 gives t+150, whereas refresh would
                        // keep max(t+100, t+50) = t+100.
                        existingDebuff.endTimeSeconds += (newDebuff.endTimeSeconds - t);
                    }
                    else if (newDebuff.baseDebuffDefinition.nonStackingRefreshTime)
                    {
                        existingDebuff.endTimeSeconds =
                            System.Math.Max(existingDebuff.endTimeSeconds, newDebuff.endTimeSeconds);
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (!newDebuff.baseDebuffDefinition.hasMaxStacks ||
                     debuffDict[debuffType].Count < newDebuff.baseDebuffDefinition.maxStacks)
            {
                debuffDict[debuffType].Add(newDebuff);
                onDebuffAddedOrRemoved.Invoke();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the most recently added instance of the type, and does nothing if the type is
        /// absent.
        /// </summary>
        public void RemovePresistentDebuff(T type)
        {
            if (debuffDict.TryGetValue(type, out var debuffs))
            {
                debuffs.RemoveAt(debuffs.Count - 1);
                if (debuffs.Count == 0)
                {
                    debuffDict.Remove(type);
                    debuffMask &= ~((int) (object) type);
                    onDebuffTypeRemoved.Invoke(ownerTarget, type);
                }

                onDebuffAddedOrRemoved.Invoke();
            }
        }

        /// <summary>
        /// Removes the given instance by reference. onDebuffAddedOrRemoved fires whenever the type
        /// has a group, even if this instance was not in it.
        /// </summary>
        public void RemoveDebuff(Debuff<T> debuff)
        {
            T type = (T) (object) debuff.debuffType;
            if (debuffDict.TryGetValue(type, out var debuffs))
            {
                debuffs.Remove(debuff);
                if (debuffs.Count == 0)
                {
                    debuffDict.Remove(type);
                    debuffMask &= ~debuff.debuffType;
                    onDebuffTypeRemoved.Invoke(ownerTarget, type);
                }

                onDebuffAddedOrRemoved.Invoke();
            }
        }

        public bool HasDebuff(T agentDebuffType)
        {
            // True when the value shares any bit with the mask, so a type whose value is 0 always
            // reports false.
            return (debuffMask & ((int) (object) agentDebuffType)) != 0;
        }

        public Dictionary<T, List<Debuff<T>>> GetDebuffDict()
        {
            // Returns the live dictionary rather than a copy.
            return this.debuffDict;
        }

        /// <summary>
        /// Builds a header with the type name, then one line per type in the form "Key Nx | M:mood
        /// | H:happiness". The sums use two decimals in en-US format, so two stacks of -0.10 mood
        /// show "M:-0.20". With no debuffs, the text ends with "No Debuffs Active".
        /// </summary>
        public string GetDebuffText()
        {
            bool atLeastOneHasDebuff = false;
            string text = typeof(T).ToString() + "\r\n";

            if (debuffDict.Count > 0)
            {
                foreach (KeyValuePair<T, List<Debuff<T>>> pair in debuffDict)
                {
                    if (pair.Value.Count > 0)
                    {
                        atLeastOneHasDebuff = true;

                        float happinessChange = 0;
                        float moodChange = 0;

                        foreach (Debuff<T> debuff in pair.Value)
                        {
                            happinessChange += debuff.GetHappinessChange();
                            moodChange += debuff.GetMoodChange();
                        }

                        text += pair.Key + " " + pair.Value.Count + "x" + " | " + "M:" + moodChange.ToString("F2",
                                    CultureInfo.CreateSpecificCulture("en-US")) + " | " + "H:" +
                                happinessChange.ToString("F2", CultureInfo.CreateSpecificCulture("en-US")) + "\r\n";
                    }
                }
            }

            if (atLeastOneHasDebuff)
            {
                return text;
            }

            return text + "No Debuffs Active";
        }
    }
}
