// Stand-in for UnityEngine.Time: follows a real clock from the engine's start (StandIn.Engine);
// deltaTime is the real time since the previous frame.
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Seconds between the start of the previous frame and this one.</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Seconds from the engine's start to the start of this frame.</summary>
        public static float time { get; internal set; }

        public static float realtimeSinceStartup
        {
            get { return Engine.Clock; }
        }
    }
}
