// The scene's part of the engine stand-in: the blank objects a scene would hold in a script's
// serialized fields, prefab-like templates, Instantiate, Destroy and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace StandIn
{
    public static partial class Engine
    {
        struct PendingDestroy
        {
            public UnityEngine.Object Target;
            public float Due;
        }

        struct PendingLoad
        {
            public int Index;
            public AsyncOperation Operation;
        }

        const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly s_stubs = typeof(GameObject).Assembly;
        static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();
        static readonly List<PendingLoad> s_loads = new List<PendingLoad>();
        static readonly Dictionary<int, Action> s_builders = new Dictionary<int, Action>();
        internal static int s_scene;

        // ---- serialized fields ----

        /// <summary>Public, or [SerializeField]; not readonly, not [NonSerialized].</summary>
        static bool Serialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));
        }

        /// <summary>
        /// Gives each null serialized field of the app's script what a scene would hold: "" for a
        /// string, an empty array or list, a child GameObject named after the field for a GameObject
        /// or an engine component, a template for one of the app's own components.
        /// </summary>
        static void Fill(Component c)
        {
            for (Type t = c.GetType(); t.Assembly != s_stubs; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    Type type = f.FieldType;
                    if (type.IsValueType || !Serialized(f) || f.IsDefined(typeof(HideInInspector)) || f.GetValue(c) != null)
                        continue;
                    object value = null;
                    if (type == typeof(string))
                        value = "";
                    else if (type.IsArray)
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        value = Activator.CreateInstance(type);
                    else if (type == typeof(GameObject))
                        value = Child(c.gameObject, f.Name);
                    else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                        value = type.Assembly == s_stubs ? Child(c.gameObject, f.Name).AddComponent(type) : Template(type);
                    if (value != null)
                        f.SetValue(c, value);
                }
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.m_parent = parent;
            parent.m_children.Add(child);
            return child;
        }

        /// <summary>
        /// A prefab-like asset: in no scene, never awake; Instantiate gives live clones. Public for the
        /// host, which sets a scene's prefab fields where the field's own type is not the one it holds.
        /// </summary>
        public static Component Template(Type type)
        {
            Component template = new GameObject(type.Name, true).AddComponent(type);
            TemplateMade?.Invoke(template);
            return template;
        }

        /// <summary>Lets the host add what every prefab of a kind holds (a screen's AlphaControl).</summary>
        public static event Action<Component> TemplateMade;

        // ---- Instantiate ----

        /// <summary>
        /// Clones the whole hierarchy of a GameObject or component at the root of the scene; references
        /// into the original hierarchy point at their clones. Returns the clone of what was given.
        /// </summary>
        internal static UnityEngine.Object Clone(UnityEngine.Object original)
        {
            GameObject root = original as GameObject ?? (original as Component)?.gameObject;
            if (root == null)
                return original.CopySelf();
            var map = new Dictionary<UnityEngine.Object, UnityEngine.Object>();
            GameObject copy = CopyTree(root, map);
            copy.m_name = root.m_name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c)
                    CopyFields(c, (Component)pair.Value, map);
            foreach (var pair in map)
                if (pair.Value is Component c)
                    Fill(c);
            if (copy.IsLive)
                Activate(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject from, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
        {
            GameObject to = new GameObject(from.m_name);
            to.m_active = from.m_active;
            map[from] = to;
            foreach (Component c in from.m_components)
            {
                Component copy = to.transform;
                if (!(c is Transform))
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.m_gameObject = to;
                    to.m_components.Add(copy);
                }
                map[c] = copy;
            }
            foreach (GameObject child in from.m_children)
            {
                GameObject copy = CopyTree(child, map);
                copy.m_parent = to;
                to.m_children.Add(copy);
            }
            return to;
        }

        /// <summary>
        /// Copies an app script's serialized fields (an engine component's fields too), shallow, except:
        /// a reference into the hierarchy goes to its clone, a serialized array or list of engine
        /// objects is remapped into a new one, and an event starts empty (listeners added at run
        /// time are not copied, as in Unity). Unserialized fields keep the clone's own values.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
        {
            if (from is Behaviour b)
                ((Behaviour)to).m_enabled = b.m_enabled;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || (t.Assembly != s_stubs && !Serialized(f)))
                        continue;
                    object value = f.GetValue(from);
                    if (value is UnityEngine.Object o)
                        value = map.TryGetValue(o, out UnityEngine.Object mapped) ? mapped : o;
                    else if (value is UnityEventBase)
                        value = Activator.CreateInstance(value.GetType());
                    else if (value is IList list && Serialized(f) && HoldsObjects(value.GetType()))
                        value = Remap(list, map);
                    f.SetValue(to, value);
                }
        }

        static bool HoldsObjects(Type type)
        {
            Type element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            return element != null && typeof(UnityEngine.Object).IsAssignableFrom(element);
        }

        static IList Remap(IList list, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
        {
            Type type = list.GetType();
            IList copy = type.IsArray ? Array.CreateInstance(type.GetElementType(), list.Count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < list.Count; i++)
            {
                object item = list[i];
                if (item is UnityEngine.Object o && map.TryGetValue(o, out UnityEngine.Object mapped))
                    item = mapped;
                if (type.IsArray)
                    copy[i] = item;
                else
                    copy.Add(item);
            }
            return copy;
        }

        // ---- Destroy ----

        internal static void DestroyLater(UnityEngine.Object target, float seconds)
        {
            if ((object)target != null)
                s_destroys.Add(new PendingDestroy { Target = target, Due = Clock + seconds });
        }

        /// <summary>OnDisable, then OnDestroy; a GameObject takes its children and components with it.</summary>
        static void DestroyNow(UnityEngine.Object target)
        {
            if (target.m_destroyed)
                return;
            if (target is GameObject go)
            {
                if (go.IsLive)
                    Deactivate(go);
                Teardown(go);
                go.m_parent?.m_children.Remove(go);
                s_objects.RemoveAll(g => g.m_destroyed);
            }
            else if (target is Component c)
            {
                if (c is Transform)
                    return;
                if (c is MonoBehaviour mb)
                {
                    StopRoutines(mb, null);
                    Sleep(mb);
                    if (mb.m_awoken)
                        Call(mb, "OnDestroy", null);
                }
                c.m_gameObject.m_components.Remove(c);
                c.m_destroyed = true;
            }
            else
                target.m_destroyed = true;
        }

        static void Teardown(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    StopRoutines(mb, null);
                    if (mb.m_awoken)
                        Call(mb, "OnDestroy", null);
                }
                c.m_destroyed = true;
            }
            go.m_destroyed = true;
            foreach (GameObject child in go.m_children.ToArray())
                Teardown(child);
        }

        // ---- scenes ----

        internal static void QueueLoad(int buildIndex, AsyncOperation operation)
        {
            s_loads.Add(new PendingLoad { Index = buildIndex, Operation = operation });
        }

        /// <summary>Destroys what is not DontDestroyOnLoad, then runs the scene's builder.</summary>
        static void DoLoad(int buildIndex, AsyncOperation operation)
        {
            foreach (GameObject go in s_objects.ToArray())
                if (go.m_parent == null && !go.m_template && !go.m_dontDestroy)
                    DestroyNow(go);
            s_scene = buildIndex;
            if (s_builders.TryGetValue(buildIndex, out Action build))
                build();
            if (operation != null)
                operation.isDone = true;
        }
    }
}
