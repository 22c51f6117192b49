// Stand-ins for the engine's own components and settings that the app touches: Canvas,
// CanvasGroup, CanvasRenderer, Animator, Camera, Rigidbody2D, Physics, Physics2D. Nothing is drawn
// or simulated; each keeps the values it is given.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        public float scaleFactor { get; } = 1f;

        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
        float m_alpha = 1f;

        public void SetAlpha(float alpha)
        {
            m_alpha = alpha;
        }
    }

    /// <summary>Keeps the parameters it is set; no animation plays.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value)
        {
            m_parameters[name] = value;
        }

        public void SetTrigger(string name)
        {
            m_parameters[name] = true;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled Camera on a live object, or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled)
                        return c;
                return null;
            }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }

        public void AddTorque(float torque)
        {
            angularVelocity += torque;
        }
    }

    public static class Physics
    {
        public static bool autoSimulation { get; set; } = true;
    }

    public static class Physics2D
    {
        public static bool autoSimulation { get; set; } = true;
    }
}
