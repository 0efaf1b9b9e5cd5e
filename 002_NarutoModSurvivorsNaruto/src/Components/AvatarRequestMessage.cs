/*
 * Carries a body's network id and an on/off flag; on the server it finds that body's Kurama avatar
 * and applies the flag, while a client that receives it does nothing.
 */
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components
{
    // Client to server: turn the Kurama avatar of a body on or off.
    public class AvatarRequestMessage : INetMessage, ISerializableObject
    {
        NetworkInstanceId bodyId;
        bool on;
        public AvatarRequestMessage() { }
        public AvatarRequestMessage(NetworkInstanceId id, bool on) { bodyId = id; this.on = on; }
        /// <summary>
        /// Deserialize must read the fields in the same order Serialize writes them.
        /// </summary>
        public void Serialize(NetworkWriter w) { w.Write(bodyId); w.Write(on); }
        public void Deserialize(NetworkReader r) { bodyId = r.ReadNetworkId(); on = r.ReadBoolean(); }
        public void OnReceived()
        {
            if (!NetworkServer.active)
                return;
            NarutoKuramaAvatar.Of(NetworkServer.FindLocalObject(bodyId))?.ApplyServer(on);
        }
    }
}
