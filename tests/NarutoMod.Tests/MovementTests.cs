// Jobs 26-29 (wall and ceiling walking, jumps, Six Paths flight, flight tilt), water walking, and
// the SurfaceWalker's attach/detach rules. The wall from Host.Start stands at x=8 (its face at 7.5).
using System.Collections.Generic;
using System.Linq;
using Example;
using NarutoMod.Survivors.Naruto;
using NarutoMod.Survivors.Naruto.Clones;
using NarutoMod.Survivors.Naruto.SkillStates;
using R2API.Networking;
using RoR2;
using SurvivorFramework.Forms;
using SurvivorFramework.Movement;
using UnityEngine;
using Xunit;

namespace NarutoMod.Tests
{
    /// <summary>
    /// Tests move the body with held keys and by setting CameraRigController.StandInAimDirection,
    /// which sets the facing that W runs along. Tests that change the Water or Wall setting restore
    /// it in finally.
    /// </summary>
    public class MovementTests
    {
        /// <summary>
        /// The wall's face at x=7.5 points toward -x, so a body standing on it has its surface
        /// normal and model up close to this vector.
        /// </summary>
        static readonly Vector3 Left = -Vector3.right;

        /// <summary>Runs at the wall (+x) until the walker holds it.</summary>
        static SurfaceWalker RunOntoWall(CharacterBody body)
        {
            var walker = body.GetComponent<SurfaceWalker>();
            CameraRigController.StandInAimDirection = Vector3.right;
            // W is still held when the helper returns. Callers that need to stop running release
            // it themselves.
            Host.Hold(KeyCode.W);
            Assert.True(Host.Until(() => walker.onWall, 2f));
            return walker;
        }

        /// <summary>A 20 x 20 m water patch (surface at y=0) over a pool 3 m deep, off the floor's -x end.</summary>
        static void Pool()
        {
            // Box takes a centre and a full size. The water's centre y of -1.5 and height of 3
            // span -3 to 0. The bottom's top face is at -3, and both boxes span x -40 to -20 and z
            // -10 to 10.
            Program.Box("PoolBottom", new Vector3(-30f, -3.5f, 0f), new Vector3(20f, 1f, 20f), LayerIndex.world.intVal);
            Program.Box("Water", new Vector3(-30f, -1.5f, 0f), new Vector3(20f, 3f, 20f), LayerIndex.water.intVal);
        }

        static bool Plays(CharacterBody body, string state)
        {
            var anim = body.modelLocator.modelTransform.GetComponent<Animator>();
            int layer = anim.GetLayerIndex("FullBody, Override");
            // A state counts if it is current on the "FullBody, Override" layer or is the target
            // of a running transition. A state triggered this frame therefore already passes.
            return anim.GetCurrentAnimatorStateInfo(layer).IsName(state)
                || anim.IsInTransition(layer) && anim.GetNextAnimatorStateInfo(layer).IsName(state);
        }

        // ---- job 26: wall and ceiling walking ----

        [Fact]
        public void RunningIntoTheWallWalksUpItTiltsTheModelAndSyncs()
        {
            var body = Host.Ready();
            // Deliveries are cleared first, so the sync check counts only messages caused by this
            // climb.
            NetworkingAPI.StandInDelivered.Clear();
            var walker = RunOntoWall(body);
            Assert.True(Vector3.Dot(walker.surfaceNormal, Left) > 0.9f);
            Assert.Contains("SurfaceStateMessage", NetworkingAPI.StandInDelivered);
            Host.Step(0.5f);
            Assert.True(walker.onWall);
            // Still on the wall 0.5 s later and above y 3, the body has climbed rather than merely
            // touched the wall.
            Assert.True(body.transform.position.y > 3f, "climbs the wall: y " + body.transform.position.y);
            Assert.True(Vector3.Dot(body.modelLocator.modelTransform.up, Left) > 0.8f, "model stands on the wall");
        }

