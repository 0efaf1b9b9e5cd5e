// Stand-in for Kinematic Character Controller (KinematicCharacterMotor as RoR2's CharacterMotor uses it), written for this project from its callers.
using UnityEngine;

namespace KinematicCharacterController
{
    public partial struct CharacterGroundingReport
    {
        public bool FoundAnyGround, IsStableOnGround;
        public Vector3 GroundNormal, GroundPoint;
    }

    public partial class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;
        public CharacterGroundingReport GroundingStatus, LastGroundingStatus;
        public Vector3 BaseVelocity;
        public float MaxStableSlopeAngle = 55f, MaxStepHeight = 0.3f;
        internal float ungroundTimer;

        CapsuleCollider Cap { get { if (!Capsule) Capsule = GetComponent<CapsuleCollider>(); return Capsule; } }
        public Vector3 TransientPosition => transform.position;
        public Quaternion TransientRotation => transform.rotation;
        public Vector3 InitialSimulationPosition => transform.position;
        public Vector3 CharacterUp => transform.up;
        public Vector3 CharacterForward => transform.forward;
        public Vector3 CharacterTransformToCapsuleCenter => transform.rotation * (Cap ? Cap.center : Vector3.zero);
        public Vector3 Velocity => BaseVelocity;

        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
        public void SetRotation(Quaternion rotation, bool bypassInterpolation = true) => transform.rotation = rotation;
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true) => transform.SetPositionAndRotation(position, rotation);
        /// <summary>
        /// Moves the transform at once, while KCC queues the move and solves it against collisions
        /// on the next motor update.
        /// </summary>
        public void MoveCharacter(Vector3 toPosition) => transform.position = toPosition;
        public void ForceUnground(float time = 0.1f)
        {
            ungroundTimer = Mathf.Max(ungroundTimer, time);
            GroundingStatus.IsStableOnGround = false;
            GroundingStatus.FoundAnyGround = false;
        }
        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            if (!Cap) return;
            Cap.radius = radius;
            Cap.height = Mathf.Max(height, radius * 2f);
            Cap.center = new Vector3(0f, yOffset, 0f);
        }
    }
}
