// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: a part of a GameObject, found by
// type; a Behaviour can be switched on and off (OnEnable/OnDisable through StandIn.Engine).
using StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }

        /// <summary>Self first, then each parent; inactive objects are searched too.</summary>
        public T GetComponentInParent<T>()
        {
            for (GameObject go = m_gameObject; go != null; go = go.m_parent)
            {
                T found = go.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>(false);
        }

        /// <summary>Host: with includeInactive, the whole hierarchy.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>Calls the method on every MonoBehaviour of the GameObject.</summary>
        public void SendMessage(string methodName)
        {
            bool received = false;
            foreach (Component c in m_gameObject.m_components.ToArray())
                if (c is MonoBehaviour mb && Engine.Call(mb, methodName, null))
                    received = true;
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                if (this is MonoBehaviour mb)
                    Engine.EnabledChanged(mb);
            }
        }
    }
}
