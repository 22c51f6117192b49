// The running part of the engine stand-in (UnityEngine): frames, the scripts' life cycle,
// coroutines, invokes, destroys and scene loads, driven by the host and the tests. Frames run on
// one thread. See EngineObjects.cs for the scene's part (filled fields, templates, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace StandIn
{
    public static partial class Engine
    {
        class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
        }

        /// <summary>Every GameObject not yet destroyed (scenes, DontDestroyOnLoad, templates), in creation order.</summary>
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Coroutine> s_routines = new List<Coroutine>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();
        static int s_frame;

        internal static float Clock
        {
            get { return (float)s_clock.Elapsed.TotalSeconds; }
        }

        /// <summary>Destroys every object without any life-cycle call and starts afresh (tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components)
                    c.m_destroyed = true;
            }
            s_objects.Clear();
            s_routines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_loads.Clear();
            s_builders.Clear();
            TemplateMade = null;
            s_frame = 0;
            s_scene = 0;
            s_clock.Restart();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Device.Reset();
            Kept.Reset();
        }

        /// <summary>The builder makes the scene's objects with new GameObject(...) and AddComponent.</summary>
        public static void RegisterScene(int buildIndex, Action build)
        {
            s_builders[buildIndex] = build;
        }

        /// <summary>The roots of the loaded scene and the DontDestroyOnLoad objects, in creation order.</summary>
        public static IEnumerable<GameObject> LiveRoots
        {
            get { return s_objects.FindAll(go => go.m_parent == null && !go.m_template); }
        }

        /// <summary>One whole frame, in Unity's order.</summary>
        public static void Frame()
        {
            s_frame++;
            float now = Clock;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            // As in Unity, what a frame (or a tap between frames) destroyed is gone before the next frame loads a scene.
            DestroyDue();

            var loads = s_loads.ToArray();
            s_loads.Clear();
            foreach (var load in loads)
                DoLoad(load.Index, load.Operation);

            foreach (MonoBehaviour mb in Scripts())
                if (mb.m_running && !mb.m_started)
                {
                    mb.m_started = true;
                    MethodInfo start = Method(mb.GetType(), "Start", 0);
                    if (start != null && Run(mb, start, null) is IEnumerator routine)
                        StartRoutine(mb, routine, null);
                }
            foreach (string message in new[] { "FixedUpdate", "Update" })
                foreach (MonoBehaviour mb in Scripts())
                    if (mb.m_running && mb.m_started)
                        Call(mb, message, null);

            foreach (Coroutine co in s_routines.ToArray())
                if (!co.m_done && Ready(co))
                    Step(co);

            foreach (Invocation invocation in s_invokes.ToArray())
                if (invocation.Due <= Time.time)
                {
                    s_invokes.Remove(invocation);
                    if (!invocation.Owner.m_destroyed && !Call(invocation.Owner, invocation.Method, null))
                        UnityEngine.Debug.LogError("Trying to Invoke method: " + invocation.Owner.GetType().Name + "." + invocation.Method + " couldn't be called.");
                }

            foreach (Coroutine co in s_routines.ToArray())
                if (!co.m_done && co.m_wait is WaitForEndOfFrame)
                    Step(co);
            s_routines.RemoveAll(co => co.m_done);

            DestroyDue();
        }

        static void DestroyDue()
        {
            var due = s_destroys.FindAll(d => d.Due <= Time.time);
            s_destroys.RemoveAll(d => d.Due <= Time.time);
            foreach (var d in due)
                DestroyNow(d.Target);
        }

        /// <summary>Runs frames for that long of real time, about 5 ms apart.</summary>
        public static void RunFor(float seconds)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                Frame();
                Thread.Sleep(5);
            }
            while (watch.Elapsed.TotalSeconds < seconds);
        }

        /// <summary>Runs frames until the condition holds (checked after each frame) or the time is up.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                Frame();
                bool met = condition();
                if (met || watch.Elapsed.TotalSeconds >= timeoutSeconds)
                    return met;
                Thread.Sleep(5);
            }
        }

        /// <summary>The app goes to the background (true) or comes back (false).</summary>
        public static void Pause(bool paused)
        {
            List<MonoBehaviour> scripts = Scripts();
            foreach (MonoBehaviour mb in scripts)
                Call(mb, "OnApplicationPause", new object[] { paused });
            foreach (MonoBehaviour mb in scripts)
                Call(mb, "OnApplicationFocus", new object[] { !paused });
        }

        /// <summary>The scripts on live objects, taken before a pass so that the pass may change them.</summary>
        static List<MonoBehaviour> Scripts()
        {
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (GameObject go in s_objects)
                if (go.IsLive)
                    foreach (Component c in go.m_components)
                        if (c is MonoBehaviour mb)
                            scripts.Add(mb);
            return scripts;
        }

        // ---- life cycle ----

        internal static void ComponentAdded(Component c)
        {
            if (c.m_gameObject.Root.m_template)
                return;
            Fill(c);
            if (c is MonoBehaviour mb)
                Wake(mb);
        }

        /// <summary>Awake once, then OnEnable if enabled, while the object is live.</summary>
        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_destroyed || !mb.m_gameObject.IsLive)
                return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake", null);
            }
            if (mb.m_enabled && !mb.m_running && !mb.m_destroyed && mb.m_gameObject.IsLive)
            {
                mb.m_running = true;
                Call(mb, "OnEnable", null);
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.m_running)
                return;
            mb.m_running = false;
            Call(mb, "OnDisable", null);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_enabled)
                Wake(mb);
            else
                Sleep(mb);
        }

        /// <summary>After SetActive or SetParent: wakes or puts to sleep the object and its children.</summary>
        internal static void LiveChanged(GameObject go, bool was)
        {
            bool now = go.IsLive;
            if (now && !was)
                Activate(go);
            else if (was && !now)
                Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb)
                    Wake(mb);
            foreach (GameObject child in go.m_children.ToArray())
                if (child.IsLive)
                    Activate(child);
        }

        /// <summary>OnDisable, and the routines of its scripts die (as when Unity deactivates an object).</summary>
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    StopRoutines(mb, null);
                    Sleep(mb);
                }
            foreach (GameObject child in go.m_children.ToArray())
                if (child.m_active)
                    Deactivate(child);
        }

        /// <summary>The method of that name and parameter count, declared anywhere in the class chain.</summary>
        internal static MethodInfo Method(Type type, string name, int count)
        {
            if (s_methods.TryGetValue((type, name, count), out MethodInfo found))
                return found;
            const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == count)
                    {
                        found = m;
                        break;
                    }
            s_methods[(type, name, count)] = found;
            return found;
        }

        /// <summary>Calls the script's method by name if it has one; says whether it had.</summary>
        internal static bool Call(MonoBehaviour mb, string name, object[] args)
        {
            MethodInfo m = Method(mb.GetType(), name, args == null ? 0 : args.Length);
            if (m == null)
                return false;
            Run(mb, m, args);
            return true;
        }

        /// <summary>An exception is logged and kept, and the frame goes on, as in Unity.</summary>
        static object Run(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Report(e);
                return null;
            }
        }

        static void Report(Exception e)
        {
            UnityEngine.Debug.LogException(e);
            Kept.Keep("exception", e.ToString());
        }

        internal static void InvokeLater(MonoBehaviour mb, string method, float seconds)
        {
            s_invokes.Add(new Invocation { Owner = mb, Method = method, Due = Clock + seconds });
        }

        internal static void CancelInvokes(MonoBehaviour mb, string method)
        {
            s_invokes.RemoveAll(invocation => invocation.Owner == (object)mb && invocation.Method == method);
        }

        // ---- coroutines ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (!owner.m_gameObject.IsLive || owner.m_destroyed)
            {
                UnityEngine.Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_owner = owner, m_routine = routine, m_method = method };
            s_routines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Stops the owner's routines of that method name, or all of them for null.</summary>
        internal static void StopRoutines(MonoBehaviour owner, string method)
        {
            foreach (Coroutine co in s_routines)
                if (co.m_owner == (object)owner && (method == null || co.m_method == method))
                    co.m_done = true;
        }

        /// <summary>Whether what the routine yielded is over (WaitForEndOfFrame waits for its own pass).</summary>
        static bool Ready(Coroutine co)
        {
            object wait = co.m_wait;
            if (wait is WaitForEndOfFrame)
                return false;
            if (wait is Coroutine child)
                return child.m_done;
            if (co.m_frame >= s_frame)
                return false;
            if (wait is WaitForSeconds)
                return co.m_until <= Time.time;
            if (wait is CustomYieldInstruction custom)
                return !custom.keepWaiting;
            if (wait is AsyncOperation op)
                return op.isDone;
            return true;
        }

        /// <summary>Runs the routine to its next yield and notes what it waits for.</summary>
        static void Step(Coroutine co)
        {
            while (true)
            {
                bool more;
                try
                {
                    more = co.m_routine.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    more = false;
                }
                if (co.m_done)
                    return;
                if (!more)
                {
                    co.m_done = true;
                    Coroutine waiter = co.m_waiter;
                    if (waiter != null && !waiter.m_done && waiter.m_wait == co)
                        Step(waiter);
                    return;
                }
                object wait = co.m_routine.Current;
                if (wait is IEnumerator nested)
                    wait = StartRoutine(co.m_owner, nested, null);
                co.m_wait = wait;
                co.m_frame = s_frame;
                if (wait is WaitForSeconds seconds)
                    co.m_until = Clock + seconds.m_seconds;
                if (!(wait is Coroutine child))
                    return;
                if (!child.m_done)
                {
                    child.m_waiter = co;
                    return;
                }
            }
        }
    }
}
