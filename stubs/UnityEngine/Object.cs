// Stand-in for UnityEngine.Object: the base of every engine object, with Unity's "fake null"
// (a destroyed object compares equal to null), Instantiate, Destroy and the object finds.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal string m_name;
        internal bool m_destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.m_name : m_name; }
            set
            {
                if (this is Component c)
                    c.gameObject.m_name = value;
                else
                    m_name = value;
            }
        }

        static bool Alive(Object o)
        {
            return (object)o != null && !o.m_destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return Alive(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            if (!Alive(x) || !Alive(y))
                return !Alive(x) && !Alive(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        /// <summary>Like Unity: "name (Type)", used when an object is written into a message.</summary>
        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Clones the whole hierarchy of a GameObject or component (see Engine.Clone).</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Clone(original);
        }

        /// <summary>Another engine object (a texture, a sprite): a plain copy.</summary>
        internal Object CopySelf()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_name = m_name + "(Clone)";
            return copy;
        }

        /// <summary>Takes effect at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            Engine.DestroyLater(obj, 0f);
        }

        public static void DestroyObject(Object obj)
        {
            Engine.DestroyLater(obj, 0f);
        }

        public static void DestroyObject(Object obj, float t)
        {
            Engine.DestroyLater(obj, t);
        }

        /// <summary>Marks the root of the object's hierarchy to survive scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            while (go.m_parent != null)
                go = go.m_parent;
            go.m_dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>Live objects on active GameObjects of the loaded scenes (no templates).</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.s_objects)
            {
                if (!go.IsLive)
                    continue;
                if (go is T g)
                    found.Add(g);
                foreach (Component c in go.m_components)
                    if (c is T t)
                        found.Add(t);
            }
            return found.ToArray();
        }
    }
}
