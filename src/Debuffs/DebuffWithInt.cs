/*
 * A debuff carrying one int value that starts at its definition's defaultValue; this value is the
 * only extra data written to and read from the save JSON.
 */
using System;
using UnityEngine;

namespace Debuffs
{
    public class DebuffWithInt<T> : Debuff<T> where T : Enum
    {
        public DebuffWithInt(int inDebuffType, bool isInfinite, uint durationMinutes, IntDebuffDefinition baseDebuffDefinition ) : base(inDebuffType, isInfinite, durationMinutes, baseDebuffDefinition)
        {
            value = baseDebuffDefinition.defaultValue;
        }

        protected override string OnSerialize()
        {
            return JsonUtility.ToJson(new DebuffWithIntSaveData{value = value});
        }

        protected override void OnLoadSaveData(string jsonSaveData)
        {
            // Missing or unparsable save data keeps the default set by the constructor.
            if (jsonSaveData == null)
            {
                return;
            }

            var saveData = JsonUtility.FromJson<DebuffWithIntSaveData>(jsonSaveData);

            if (saveData == null)
            {
                return;
            }

            value = saveData.value;
        }

        public int value;
    }

    [Serializable]
    public class DebuffWithIntSaveData : ISerializableItem
    {
        public int value;
    }
}
