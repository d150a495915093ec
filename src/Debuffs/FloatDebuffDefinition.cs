/*
 * Definition variant whose CreateDebuff builds a DebuffWithFloat seeded with defaultValue, so the
 * factory's create and restore paths give float-carrying debuffs.
 */
using UnityEngine;

namespace Debuffs
{
    [CreateAssetMenu(fileName = "FloatDebuffDefinition", menuName = "Debuffs/FloatDebuffDefinition")]
    public class FloatDebuffDefinition : DebuffDefinition
    {
        [Header("Float debuff")] 
        public float defaultValue;

        public override Debuff<T> CreateDebuff<T>()
        {
            return new DebuffWithFloat<T>(GetDebuffTypeAsInt(), durationType == DurationType.Infinite, CreateDebuffDuration(), this);
        }
    }
}
