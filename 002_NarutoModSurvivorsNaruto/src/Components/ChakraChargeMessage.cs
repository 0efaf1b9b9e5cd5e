using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components;

/// <summary>
/// Client → server message with a body's chakra charge state. The server applies it to its
/// copy of the body and passes it on to the clients.
/// </summary>
public class ChakraChargeMessage : INetMessage
{
    NetworkInstanceId bodyId;
    bool on;

    public ChakraChargeMessage() { }
    public ChakraChargeMessage(NetworkInstanceId id, bool on)
    {
        bodyId = id;
        this.on = on;
    }

    public void Serialize(NetworkWriter w)
    {
        w.Write(bodyId);
        w.Write(on);
    }

    public void Deserialize(NetworkReader r)
    {
        bodyId = r.ReadNetworkId();
        on = r.ReadBoolean();
    }

    public void OnReceived()
    {
        if (!NetworkServer.active)
            return;
        ChakraChargeBroadcast.Apply(NetworkServer.FindLocalObject(bodyId), on);
        new ChakraChargeBroadcast(bodyId, on).Send(NetworkDestination.Clients);
    }
}

public class ChakraChargeBroadcast : INetMessage
{
    NetworkInstanceId bodyId;
    bool on;

    public ChakraChargeBroadcast() { }
    public ChakraChargeBroadcast(NetworkInstanceId id, bool on)
    {
        bodyId = id;
        this.on = on;
    }

    public void Serialize(NetworkWriter w)
    {
        w.Write(bodyId);
        w.Write(on);
    }

    public void Deserialize(NetworkReader r)
    {
        bodyId = r.ReadNetworkId();
        on = r.ReadBoolean();
    }

    public void OnReceived()
    {
        if (NetworkServer.active)
            return; // the server already applied it when the request arrived
        Apply(ClientScene.FindLocalObject(bodyId), on);
    }

    public static void Apply(GameObject o, bool on)
    {
        var aura = NarutoChakraAura.Of(o);
        var b = o ? o.GetComponent<CharacterBody>() : null;
        if (aura && (!b || !b.hasEffectiveAuthority))
            aura.remoteCharging = on;
    }
}
