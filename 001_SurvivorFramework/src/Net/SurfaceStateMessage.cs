/*
 * Sends a body's surface-walk mode and surface normal across the network and applies them to the
 * receiving copy's SurfaceWalker.
 */
using R2API.Networking.Interfaces;
using RoR2;
using SurvivorFramework.Movement;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Net
{
    /// <summary>
    /// Syncs the surface-walk mode together with the wall/ceiling normal to remote observers.
    /// </summary>
    public class SurfaceStateMessage : INetMessage, ISerializableObject
    {
        private NetworkInstanceId bodyId;
        private byte mode;
        private Vector3 normal;

        public SurfaceStateMessage() { }

        public SurfaceStateMessage(NetworkInstanceId bodyId, SurfaceWalker.Mode mode, Vector3 normal)
        {
            this.bodyId = bodyId;
            // The mode travels as one byte, so only enum values from 0 to 255 arrive intact; the
            // receiver casts the byte back to SurfaceWalker.Mode.
            this.mode = (byte)mode;
            this.normal = normal;
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(bodyId);
            writer.Write(mode);
            writer.Write(normal);
        }

        public void Deserialize(NetworkReader reader)
        {
            bodyId = reader.ReadNetworkId();
            mode = reader.ReadByte();
            normal = reader.ReadVector3();
        }

        public void OnReceived()
        {
            GameObject bodyObject = Util.FindNetworkObject(bodyId);
            if (!bodyObject)
            {
                return;
            }
            SurfaceWalker walker = bodyObject.GetComponent<SurfaceWalker>();
            // Unlike the animation and kill-credit messages, no authority check is made; any
            // receiver whose body has a SurfaceWalker applies the state, and bodies without one
            // ignore it.
            if (walker)
            {
                walker.ApplyRemoteState((SurfaceWalker.Mode)mode, normal);
            }
        }
    }
}
