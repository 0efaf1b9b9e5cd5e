// Stand-in for Unity (UNET: NetworkInstanceId, NetworkIdentity, NetworkBehaviour, NetworkServer, NetworkClient, ClientScene, NetworkManager), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public partial struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        readonly uint m_Value;
        public NetworkInstanceId(uint value) { m_Value = value; }
        public uint Value => m_Value;
        public static readonly NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);
        public bool IsEmpty() => m_Value == 0;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value == b.m_Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value != b.m_Value;
        public bool Equals(NetworkInstanceId o) => m_Value == o.m_Value;
        public override bool Equals(object o) => o is NetworkInstanceId n && n.m_Value == m_Value;
        public override int GetHashCode() => (int)m_Value;
        public override string ToString() => m_Value.ToString();
    }

    [DisallowMultipleComponent]
    public partial class NetworkIdentity : MonoBehaviour
    {
        static uint nextId = 1;
        static readonly Dictionary<uint, NetworkIdentity> registry = new Dictionary<uint, NetworkIdentity>();
        NetworkInstanceId m_NetId;

        public NetworkInstanceId netId => m_NetId;

        /// <summary>
        /// An id is taken from a process-wide counter as soon as the object awakes, and Spawn keeps
        /// it. In Unity, netId stays empty until the server spawns the object.
        /// </summary>
        void Awake() => StandInAssign();
        void OnDestroy() => StandInUnregister();

        internal void StandInAssign()
        {
            if (!m_NetId.IsEmpty() && registry.TryGetValue(m_NetId.Value, out var self) && self == this) return;
            m_NetId = new NetworkInstanceId(nextId++);
            registry[m_NetId.Value] = this;
        }

        void StandInUnregister()
        {
            if (!m_NetId.IsEmpty() && registry.TryGetValue(m_NetId.Value, out var self) && ReferenceEquals(self, this)) registry.Remove(m_NetId.Value);
        }

        internal void StandInMakePrefab()
        {
            StandInUnregister();
            m_NetId = default;
        }

        internal static GameObject StandInFind(NetworkInstanceId id)
        {
            if (registry.TryGetValue(id.Value, out var ni) && ni && !ni.gameObject.isPrefab) return ni.gameObject;
            return null;
        }
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public partial class NetworkBehaviour : MonoBehaviour
    {
        public NetworkInstanceId netId
        {
            get { var ni = GetComponent<NetworkIdentity>(); return ni ? ni.netId : NetworkInstanceId.Invalid; }
        }
    }

    public static partial class NetworkServer
    {
        /// <summary>
        /// Server and client both report active from the start in this stub. In Unity, each is
        /// false until it is started.
        /// </summary>
        public static bool active { get; set; } = true;
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkIdentity.StandInFind(netId);
        public static void Spawn(GameObject obj)
        {
            var ni = obj.GetComponent<NetworkIdentity>();
            if (ni) ni.StandInAssign();
        }
        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }

    public partial class NetworkClient
    {
        public static bool active { get; set; } = true;
    }

    public static partial class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkIdentity.StandInFind(netId);
    }

    public partial class NetworkManager : MonoBehaviour
    {
        static NetworkManager s_Singleton;
        /// <summary>
        /// A NetworkManager is created on first access here. Unity's singleton stays null until a
        /// NetworkManager component awakes.
        /// </summary>
        public static NetworkManager singleton
        {
            get
            {
                if (!s_Singleton)
                {
                    var go = new GameObject("NetworkManager");
                    Object.DontDestroyOnLoad(go);
                    s_Singleton = go.AddComponent<RoR2.Networking.NetworkManagerSystem>();
                }
                return s_Singleton;
            }
        }
    }
}
