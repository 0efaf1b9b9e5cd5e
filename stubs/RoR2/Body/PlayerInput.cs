// Stand-in for Risk of Rain 2 (InputBankTest, player input, local users, camera rig and camera params), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class InputBankTest : MonoBehaviour
    {
        public partial struct ButtonState
        {
            public bool down, wasDown, hasPressBeenClaimed;
            public bool justPressed => down && !wasDown;
            public bool justReleased => !down && wasDown;
            public void PushState(bool newState)
            {
                hasPressBeenClaimed &= newState;
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1, skill2, skill3, skill4, interact, jump, sprint, activateEquipment, ping;
        public Vector3 moveVector;
        Vector3 _aim = Vector3.forward;
        CharacterBody _body;
        CharacterBody body { get { if (!_body) _body = GetComponent<CharacterBody>(); return _body; } }

        public Vector3 aimDirection
        {
            get => _aim;
            set { if (value.sqrMagnitude > 1e-12f) _aim = value.normalized; }
        }
        public Vector3 aimOrigin => body ? body.aimOrigin : transform.position;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    [DefaultExecutionOrder(-20)]
    public partial class PlayerCharacterMasterController : NetworkBehaviour
    {
        static readonly List<PlayerCharacterMasterController> instancesList = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = instancesList.AsReadOnly();

        CharacterMaster _master;
        public CharacterMaster master { get { if (!_master) _master = GetComponent<CharacterMaster>(); return _master; } }
        public CharacterBody body => master ? master.GetBody() : null;
        public GameObject bodyObject => master ? master.GetBodyObject() : null;
        public NetworkUser networkUser { get; set; }
        /// <summary>
        /// Always true in this stub, whereas the game reports whether a network user is attached to
        /// this controller.
        /// </summary>
        public bool isConnected => true;

        void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        void OnDisable() => instancesList.Remove(this);

        void FixedUpdate() => On.RoR2.PlayerCharacterMasterController.Call_FixedUpdate(s => s.FixedUpdateImpl(), this);

        /// <summary>
        /// Input is read straight from fixed keyboard keys and mouse buttons, with aim taken from
        /// CameraRigController.StandInAimDirection, whereas the game reads each local user's
        /// Rewired player input. Ping is never pushed here, so it never reads as pressed.
        /// </summary>
        void FixedUpdateImpl()
        {
            var b = body;
            var ib = b ? b.inputBank : null;
            if (!ib) return;
            Vector3 aim = CameraRigController.StandInAimDirection;
            if (aim.sqrMagnitude < 1e-8f) aim = Vector3.forward;
            ib.aimDirection = aim;
            Vector3 fwd = new Vector3(aim.x, 0f, aim.z);
            fwd = fwd.sqrMagnitude > 1e-8f ? fwd.normalized : Vector3.forward;
            Vector3 right = new Vector3(fwd.z, 0f, -fwd.x);
            float x = (Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f);
            float y = (Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.S) ? 1f : 0f);
            Vector3 move = fwd * y + right * x;
            ib.moveVector = move.sqrMagnitude > 1f ? move.normalized : move;
            ib.skill1.PushState(Input.GetKey(KeyCode.Mouse0));
            ib.skill2.PushState(Input.GetKey(KeyCode.Mouse1));
            ib.skill3.PushState(Input.GetKey(KeyCode.LeftShift));
            ib.skill4.PushState(Input.GetKey(KeyCode.R));
            ib.jump.PushState(Input.GetKey(KeyCode.Space));
            ib.sprint.PushState(Input.GetKey(KeyCode.LeftControl));
            ib.interact.PushState(Input.GetKey(KeyCode.E));
            ib.activateEquipment.PushState(Input.GetKey(KeyCode.Q));
            bool moving = ib.moveVector.sqrMagnitude > 0.01f;
            bool forward = moving && ((b.bodyFlags & CharacterBody.BodyFlags.SprintAnyDirection) != 0 || Vector3.Dot(ib.moveVector.normalized, fwd) > 0.5f);
            if (!forward) b.isSprinting = false;
            else if (ib.sprint.down) b.isSprinting = true;
        }
    }

    public static partial class PauseManager
    {
        public static bool isPaused { get; set; }
    }

    public partial class NetworkUser : NetworkBehaviour
    {
        public LocalUser localUser;
        public CharacterMaster master => localUser != null ? localUser.cachedMaster : null;
        /// <summary>
        /// A fixed name in this stub, whereas the game reports the player's actual name.
        /// </summary>
        public string userName => "Player";
        public string GetNetworkPlayerName() => userName;
    }

    public partial class LocalUser
    {
        public PlayerCharacterMasterController cachedMasterController;
        public CameraRigController cameraRigController;
        public UI.MPEventSystem eventSystem;
        public NetworkUser currentNetworkUser;
        public int id;
        public CharacterMaster cachedMaster => cachedMasterController ? cachedMasterController.master : null;
        public GameObject cachedMasterObject => cachedMaster ? cachedMaster.gameObject : null;
        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
        public bool isUIFocused => eventSystem && eventSystem.cursorOpenerCount > 0;
        public GameObject cachedBodyObject => cachedBody ? cachedBody.gameObject : null;
    }

    public static partial class LocalUserManager
    {
        static readonly List<LocalUser> users = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = users.AsReadOnly();
        public static LocalUser GetFirstLocalUser() => users.Count > 0 ? users[0] : null;
        public static void StandInSetFirst(LocalUser user)
        {
            users.Clear();
            if (user != null) users.Add(user);
        }
    }

    public partial class CameraRigController : MonoBehaviour
    {
        public static Vector3 StandInAimDirection = Vector3.forward;
        static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = instancesList.AsReadOnly();

        public Camera sceneCam, uiCam;
        public GameObject target;
        public UI.HUD hud;
        public LocalUser localUserViewer;
        public float baseFov = 60f;
        public CharacterBody targetBody => target ? target.GetComponent<CharacterBody>() : null;

        void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        void OnDisable() => instancesList.Remove(this);

        // The rig follows its viewer's body; the scene camera sits behind the target's pivot along the aim,
        // at the target's current camera params.
        void LateUpdate()
        {
            if (localUserViewer != null && localUserViewer.cachedBodyObject) target = localUserViewer.cachedBodyObject;
            if (!sceneCam || !target) return;
            var ctp = target.GetComponent<CameraTargetParams>();
            var data = ctp ? ctp.currentCameraParamsData : CharacterCameraParamsData.basic;
            // Pitch limits, wallCushion, fov and isFirstPerson are not applied here, so the camera
            // is never pulled in against walls, unlike the game's rig, which uses wallCushion for
            // that.
            var look = Quaternion.LookRotation(StandInAimDirection);
            sceneCam.transform.rotation = look;
            Transform pivot = ctp && ctp.cameraPivotTransform ? ctp.cameraPivotTransform : target.transform;
            sceneCam.transform.position = pivot.position + Vector3.up * data.pivotVerticalOffset.value + look * data.idealLocalCameraPos.value;
        }
    }

    public partial struct BlendableFloat
    {
        public float value, alpha;
        public static implicit operator BlendableFloat(float v) => new BlendableFloat { value = v, alpha = 1f };
    }

    public partial struct BlendableVector3
    {
        public Vector3 value;
        public float alpha;
        public static implicit operator BlendableVector3(Vector3 v) => new BlendableVector3 { value = v, alpha = 1f };
    }

    public partial struct BlendableBool
    {
        public bool value;
        public float alpha;
        public static implicit operator BlendableBool(bool v) => new BlendableBool { value = v, alpha = 1f };
    }

    public partial struct CharacterCameraParamsData
    {
        public BlendableFloat minPitch, maxPitch, wallCushion, pivotVerticalOffset, fov, overrideFirstPersonFadeDuration;
        public BlendableVector3 idealLocalCameraPos;
        public BlendableBool isFirstPerson;

        public static CharacterCameraParamsData basic => new CharacterCameraParamsData
        {
            minPitch = -70f, maxPitch = 70f, wallCushion = 0.1f, pivotVerticalOffset = 1.6f, fov = 60f,
            idealLocalCameraPos = new Vector3(0f, 0f, -10f), isFirstPerson = false
        };
    }

    public partial class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data = CharacterCameraParamsData.basic;
    }

    public partial class CameraTargetParams : MonoBehaviour
    {
        public partial struct CameraParamsOverrideHandle
        {
            internal object target;
            public bool isValid => target != null;
        }

        public partial struct CameraParamsOverrideRequest
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public enum AimType { Standard, FirstPerson, Aura, Sprinting, OverTheShoulder }

        sealed class Override { public CameraParamsOverrideRequest request; }

        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public bool dontRaycastToPivot;
        public AimType aimMode { get; private set; }
        readonly List<Override> overrides = new List<Override>();

        /// <summary>
        /// transitionDuration is ignored, so the chosen override takes effect at once, whereas the
        /// game blends toward it over that duration.
        /// </summary>
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            var o = new Override { request = request };
            overrides.Add(o);
            return new CameraParamsOverrideHandle { target = o };
        }

        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            if (handle.target is Override o) overrides.Remove(o);
            return default;
        }

        public void RequestAimType(AimType aimType) => aimMode = aimType;

        public CharacterCameraParamsData currentCameraParamsData
        {
            get
            {
                var data = cameraParams ? cameraParams.data : CharacterCameraParamsData.basic;
                Override best = null;
                foreach (var o in overrides) if (best == null || o.request.priority >= best.request.priority) best = o;
                return best != null ? best.request.cameraParamsData : data;
            }
        }
    }
}
