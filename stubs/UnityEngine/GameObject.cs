// Stand-in for UnityEngine.GameObject: a named node of the scene tree holding components. Its
// transform is always a RectTransform. A template (a prefab-like asset made for a serialized field)
// is in no scene: never awake, never updated, never found.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal bool m_active = true;
        internal bool m_template;
        internal bool m_dontDestroy;
        internal GameObject m_parent;
        internal readonly List<GameObject> m_children = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        readonly RectTransform m_transform;

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool template)
        {
            m_name = name;
            m_template = template;
            m_transform = new RectTransform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.s_objects.Add(this);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_active; }
        }

        public bool activeInHierarchy
        {
            get { return m_active && (m_parent == null || m_parent.activeInHierarchy); }
        }

        /// <summary>In a loaded scene, not destroyed and active in the hierarchy: its scripts run.</summary>
        internal bool IsLive
        {
            get { return !m_destroyed && !Root.m_template && activeInHierarchy; }
        }

        internal GameObject Root
        {
            get { return m_parent == null ? this : m_parent.Root; }
        }

        public void SetActive(bool value)
        {
            if (m_active == value)
                return;
            bool was = IsLive;
            m_active = value;
            Engine.LiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Host: adds a component by type (RequireComponent first; Awake/OnEnable if live).</summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
                return m_transform;
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (!required.m_type.IsAbstract && GetComponent(required.m_type) == null)
                    AddComponent(required.m_type);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T found)
                    return found;
            return default(T);
        }

        /// <summary>Depth first from this object, skipping inactive objects, as Unity does.</summary>
        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        /// <summary>Host: with includeInactive, the whole hierarchy.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in m_components)
                if (c is T t)
                    found.Add(t);
            foreach (GameObject child in m_children)
                child.Collect(found, includeInactive);
        }
    }
}
