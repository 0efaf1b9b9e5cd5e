// Stand-in for Risk of Rain 2 (RoR2.Networking: NetworkManagerSystem), written for this project from its callers.
using UnityEngine.Networking;

namespace RoR2.Networking
{
    public partial class NetworkManagerSystem : NetworkManager
    {
    }
}
