/*
 * Carries a form change from a client owner to the server. FormController.Request sends it when
 * not running as server, and the server applies it through ApplyServer, whose buffs then reach
 * every peer.
 */
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Forms
{
    /// <summary>Owner-to-server form request.</summary>
    public class FormRequestMessage : INetMessage, ISerializableObject
    {
        private NetworkInstanceId bodyId;
        private int form;

        public FormRequestMessage() { }

        public FormRequestMessage(NetworkInstanceId bodyId, int form)
        {
            this.bodyId = bodyId;
            this.form = form;
        }

        public void Serialize(NetworkWriter w)
        {
            w.Write(bodyId);
            w.Write(form);
        }

        public void Deserialize(NetworkReader r)
        {
            bodyId = r.ReadNetworkId();
            // Same field order as Serialize; the two must change together.
            form = r.ReadInt32();
        }

        public void OnReceived()
        {
            // Only the server sets form buffs, so a copy arriving anywhere else is ignored.
            if (!NetworkServer.active)
            {
                return;
            }
            GameObject bodyObject = Net.Util.FindNetworkObject(bodyId);
            FormController controller = bodyObject ? bodyObject.GetComponent<FormController>() : null;
            if (controller)
            {
                controller.ApplyServer(form);
            }
        }
    }
}
