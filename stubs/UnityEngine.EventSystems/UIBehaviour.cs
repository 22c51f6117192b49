// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of every uGUI component.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
