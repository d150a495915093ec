/*
 * Holds NPC social-need tuning: one threshold and several restore amounts granted by alcohol,
 * occupying a store, positive interactions, and playing or seeing theatre.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(SocialNeedNPCDefinition), menuName = "Needs/NPC/" + nameof(SocialNeedNPCDefinition))]
    public class SocialNeedNPCDefinition : AgentNeedDefinition
    {
        [Header("Specific")]
        public DurationPercentage socialNeedAlcoholRestore;
        public DurationPercentage socialNeedThreshold;
        public DurationPercentage socialNeedOccupyStoreRestore;
        public DurationPercentage socialNeedPositiveInteractionRestore;
        public DurationPercentage socialNeedPlayingTheatreRestore;
        public DurationPercentage socialNeedSeeingTheatreRestore;

        protected override void OnValidate()
        {
            // Base validation runs first, and then every one of the six percentage fields is
            // checked against the inherited mood buffer duration in minutes.
            base.OnValidate();
            socialNeedAlcoholRestore.OnValidate(moodBufferTime.durationMinutes);
            socialNeedThreshold.OnValidate(moodBufferTime.durationMinutes);
            socialNeedOccupyStoreRestore.OnValidate(moodBufferTime.durationMinutes);
            socialNeedPositiveInteractionRestore.OnValidate(moodBufferTime.durationMinutes);
            socialNeedPlayingTheatreRestore.OnValidate(moodBufferTime.durationMinutes);
            socialNeedSeeingTheatreRestore.OnValidate(moodBufferTime.durationMinutes);
        }
    }
}
