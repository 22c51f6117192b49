// Stand-in for UnityEngine.MonoBehaviour: the base of the app's scripts. Its life-cycle methods
// (Awake, OnEnable, Start, Update, ...) are found by name and run by StandIn.Engine's frames.
using System.Collections;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_running;    // OnEnable called, OnDisable not yet
        internal bool m_started;

        /// <summary>Runs the routine at once up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartRoutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.Method(GetType(), methodName, 1) ?? Engine.Method(GetType(), methodName, 0);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
            IEnumerator routine = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
            return Engine.StartRoutine(this, routine, methodName);
        }

        /// <summary>Stops the routines that were started by this method name.</summary>
        public void StopCoroutine(string methodName)
        {
            Engine.StopRoutines(this, methodName);
        }

        public void StopAllCoroutines()
        {
            Engine.StopRoutines(this, null);
        }

        /// <summary>Calls the method by name after the time has passed.</summary>
        public void Invoke(string methodName, float time)
        {
            Engine.InvokeLater(this, methodName, time);
        }

        /// <summary>Drops this behaviour's pending Invoke calls of that method.</summary>
        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvokes(this, methodName);
        }
    }
}
