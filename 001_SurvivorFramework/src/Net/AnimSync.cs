/*
 * Plays an animator state on a character body's model and mirrors it to other machines. Play
 * cross-fades locally and, when networking is active, sends an AnimSyncMessage to clients; each
 * receiver looks the body up by network id and runs the same PlayLocal, skipping bodies it has
 * authority over.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Net
{
    /// <summary>
    /// Body animations are local-only; remote clients run their own state machine. Broadcast the
    /// cast animation so other players see it.
    /// </summary>
    public static class AnimSync
    {
        public static void Play(CharacterBody body, string layer, string state, float fade)
        {
            if (!body)
            {
                return;
            }
            PlayLocal(body, layer, state, fade);

            // Skipped when neither a server nor a client is running, where the local play is the
            // only one needed.
            if (NetworkServer.active || NetworkClient.active)
            {
                new AnimSyncMessage(body.netId, layer, state, fade).Send(NetworkDestination.Clients);
            }
        }

        public static void PlayLocal(CharacterBody body, string layer, string state, float fade)
        {
            // Either a missing model locator or a missing model transform yields no animator and a
            // silent return.
            Animator animator = body.modelLocator && body.modelLocator.modelTransform
                ? body.modelLocator.modelTransform.GetComponent<Animator>()
                : null;
            if (!animator)
            {
                return;
            }
            int layerIndex = animator.GetLayerIndex(layer);
            // GetLayerIndex returns -1 for an unknown layer name, so a misspelled layer plays
            // nothing rather than throwing.
            if (layerIndex >= 0)
            {
                animator.CrossFadeInFixedTime(state, fade, layerIndex);
            }
        }
    }

    public class AnimSyncMessage : INetMessage, ISerializableObject
    {
        private NetworkInstanceId bodyId;
        private string layer;
        private string state;
        private float fade;

        public AnimSyncMessage() { }

        public AnimSyncMessage(NetworkInstanceId bodyId, string layer, string state, float fade)
        {
            this.bodyId = bodyId;
            this.layer = layer;
            this.state = state;
            this.fade = fade;
        }

        /// <summary>
        /// The field order here must match Deserialize exactly, since the reader consumes values in
        /// sequence.
        /// </summary>
        public void Serialize(NetworkWriter w)
        {
            w.Write(bodyId);
            w.Write(layer);
            w.Write(state);
            w.Write(fade);
        }

        public void Deserialize(NetworkReader r)
        {
            bodyId = r.ReadNetworkId();
            layer = r.ReadString();
            state = r.ReadString();
            fade = r.ReadSingle();
        }

        public void OnReceived()
        {
            GameObject bodyObject = Util.FindNetworkObject(bodyId);
            if (!bodyObject)
            {
                return;
            }
            CharacterBody body = bodyObject.GetComponent<CharacterBody>();
            // An authority that called Play has already cross-faded locally, so skipping it here
            // keeps the state from being restarted when the broadcast reaches it.
            if (!body || body.hasEffectiveAuthority)
            {
                return;
            }
            AnimSync.PlayLocal(body, layer, state, fade);
        }
    }
}
