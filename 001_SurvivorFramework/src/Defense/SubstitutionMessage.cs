/*
 * Carries a substitution swap from the server to every client. SubstitutionController.SwapServer
 * sends the body's network id and the chosen destination, and each peer that receives it finds
 * that body and passes the destination to its controller's OnSwapped.
 */
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Defense
{
    /// <summary>Server-to-clients: the body swapped with a log and reappears at destination.</summary>
    public class SubstitutionMessage : INetMessage, ISerializableObject
    {
        private NetworkInstanceId bodyId;
        private Vector3 destination;

        public SubstitutionMessage() { }

        public SubstitutionMessage(NetworkInstanceId bodyId, Vector3 destination)
        {
            this.bodyId = bodyId;
            this.destination = destination;
        }

        public void Serialize(NetworkWriter w)
        {
            w.Write(bodyId);
            w.Write(destination);
        }

        public void Deserialize(NetworkReader r)
        {
            // Reads the fields in the order Serialize writes them; changing one order without the
            // other misreads every message.
            bodyId = r.ReadNetworkId();
            destination = r.ReadVector3();
        }

        public void OnReceived()
        {
            GameObject bodyObject = Net.Util.FindNetworkObject(bodyId);
            // A body that is gone, or has no controller on this peer, drops the message with
            // nothing done.
            SubstitutionController sub = bodyObject ? bodyObject.GetComponent<SubstitutionController>() : null;
            if (sub)
            {
                sub.OnSwapped(destination);
            }
        }
    }
}
