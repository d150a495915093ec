using UnityEngine;

namespace Achievements
{
    /// <summary>
    /// Data asset describing one achievement stat: its API name, the kind of value it holds and
    /// when it is stored. An Average stat is the ratio of two Float stats named here.
    /// </summary>
    [CreateAssetMenu(fileName = "StatDefinition", menuName = "Definitions/Achievements/Stat")]
    public class StatDefinition : ScriptableObject
    {
        public enum StatType
        {
            Int,
            Float,
            Average
        }

        public StatAPIName statAPIName;
        public StatType statType;
        /// <summary>
        /// Only uploaded stats are written to and read from the stored stats.
        /// </summary>
        public bool isUploaded = true;
        /// <summary>
        /// A change of this stat asks the module to store the stats right away.
        /// </summary>
        public bool uploadWhenUpdated;
        /// <summary>
        /// Most stats are locked while the main menu is shown.
        /// </summary>
        public bool allowChangeInMainMenu;

        [ConditionalField(nameof(statType), false, StatType.Average)]
        public StatAPIName nominatorStatAPIName;
        [ConditionalField(nameof(statType), false, StatType.Average)]
        public StatAPIName denominatorStatAPIName;
    }
}