        [Fact]
        public void RisingIntoACeilingHoldsOnToIt()
        {
            var body = Host.Ready();
            // The ceiling's centre is at y 4.5 and it is 1 m thick, so its underside is at 4. One
            // jump must reach it, and the normal must then point down, with y below -0.9.
            Program.Box("Ceiling", new Vector3(0f, 4.5f, 0f), new Vector3(10f, 1f, 10f), LayerIndex.world.intVal);
            var walker = body.GetComponent<SurfaceWalker>();
            Host.Tap(KeyCode.Space);
            Assert.True(Host.Until(() => walker.onWall, 1.5f));
            Assert.True(walker.surfaceNormal.y < -0.9f);
            Host.Step(1f);
            // A second later the body is still attached and above 2.5, so gravity did not pull it
            // off the ceiling.
            Assert.True(walker.onWall && body.transform.position.y > 2.5f, "still on the ceiling: y " + body.transform.position.y);
        }

        // ---- job 27: jumps ----

        [Fact]
        public void HoldingJumpChargesALeap()
        {
            var body = Host.Ready();
            Host.Hold(KeyCode.Space);
            Host.Step(0.6f);
            // While the jump key is held the body stays grounded in the JumpCharge pose. The leap
            // comes only on release, two frames later, at no less than JumpLeapSpeedMin.
            Assert.True(body.characterMotor.isGrounded, "charging stays on the ground");
            Assert.True(Plays(body, "JumpCharge"));
            Host.Release(KeyCode.Space);
            Host.Step(Host.Frame * 2);
            Assert.True(body.characterMotor.velocity.magnitude >= NarutoTuning.JumpLeapSpeedMin.Value,
                "leap speed " + body.characterMotor.velocity.magnitude);
        }

        [Fact]
        public void TappingJumpOnTheWallFlipsOffIt()
        {
            var body = Host.Ready();
            var walker = RunOntoWall(body);
            Host.Release(KeyCode.W);
            Host.Tap(KeyCode.Space);
            Assert.True(Host.Until(() => !walker.onWall, 0.2f));
            // The push goes away from the wall (x velocity below -5) and upward (above 5), within
            // 0.2 s of the tap.
            Assert.True(body.characterMotor.velocity.x < -5f && body.characterMotor.velocity.y > 5f, "pushed off: " + body.characterMotor.velocity);
            Assert.True(Plays(body, "NarutoFlip"));
        }

        [Fact]
        public void SecondJumpInTheAirSpins()
        {
            var body = Host.Ready();
            Host.Tap(KeyCode.Space);
            Host.Step(0.3f);
            Assert.False(body.characterMotor.isGrounded);
            // The first jump must not play the spin. Only the second jump, in the air, must:
            // jumpCount is then 2, with upward speed above 5.
            Assert.False(Plays(body, "NarutoSpinJump"));
            Host.Tap(KeyCode.Space);
            Assert.Equal(2, body.characterMotor.jumpCount);
            Assert.True(body.characterMotor.velocity.y > 5f);
            Assert.True(Plays(body, "NarutoSpinJump"));
        }

        [Fact]
        public void ClonesLeapWhenTheOwnerLeaps()
        {
            var body = Host.Ready();
            Assert.Equal(1, NarutoClones.ServerSummon(body, 1));
            var clones = new List<CharacterMaster>();
            NarutoClones.ClonesOf(body.master, clones);
            // The clone is leapt with only after its Body machine reaches NarutoMain, plus 0.5 s.
            // Its response to the owner's charged jump then gets 1.5 s.
            Assert.True(Host.Until(() => clones[0].GetBody() && Host.Machine(clones[0].GetBody(), "Body").state is NarutoMain, 3f));
            var clone = clones[0].GetBody();
            Host.Step(0.5f);
            Host.Hold(KeyCode.Space);
            Host.Step(0.6f);
            Host.Release(KeyCode.Space);
            Assert.True(Host.Until(() => clone.characterMotor.velocity.magnitude >= NarutoTuning.JumpLeapSpeedMin.Value, 1.5f),
                "clone speed " + clone.characterMotor.velocity.magnitude);
        }

