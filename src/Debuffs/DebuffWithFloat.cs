/*
 * A Debuff that carries one extra float, initialised from FloatDebuffDefinition.defaultValue and
 * stored as JSON through the base class's jsonSaveData hooks.
 */
using System;
using UnityEngine;

namespace Debuffs
{
    [System.Serializable]
    public class DebuffWithFloatSaveData : ISerializableItem
    {
        public float value;
    }

    public class DebuffWithFloat<T> : Debuff<T> where T: Enum
    {
        /// <summary>
        /// The constructor seeds this from the definition, and a load overwrites it only when saved
        /// JSON is present.
        /// </summary>
        public float value; // debuff related value e.g. heat generation rate boosted

        public DebuffWithFloat(int inDebuffType, bool isInfinite, uint durationMinutes,
            FloatDebuffDefinition baseDebuffDefinition) : base(inDebuffType, isInfinite, durationMinutes, baseDebuffDefinition)
        {
            value = baseDebuffDefinition.defaultValue;
        }

        protected override string OnSerialize()
        {
            return JsonUtility.ToJson(new DebuffWithFloatSaveData
            {
                value = this.value
            });
        }

        protected override void OnLoadSaveData(string jsonSaveData)
        {
            // A null string, as a plain Debuff saves, keeps the definition's default value.
            if (jsonSaveData == null)
                return;
            DebuffWithFloatSaveData debuffWithFloatSaveData = JsonUtility.FromJson<DebuffWithFloatSaveData>(jsonSaveData);
            if (debuffWithFloatSaveData == null)
                return;
            this.value = debuffWithFloatSaveData.value;
        }
    }
}
