// Stand-in for Unity's UnityEngine.UI.Slider (Unity is not on this machine): a value kept between
// minValue and maxValue (rounded when wholeNumbers) that raises onValueChanged when it changes
// (SetValueWithoutNotify does not).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        float m_MinValue;
        float m_MaxValue = 1f;
        bool m_WholeNumbers;
        float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set
            {
                if (m_MinValue == value)
                    return;
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                if (m_MaxValue == value)
                    return;
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                if (m_WholeNumbers == value)
                    return;
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        public virtual float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        /// <summary>The value as a fraction of the way from minValue to maxValue.</summary>
        public float normalizedValue
        {
            get
            {
                if (m_MaxValue == m_MinValue)
                    return 0f;
                float t = (value - m_MinValue) / (m_MaxValue - m_MinValue);
                return t < 0f ? 0f : t > 1f ? 1f : t;
            }
            set
            {
                float t = value < 0f ? 0f : value > 1f ? 1f : value;
                this.value = m_MinValue + (m_MaxValue - m_MinValue) * t;
            }
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        float ClampValue(float input)
        {
            // Unity clamps with Mathf.Clamp(input, minValue, maxValue), which turns 3 into 5 when
            // minValue is 5 and maxValue is 0, while this stub keeps 3.
            float low = Math.Min(m_MinValue, m_MaxValue), high = Math.Max(m_MinValue, m_MaxValue);
            float clamped = input < low ? low : input > high ? high : input;
            return m_WholeNumbers ? (float)Math.Round(clamped) : clamped;
        }

        /// <summary>
        /// Unlike Unity's, this Set updates no fill or handle visuals.
        /// </summary>
        void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            if (sendCallback)
                onValueChanged.Invoke(newValue);
        }
    }
}
