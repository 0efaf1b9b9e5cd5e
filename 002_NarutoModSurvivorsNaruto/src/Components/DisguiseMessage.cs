/*
 * Sends a disguise change for one body over the network as its network id, the disguise kind as a
 * single byte, an index and an ambush flag. On the server, OnReceived looks up the body and
 * applies the disguise through NarutoDisguise.ServerApply. On a client it applies the disguise
 * locally on that body's NarutoDisguise.
 */
using EntityStates;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components
{
    public class DisguiseMessage : INetMessage, ISerializableObject
    {
        NetworkInstanceId bodyId;
        /// <summary>
        /// Kept as a byte so it is written as exactly one byte on the wire.
        /// </summary>
        byte kind;
        int index;
        bool ambush;

        public DisguiseMessage() { }
        public DisguiseMessage(NetworkInstanceId id, NarutoDisguise.Kind k, int idx, bool ambush)
        {
            bodyId = id; kind = (byte)k; index = idx; this.ambush = ambush;
        }

        // NetworkWriter.Write(NetworkInstanceId), not WriteNetworkId.
        public void Serialize(NetworkWriter w) {
            w.Write(bodyId); w.Write(kind); w.Write(index); w.Write(ambush);
        }
        public void Deserialize(NetworkReader r) {
            // Fields are read in the same order Serialize writes them; changing either side alone
            // misaligns every field after it.
            bodyId = r.ReadNetworkId(); kind = r.ReadByte();
            index = r.ReadInt32(); ambush = r.ReadBoolean();
        }
        public void OnReceived() {
            // Any byte above 2 becomes None, so an unexpected value never turns into an undefined
            // enum member.
            var k = kind <= 2 ? (NarutoDisguise.Kind)kind : NarutoDisguise.Kind.None;
            if (NetworkServer.active) {
                var obj = NetworkServer.FindLocalObject(bodyId);
                var b = obj ? obj.GetComponent<CharacterBody>() : null;
                var d = b ? b.GetComponent<NarutoDisguise>() : null;
                // Nothing is applied when the body already has this kind and index, so a repeated
                // message has no effect.
                if (d && (d.kind != k || d.index != index)) NarutoDisguise.ServerApply(b, k, index, ambush);
                return;
            }
            // Relay back: everyone now sees the disguise, not just the caster.
            var clientObj = ClientScene.FindLocalObject(bodyId);
            var c = clientObj ? clientObj.GetComponent<NarutoDisguise>() : null;
            if (c) c.ApplyLocal(k, index, true);
        }
    }
}
