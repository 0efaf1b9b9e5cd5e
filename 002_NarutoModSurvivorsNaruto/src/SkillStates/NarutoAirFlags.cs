using RoR2;
using UnityEngine;
namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Per-body air state: the dive punch restocks on a surface, a jump or in flight.
    public class NarutoAirFlags : MonoBehaviour
    {
        public bool divePunchUsed;
        public bool flying { get; private set; }
        public bool sprintAtPrimary;
        public bool fallPoseRequested;
        private int lastJumpCount;
        public void SetFlying(CharacterMotor motor, bool on)
        {
            if (on == flying || !motor) return;
            flying = on;
            var g = motor.gravityParameters;
            g.channeledAntiGravityGranterCount += on ? 1 : -1;
            motor.gravityParameters = g;
            var f = motor.flightParameters;
            f.channeledFlightGranterCount += on ? 1 : -1;
            motor.flightParameters = f;
        }
        public void Tick(CharacterMotor motor, bool onSurface)
        {
            if (!motor) return;
            //* restock when grounded, on a surface, after a new jump, or while flying
            if (motor.isGrounded || onSurface || motor.jumpCount > lastJumpCount || flying)
                divePunchUsed = false;
            lastJumpCount = motor.jumpCount;
        }
        public static NarutoAirFlags Of(GameObject go) => go.GetComponent<NarutoAirFlags>() ?? go.AddComponent<NarutoAirFlags>();
    }
}
