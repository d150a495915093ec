/*
 * An asset that creates DebuffWithInt debuffs whose value starts at defaultValue, with the
 * infinite flag set when durationType is Infinite.
 */
using UnityEngine;

namespace Debuffs
{
    [CreateAssetMenu(fileName = "IntDebuffDefinition", menuName = "Debuffs/IntDebuffDefinition")]
    public class IntDebuffDefinition : DebuffDefinition
    {
        [Header("Int debuff")]
        public int defaultValue;
        
        public override Debuff<T> CreateDebuff<T>() { return new DebuffWithInt<T>(GetDebuffTypeAsInt(), durationType == DurationType.Infinite, CreateDebuffDuration(), this); }
    }
}
