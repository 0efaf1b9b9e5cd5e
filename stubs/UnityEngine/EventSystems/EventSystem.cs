// Stand-in for Unity (UnityEngine.EventSystems), written for this project from its callers.
namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour
    {
    }

    public partial class EventSystem : UIBehaviour
    {
    }
}
