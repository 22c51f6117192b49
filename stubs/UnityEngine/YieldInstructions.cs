// Stand-in for what a Unity coroutine can yield: YieldInstruction, Coroutine, AsyncOperation,
// WaitForSeconds, WaitForEndOfFrame and CustomYieldInstruction. StandIn.Engine resumes on them.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>A running routine, from StartCoroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_method;
        internal object m_wait;         // what it yielded last
        internal int m_frame;           // the frame when it yielded
        internal float m_until;         // when a WaitForSeconds is over
        internal bool m_done;
        internal Coroutine m_waiter;    // the routine that yielded this one

        internal Coroutine()
        {
        }
    }

    /// <summary>A scene load from LoadSceneAsync; done when the load happened.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A routine that yields one waits while keepWaiting is true (WWW overrides it).</summary>
    public class CustomYieldInstruction
    {
        public virtual bool keepWaiting
        {
            get { return false; }
        }
    }
}
