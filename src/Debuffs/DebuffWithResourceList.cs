/*
 * A debuff holding a list of resource and amount pairs, saved as two parallel int lists in JSON
 * and rebuilt from them on load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Debuffs
{
    public class DebuffWithResourceList<T> : Debuff<T> where T : Enum
    {
        public DebuffWithResourceList(int inDebuffType, bool isInfinite, uint durationMinutes, DebuffDefinition baseDebuffDefinition ) : base(inDebuffType, isInfinite, durationMinutes, baseDebuffDefinition) { }

        protected override string OnSerialize()
        {
            var outSaveData = new DebuffWithResourceListSaveData();

            outSaveData.resourceName = new List<int>();
            outSaveData.amount = new List<int>();

            // Entry i of both lists describes the same pair, with the resource enum stored as its
            // int value.
            foreach (var resourceCost in resourceList)
            {
                outSaveData.resourceName.Add((int)resourceCost.first);
                outSaveData.amount.Add(resourceCost.second);
            }

            return JsonUtility.ToJson(outSaveData);
        }

        protected override void OnLoadSaveData(string jsonSaveData)
        {
            if (jsonSaveData == null)
            {
                return;
            }

            var saveData = JsonUtility.FromJson<DebuffWithResourceListSaveData>(jsonSaveData);

            if (saveData == null)
            {
                return;
            }

            // A missing resourceName list leaves resourceList unchanged. Otherwise amount is read
            // at the same index, and the loaded pairs are appended to any pairs already present.
            if (saveData.resourceName != null)
            {
                for (int i = 0; i < saveData.resourceName.Count; i++)
                {
                    resourceList.Add(new ResourceCostTuple((ResourceName)saveData.resourceName[i], saveData.amount[i]));
                }
            }
        }

        /// <summary>
        /// Starts empty for every new debuff.
        /// </summary>
        public List<ResourceCostTuple> resourceList = new List<ResourceCostTuple>();
    }

    [Serializable]
    public class DebuffWithResourceListSaveData : ISerializableItem
    {
        public List<int> resourceName;
        public List<int> amount;
    }
}
