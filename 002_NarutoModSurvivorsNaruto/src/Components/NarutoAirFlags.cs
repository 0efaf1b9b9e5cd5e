/*
 * Holds per-body air state, fetched or created with Of. SetFlying adds or removes one anti-gravity
 * granter and one flight granter on the motor, and Tick clears divePunchUsed on landing, on a
 * surface, on a new jump or while flying.
 */
using RoR2;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    // Per-body air state: flight and anti-gravity granters plus per-airtime flags.
    public class NarutoAirFlags : MonoBehaviour
    {
        public bool flying { get; private set; }
        public bool divePunchUsed;   // one dive per airtime, reset on landing, a surface, a new jump or flight
        public bool sprintAtPrimary;
        public bool fallPoseRequested;

        public void SetFlying(CharacterMotor motor, bool on)
        {
            // Returning early when nothing changes keeps each granter count moving by exactly one
            // per real toggle.
            if (on == flying || !motor) return;
            flying = on;
            // The parameters are copied out, changed and written back to the motor.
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
            // A jumpCount higher than on the last Tick means a new jump happened since then.
            if (motor.isGrounded || onSurface || motor.jumpCount > lastJumpCount || flying)
                divePunchUsed = false;
            lastJumpCount = motor.jumpCount;
        }

        private int lastJumpCount;

        public static NarutoAirFlags Of(GameObject go) =>
            go.GetComponent<NarutoAirFlags>() ?? go.AddComponent<NarutoAirFlags>();
    }
}
