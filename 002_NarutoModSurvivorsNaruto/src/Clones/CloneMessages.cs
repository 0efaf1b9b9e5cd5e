using R2API.Networking.Interfaces;
using RoR2;
using SurvivorFramework.Resources;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Clones
{
	/// <summary>The orders a clone can hold. FollowFight is folded into Follow by the wheel.</summary>
	public enum CloneCommand : byte { Follow, FollowFight, Stay, Attack, Mimic, Dismiss, Charge }

	/// <summary>The owner's moves that following clones copy, and the owner's flight flag.</summary>
	public enum CloneMove : byte { Jump, AirJump, ChargeStart, ChargeCancel, Leap, FlyOn, FlyOff }

	/// <summary>CLIENT to SERVER: summon count clones for the owner, who paid this much chakra.</summary>
	public class CloneSummonMessage : INetMessage, ISerializableObject
	{
		NetworkInstanceId owner; int count; float paid;
		public CloneSummonMessage() { }
		public CloneSummonMessage(NetworkInstanceId owner, int count, float paid) { this.owner = owner; this.count = count; this.paid = paid; }
		public void Serialize(NetworkWriter w) { w.Write(owner); w.Write(count); w.Write(paid); }
		public void Deserialize(NetworkReader r) { owner = r.ReadNetworkId(); count = r.ReadInt32(); paid = r.ReadSingle(); }
		public void OnReceived()
		{
			var body = NetworkServer.active ? Body(owner) : null;
			if (body) NarutoClones.HandleSummon(body, count, paid);
		}

		internal static CharacterBody Body(NetworkInstanceId id)
		{
			var go = NarutoClones.Find(id);
			return go ? go.GetComponent<CharacterBody>() : null;
		}
	}

	/// <summary>CLIENT to SERVER: an order for one clone (or all of them when one is invalid).</summary>
	public class CloneCommandMessage : INetMessage, ISerializableObject
	{
		NetworkInstanceId owner, one, target; CloneCommand cmd;
		public CloneCommandMessage() { }
		public CloneCommandMessage(NetworkInstanceId owner, CloneCommand cmd, NetworkInstanceId one, NetworkInstanceId target)
		{ this.owner = owner; this.cmd = cmd; this.one = one; this.target = target; }
		public void Serialize(NetworkWriter w) { w.Write(owner); w.Write((byte)cmd); w.Write(one); w.Write(target); }
		public void Deserialize(NetworkReader r) { owner = r.ReadNetworkId(); cmd = (CloneCommand)r.ReadByte(); one = r.ReadNetworkId(); target = r.ReadNetworkId(); }
		public void OnReceived()
		{
			var body = NetworkServer.active ? CloneSummonMessage.Body(owner) : null;
			if (body) NarutoClones.ServerCommand(body, cmd, one, NarutoClones.Find(target));
		}
	}

	/// <summary>CLIENT to SERVER: the owner's input for mimicking clones.</summary>
	public class CloneMimicMessage : INetMessage, ISerializableObject
	{
		NetworkInstanceId owner; NarutoClones.MimicInput input;
		public CloneMimicMessage() { }
		public CloneMimicMessage(NetworkInstanceId owner, NarutoClones.MimicInput input) { this.owner = owner; this.input = input; }
		public void Serialize(NetworkWriter w) { w.Write(owner); w.Write(input.buttons); w.Write(input.aimPoint); w.Write(input.move); }
		public void Deserialize(NetworkReader r)
		{
			owner = r.ReadNetworkId();
			input = new NarutoClones.MimicInput { buttons = r.ReadByte(), aimPoint = r.ReadVector3(), move = r.ReadVector3() };
		}
		public void OnReceived()
		{
			var body = NetworkServer.active ? CloneSummonMessage.Body(owner) : null;
			if (body) NarutoClones.SendMimic(body, input);
		}
	}

	/// <summary>SERVER to CLIENTS: chakra back for clones the cap refused; the owner's authority adds it.</summary>
	public class CloneRefundMessage : INetMessage, ISerializableObject
	{
		NetworkInstanceId owner; float refund;
		public CloneRefundMessage() { }
		public CloneRefundMessage(NetworkInstanceId owner, float refund) { this.owner = owner; this.refund = refund; }
		public void Serialize(NetworkWriter w) { w.Write(owner); w.Write(refund); }
		public void Deserialize(NetworkReader r) { owner = r.ReadNetworkId(); refund = r.ReadSingle(); }
		public void OnReceived()
		{
			var body = CloneSummonMessage.Body(owner);
			if (body && body.hasEffectiveAuthority) body.GetComponent<ResourcePool>()?.Add(refund);
		}
	}

	/// <summary>CLIENT to SERVER: a move of the owner that following clones copy.</summary>
	public class CloneMoveMessage : INetMessage, ISerializableObject
	{
		NetworkInstanceId owner; CloneMove kind; Vector3 velocity;
		public CloneMoveMessage() { }
		public CloneMoveMessage(NetworkInstanceId owner, CloneMove kind, Vector3 velocity) { this.owner = owner; this.kind = kind; this.velocity = velocity; }
		public void Serialize(NetworkWriter w) { w.Write(owner); w.Write((byte)kind); w.Write(velocity); }
		public void Deserialize(NetworkReader r) { owner = r.ReadNetworkId(); kind = (CloneMove)r.ReadByte(); velocity = r.ReadVector3(); }
		public void OnReceived()
		{
			var body = NetworkServer.active ? CloneSummonMessage.Body(owner) : null;
			if (body) NarutoClones.ServerMove(body, kind, velocity);
		}
	}
}
