// Stand-in for R2API (NetworkingAPI: net messages, delivered on this one host), written for this project from its callers.
using System;
using System.Collections.Generic;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }
}

namespace R2API.Networking
{
    [Flags]
    public enum NetworkDestination : byte { Clients = 1, Server = 2 }

    public static partial class NetworkingAPI
    {
        public const string PluginGUID = "com.bepis.r2api.networking";
        static readonly Dictionary<Type, Func<INetMessage>> messageTypes = new Dictionary<Type, Func<INetMessage>>();
        public static readonly List<string> StandInDelivered = new List<string>();

        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new()
        {
            if (messageTypes.ContainsKey(typeof(TMessage))) return false;
            messageTypes[typeof(TMessage)] = () => new TMessage();
            return true;
        }

        /// <summary>
        /// Delivery happens at once and only on this host. The message is written, read back into a
        /// new instance, and that instance's OnReceived runs a single time for any destination with
        /// Clients or Server set. R2API instead sends the message over the network to each
        /// receiving peer.
        /// </summary>
        internal static void StandInDeliver(INetMessage message, NetworkDestination destination)
        {
            if (!messageTypes.TryGetValue(message.GetType(), out var create))
                throw new InvalidOperationException("R2API NetworkingAPI: message type " + message.GetType().FullName + " was not registered with NetworkingAPI.RegisterMessageType; it cannot be delivered.");
            if ((destination & (NetworkDestination.Clients | NetworkDestination.Server)) == 0) return;
            var writer = new NetworkWriter();
            message.Serialize(writer);
            var copy = create();
            copy.Deserialize(new NetworkReader(writer.ToArray()));
            StandInDelivered.Add(message.GetType().Name);
            copy.OnReceived();
        }
    }

    public static partial class NetMessageExtensions
    {
        public static void Send(this INetMessage message, NetworkDestination destination) => NetworkingAPI.StandInDeliver(message, destination);
    }
}