        // ---- jobs 28, 29: Six Paths flight and its tilt ----

        static CharacterBody Flying()
        {
            var body = Host.Ready();
            // Form 5 is requested directly and takes effect after one frame.
            body.GetComponent<FormController>().Request(5);
            Host.Step(Host.Frame);
            // Two taps 0.1 s apart make the double tap, and the flying flag must be set right
            // after the second tap.
            Host.Tap(KeyCode.Space);
            Host.Step(0.1f);
            Host.Tap(KeyCode.Space);
            Assert.True(NarutoAirFlags.Of(body.gameObject).flying);
            return body;
        }

        [Fact]
        public void DoubleTapInSixPathsFlies()
        {
            var body = Flying();
            Assert.True(body.characterMotor.isFlying && !body.characterMotor.useGravity);
            Host.Hold(KeyCode.Space);
            Host.Step(1f);
            Host.Release(KeyCode.Space);
            float y = body.transform.position.y;
            // Held for 1 s, the jump key lifts the body above y 4. After release, it may lose at
            // most 0.3 m over the next 0.5 s, which is the hover check.
            Assert.True(y > 4f, "climbs: y " + y);
            Host.Step(0.5f);
            Assert.True(body.transform.position.y > y - 0.3f, "hovers: y " + body.transform.position.y);
            body.GetComponent<FormController>().Request(0);
            // Flight ends within 0.2 s of leaving form 5, and gravity comes back on.
            Assert.True(Host.Until(() => !NarutoAirFlags.Of(body.gameObject).flying, 0.2f), "leaving form 5 ends the flight");
            Assert.True(body.characterMotor.useGravity);
        }

        [Fact]
        public void FlyingForwardPitchesTheModel()
        {
            var body = Flying();
            Host.Step(0.5f);
            Assert.True(Plays(body, "FlyHover"));
            var model = body.modelLocator.modelTransform;
            Assert.True(Vector3.Angle(model.up, Vector3.up) < 2f);
            Host.Hold(KeyCode.W);
            Host.Step(0.6f);
            Host.Release(KeyCode.W);
            // A dot above 0.2 between model up and world forward means a forward lean of more than
            // about 11.5° (asin 0.2).
            Assert.True(Vector3.Dot(model.up, Vector3.forward) > 0.2f, "leans into the flight: up " + model.up);
        }

