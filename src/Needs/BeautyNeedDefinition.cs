/*
 * Holds beauty-need tuning as an asset created from the Needs menu: a regeneration time, a
 * sensitivity curve, beauty ranges and rating bounds per class.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(BeautyNeedDefinition), menuName = "Needs/" + nameof(BeautyNeedDefinition))]
    public class BeautyNeedDefinition : AgentNeedDefinition
    {
        [Header("Specific")]
        public DurationPercentage moodBufferRegenTime;
        public AnimationCurve sensitivityImpactGraph;
        [MReadOnly]
        public Vector2Int regularsBeautyRange;
        [MReadOnly]
        public Vector2Int higherStandardBeautyRange;
        [MReadOnly]
        public Vector2Int minMaxBeautyRange;
        public BeautyRating peasantMinRating;
        public BeautyRating peasantMaxRating;
        public BeautyRating artisanMinRating;
        public BeautyRating artisanMaxRating;
        public float beautyValueSensitivityRange;

        /// <summary>
        /// The override has an empty body and does not call the base version, so nothing here is
        /// checked when the asset is validated.
        /// </summary>
        protected override void OnValidate()
        {
        }
    }
}
