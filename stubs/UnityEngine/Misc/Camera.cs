// Stand-in for Unity (UnityEngine.Camera), written for this project from its callers.
namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
    }
}
