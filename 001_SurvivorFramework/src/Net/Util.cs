/*
 * Looks up a networked object by id, from the server's table on a host, else the client's.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Net
{
    internal static class Util
    {
        public static GameObject FindNetworkObject(NetworkInstanceId id)
        {
            return NetworkServer.active ? NetworkServer.FindLocalObject(id) : ClientScene.FindLocalObject(id);
        }
    }
}
