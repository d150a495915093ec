// Stand-in for Unity's UnityEngine.Rendering.Volume, VolumeProfile, VolumeComponent and
// VolumeParameter (Unity's render pipeline is not on this machine): post-processing settings that
// src reads and changes are kept; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile { get; set; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>The profile's first component of type T, if it has one.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                if (c is T found)
                {
                    component = found;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeParameter<T>
    {
        protected T m_Value;

        public VolumeParameter(T value)
        {
            m_Value = value;
        }

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }
    }

    /// <summary>A float that never goes below min.</summary>
    public class MinFloatParameter : VolumeParameter<float>
    {
        public float min;

        public MinFloatParameter(float value, float min) : base(value < min ? min : value)
        {
            this.min = min;
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = value < min ? min : value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>Stand-in for the depth-of-field effect of Unity's universal render pipeline.</summary>
    public sealed class DepthOfField : VolumeComponent
    {
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
    }
}
