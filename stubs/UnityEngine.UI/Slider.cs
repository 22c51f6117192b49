// Stand-in for UnityEngine.UI.Slider: a value kept within minValue..maxValue (default 0..1).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;

        /// <summary>For the host (src does not use it): raised when value changes.</summary>
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            // Re-clamps value without raising onValueChanged, unlike Unity's Slider, which raises
            // it when the new bound moves the value.
            set { m_MinValue = value; m_Value = Clamp(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; m_Value = Clamp(m_Value); }
        }

        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float clamped = Clamp(value);
                if (m_Value == clamped)
                    return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        float Clamp(float v)
        {
            return System.Math.Clamp(v, m_MinValue, System.Math.Max(m_MinValue, m_MaxValue));
        }
    }
}