        // ---- water walking ----

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WaterHoldsTheBodyOnlyWhenEnabled(bool enabled)
        {
            var body = Host.Ready();
            Pool();
            Host.Set("Water", "Enabled", enabled ? "true" : "false");
            try
            {
                // The body starts 2 m above the water's centre, gets 1 s to land, then runs 0.5 s
                // toward -x.
                body.characterMotor.Motor.SetPosition(new Vector3(-30f, 2f, 0f));
                CameraRigController.StandInAimDirection = Left;
                Host.Step(1f);
                Host.Hold(KeyCode.W);
                Host.Step(0.5f);
                Host.Release(KeyCode.W);
                float feet = body.footPosition.y;
                if (enabled)
                {
                    Assert.Equal(SurfaceWalker.Mode.Water, body.GetComponent<SurfaceWalker>().mode);
                    // With water on, the feet rest within 0.05 of the surface at y 0. The body
                    // must have run over 2.5 m from x -30, past -32.5.
                    Assert.InRange(feet, -0.05f, 0.05f);
                    Assert.True(body.transform.position.x < -32.5f, "runs on the water: x " + body.transform.position.x);
                }
                else Assert.True(feet < -2.5f, "sinks to the bottom: feet " + feet);
            }
            finally { Host.Set("Water", "Enabled", "true"); }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LeavingTheWaterByJumpOrEdge(bool jump)
        {
            var body = Host.Ready();
            Pool();
            var walker = body.GetComponent<SurfaceWalker>();
            // The body is placed 1.5 m inside the water's -x edge at x -40, so a short run toward
            // -x carries it off.
            body.characterMotor.Motor.SetPosition(new Vector3(-38.5f, 1f, 0f));
            Assert.True(Host.Until(() => walker.mode == SurfaceWalker.Mode.Water, 1f));
            if (jump)
            {
                Host.Tap(KeyCode.Space);
                // The tap must clear Water mode at once, and 0.2 s later the feet must be over 1 m
                // above the surface.
                Assert.Equal(SurfaceWalker.Mode.None, walker.mode);
                Host.Step(0.2f);
                Assert.True(body.footPosition.y > 1f, "jumps off the water: feet " + body.footPosition.y);
            }
            else
            {
                CameraRigController.StandInAimDirection = Left;
                Host.Hold(KeyCode.W);
                Assert.True(Host.Until(() => walker.mode == SurfaceWalker.Mode.None, 1f));
                Host.Step(0.5f);
                Host.Release(KeyCode.W);
                // Off the edge the body has left the patch, and the feet must drop below -0.5,
                // under the water level.
                Assert.True(body.footPosition.y < -0.5f, "falls off the edge: feet " + body.footPosition.y);
            }
        }

        // ---- rules: SurfaceWalker attach/detach ----

        [Fact] // enabled, it attaches: RunningIntoTheWallWalksUpItTiltsTheModelAndSyncs
        public void AttachesToTheWallOnlyWhenWallsAreEnabled()
        {
            var body = Host.Ready();
            Host.Set("Wall", "Enabled", "false");
            try
            {
                var walker = body.GetComponent<SurfaceWalker>();
                CameraRigController.StandInAimDirection = Vector3.right;
                Host.Hold(KeyCode.W);
                Host.Step(1.5f);
                Host.Release(KeyCode.W);
                Assert.False(walker.onWall);
                // With walls off, 1.5 s of running at the +x wall must neither attach nor raise
                // the body above y 2.
                Assert.False(body.transform.position.y > 2f);
            }
            finally { Host.Set("Wall", "Enabled", "true"); }
        }

        [Fact]
        public void JumpOffDetachesOnceAndLeavesAnAirJump()
        {
            var body = Host.Ready();
            var walker = RunOntoWall(body);
            Assert.Equal(0, body.characterMotor.jumpCount);
            // JumpOff succeeds only while attached. It counts as one used jump, so jumpCount goes
            // from 0 to 1, and a second call returns false.
            Assert.True(walker.JumpOff());
            Assert.False(walker.onWall);
            Assert.Equal(1, body.characterMotor.jumpCount);
            Assert.False(walker.JumpOff());
        }

        [Fact]
        public void ClimbingOverTheTopOfAWallLetsGo()
        {
            var body = Host.Ready();
            // LowWall is centred at x -4 and is 1 m thick, so its face at x -3.5 points to +x. It
            // spans y 0 to 3 and z -15 to 15.
            Program.Box("LowWall", new Vector3(-4f, 1.5f, 0f), new Vector3(1f, 3f, 30f), LayerIndex.world.intVal);
            var walker = body.GetComponent<SurfaceWalker>();
            CameraRigController.StandInAimDirection = Left;
            Host.Hold(KeyCode.W);
            Assert.True(Host.Until(() => walker.onWall, 1.5f));
            Assert.True(Host.Until(() => !walker.onWall, 1.5f));
            Host.Release(KeyCode.W);
            // The body must let go above the wall's top, with feet over 2.5. For example, a
            // jumpPower of 15 makes the hop's vertical speed fall in 7 to 9.
            Assert.True(body.footPosition.y > 2.5f, "over the top: " + body.footPosition);
            // The hop off the top (less the detaching frame's gravity), on a wall facing +x too.
            Assert.InRange(body.characterMotor.velocity.y, body.jumpPower * 0.6f - 2f, body.jumpPower * 0.6f);
        }
    }
}
