/*
 * Asset holding the tuning for one need type: a curve shared by mood and happiness evaluation,
 * linear added-value multipliers, and the durations that set buffer fill and deprivation rates.
 * CreateNeed builds an AgentNeed bound to this asset.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Needs
{
    [CreateAssetMenu(fileName = "AgentNeedDefinition", menuName = "Needs/AgentNeedDefinition")]
    public class AgentNeedDefinition : ScriptableObject
    {
        public AgentNeedName needName;
        [Header("Mood")]
        public Vector2 initialBufferValue = Vector2.zero;
        public Sprite icon;
        
        [FormerlySerializedAs("happinessImpactGraph")] public AnimationCurve moodAndHappinessImpactGraph;
        public float moodImpactAddedValue;
        public Duration moodBufferTime;
        
        [Header("Happiness")]
        public float happinessImpactAddedValue;
        [FormerlySerializedAs("deprivationTime")] public Duration happinessDeprivationTime;

        public AgentNeed CreateNeed(AIAgent forAgent)
        {
            return new AgentNeed(this, forAgent);
        }

         /// <summary>
         /// Lets each Duration validate itself when the asset is edited in the inspector.
         /// </summary>
         protected virtual void OnValidate()
        {
            happinessDeprivationTime.OnValidate();
            moodBufferTime.OnValidate();
        }
    }
}
