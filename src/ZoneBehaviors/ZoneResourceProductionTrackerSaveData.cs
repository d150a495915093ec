/*
 * Holds a resource production tracker's state in a form Unity's JsonUtility can write and read.
 * The zone behaviors produce it by casting the tracker's Serialize result, then pass it back to
 * the tracker's LoadSaveData and BindSaveData. All fields are public arrays or Lists, because
 * JsonUtility serializes those but not dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ZoneBehaviors
{
    [Serializable]
    public class ZoneResourceProductionTrackerSaveData : ISerializableItem
    {
        // production priorities
        public int[] productionKeys;
        public int[] productionPriorities;

        // stockpile production
        public int[] productionAmount;

        // current taxed resources
        public int[] currentTaxedID;
        public int[] currentTaxedAmount;

        // untaxed resources
        public int[] untaxedDailyAmount;
        public int[] producedDailyAmount;

        // portion tax and portion tax consumed lists
        public float[] portionTaxedAmount;
        public float[] portionClergyTaxedAmount;
        public int[] portionTaxConsumedID;
        public float[] portionTaxConsumedAmount;
        /// <summary>
        /// These two fields are List&lt;T&gt; rather than arrays, and JsonUtility writes both as
        /// JSON arrays.
        /// </summary>
        public List<int> portionClergyTaxConsumedID;
        public List<float> portionClergyTaxConsumedAmount;

        // stocking data
        public float[] stockingAmountMultiplier;
        public int[] stockingAmountLimit;

        // allow consumption 
        public bool[] allowConsumeTaxedForProduction;
    }
}
