// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's input dispatcher. Nothing is
// dispatched here (the host calls handlers itself); it only answers which one is current.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        /// <summary>The first live EventSystem in the scene, or null.</summary>
        public static EventSystem current
        {
            get { return FindObjectOfType<EventSystem>(); }
        }
    }
}
