/*
 * Carries a kill credit with elite and boss flags for one body, and hands it to that body's
 * MasteryTracker on the machine that has authority over the body.
 */
using R2API.Networking.Interfaces;
using RoR2;
using SurvivorFramework.Mastery;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Net
{
    /// <summary>Server-to-owner mastery kill credit.</summary>
    public class KillCreditMessage : INetMessage, ISerializableObject
    {
        private NetworkInstanceId bodyId;
        private bool elite;
        private bool boss;

        public KillCreditMessage() { }

        public KillCreditMessage(NetworkInstanceId bodyId, bool elite, bool boss)
        {
            this.bodyId = bodyId;
            this.elite = elite;
            this.boss = boss;
        }

        /// <summary>
        /// Writes the id and the two flags in the same order Deserialize reads them.
        /// </summary>
        public void Serialize(NetworkWriter w)
        {
            w.Write(bodyId);
            w.Write(elite);
            w.Write(boss);
        }

        public void Deserialize(NetworkReader r)
        {
            bodyId = r.ReadNetworkId();
            elite = r.ReadBoolean();
            boss = r.ReadBoolean();
        }

        public void OnReceived()
        {
            GameObject bodyObject = Util.FindNetworkObject(bodyId);
            if (!bodyObject)
            {
                return;
            }
            CharacterBody body = bodyObject.GetComponent<CharacterBody>();
            // Other machines can also resolve the body, but only the one controlling it records
            // progress, so every other receiver drops the message.
            if (!body || !body.hasEffectiveAuthority)
            {
                return;
            }
            // Bodies without a MasteryTracker ignore the credit.
            bodyObject.GetComponent<MasteryTracker>()?.ReceiveKillCredit(elite, boss);
        }
    }
}
