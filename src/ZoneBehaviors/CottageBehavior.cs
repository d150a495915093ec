/*
 * Defines a cottage zone behavior that has no goals, no production tracker and an empty save-data
 * type. Saving writes an empty JSON object. Loading and binding parse the JSON into
 * CottageBehaviorSaveData and then discard the result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    [System.Serializable]
    public class CottageBehaviorSaveData : ISerializableItem
    {

    }

    public class CottageBehavior : ZoneBehavior
    {

        public CottageBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new List<AIGoal>()
            {

            };
        }

        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }

        protected override string SerializeSpecific()
        {
            // CottageBehaviorSaveData has no fields, so JsonUtility writes "{}".
            return JsonUtility.ToJson(new CottageBehaviorSaveData());
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            // The parsed object is discarded, so loading restores no state.
            _ = JsonUtility.FromJson<CottageBehaviorSaveData>(jsonData);
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            _ = JsonUtility.FromJson<CottageBehaviorSaveData>(jsonData);
        }
    }
}
