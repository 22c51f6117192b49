// Stand-in for the uGUI event data classes (AbstractEventData, BaseEventData, PointerEventData)
// handed to pointer handlers.
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        protected readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }
}
