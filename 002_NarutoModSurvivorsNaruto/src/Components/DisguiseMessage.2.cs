using EntityStates;
using R2API.Networking.Interfaces;
using RoR2;
using R2API.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>
    /// Network message for a disguise change. It carries the body's id, the disguise kind and
    /// index, and the ambush flag. The server applies the change to the body unless the body
    /// already wears that disguise. A client applies it locally with the emote.
    /// </summary>
    public class DisguiseMessage : INetMessage
    {
        NetworkInstanceId bodyId; byte kind; int index; bool ambush;
        public DisguiseMessage() { }
        public DisguiseMessage(NetworkInstanceId id, NarutoDisguise.Kind k, int idx, bool ambush)
        { bodyId = id; kind = (byte)k; index = idx; this.ambush = ambush; }
        public void Serialize(NetworkWriter w) { w.Write(bodyId); w.Write(kind); w.Write(index); w.Write(ambush); }
        public void Deserialize(NetworkReader r) { bodyId = r.ReadNetworkId(); kind = r.ReadByte(); index = r.ReadInt32(); ambush = r.ReadBoolean(); }
        public void OnReceived()
        {
            var k = (NarutoDisguise.Kind)(kind <= 2 ? kind : 0);
            if (NetworkServer.active)
            {
                // Skipped when the body already wears this disguise.
                var so = NetworkServer.FindLocalObject(bodyId);
                var b = so ? so.GetComponent<CharacterBody>() : null;
                var d = b ? b.GetComponent<NarutoDisguise>() : null;
                if (d && (d.kind != k || d.index != index))
                    NarutoDisguise.ServerApply(b, k, index, ambush);
            }
            else
            {
                var go = ClientScene.FindLocalObject(bodyId);
                var d = go ? go.GetComponent<NarutoDisguise>() : null;
                if (d) d.ApplyLocal(k, index, true);
            }
        }
    }
}
