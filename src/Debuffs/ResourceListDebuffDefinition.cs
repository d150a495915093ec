/*
 * An asset that creates DebuffWithResourceList debuffs with an empty resource list, with the
 * infinite flag set for an Infinite duration type.
 */
using UnityEngine;

namespace Debuffs
{
    [CreateAssetMenu(fileName = "ResourceListDebuffDefinition", menuName = "Debuffs/ResourceListDebuffDefinition")]
    public class ResourceListDebuffDefinition : DebuffDefinition
    {
        public override Debuff<T> CreateDebuff<T>() { return new DebuffWithResourceList<T>(GetDebuffTypeAsInt(), durationType == DurationType.Infinite, CreateDebuffDuration(), this); }
    }
}
