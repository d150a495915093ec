/*
 * Fixed tuning values for agent debuffs: durations in minutes (1440 is one day, 5760 is four
 * days), stay-chance changes as negative fractions, and a hunger-rate reduction fraction.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Debuffs
{
    public static class AgentDebuffStats
    {
        public const uint LOST_FRIEND_DURATION_MINUTES = 1440;
        public const uint LOST_PARTNER_DURATION_BONUS_MINUTES = 5760;

        public static float BAD_BED_STAY_CHANCE_REDUCTION = -0.1f; // -10%
        public static float BAD_MEAL_STAY_CHANCE_REDUCTION = -0.1f; // -10%

        public const float TACTICAL_HUNTING_HUNGER_RATE_REDUCTION_PERCENTAGE = 0.5f; // 50%
    }
}
