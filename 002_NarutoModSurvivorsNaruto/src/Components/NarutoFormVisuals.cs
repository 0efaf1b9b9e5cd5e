/*
 * Sets the character model's materials and shows or hides its meshes according to a form index and
 * the current skin index. Start sorts the model's renderers by name into lists, then applies the
 * form. Apply then runs again on each form change: through this body's FormController event, or,
 * with no FormController, by polling the owner body's. ApplyLook is the one place that writes
 * materials, mesh visibility and the overlay. LateUpdate calls it again when the form-5 cloak
 * toggles, and Update calls it when the skin index changes. The started flag holds back skin
 * polling until the first apply and skips the burst effect on that first apply.
 */
using NarutoMod.Survivors.Naruto.Clones;
using NarutoMod.Survivors.Naruto.SkillStates;
using RoR2;
using SurvivorFramework.Forms;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    // Keeps the model's materials, form meshes, skin parts and overlay tint in
    // step with the active form. Clones follow their owner's form and skin.
    public class NarutoFormVisuals : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before the first Start. Until then LoadShared loads nothing, and each
        /// later Start tries again because mBody is still null.
        /// </summary>
        public static AssetBundle assetBundle;

        /// <summary>
        /// Shared by every instance and loaded once. A missing optional variant falls back to a
        /// base material; the SP eyes fall back to the Sage eyes.
        /// </summary>
        private static Material mBody;
        private static Material mBodyNT;
        private static Material mBodySage;
        private static Material mEyes;
        private static Material mEyesNT;
        private static Material mEyesSage;
        private static Material mEyesSP;
        private static Material overlayBase;

        private static readonly Color[] Overlay = new Color[] { Color.clear, Color.clear, Color.clear, Color.clear, Color.clear, Color.clear };

        public static readonly string[] KCM1Parts = new string[] { "KCM1_Body", "KCM1_Eyes", "KCM1_Head" };
        public static readonly string[] KCM2Parts = new string[] { "KCM2_Accessory", "KCM2_Bottom", "KCM2_Top", "KCM2_TopB" };
        public static readonly string[] SPParts = new string[] { "SP_Body", "SP_Cloak", "SP_Eyes", "SP_Hair", "SP_Mesh" };
        /// <summary>
        /// Position in this array equals the skin index, so its length also caps the skin index in
        /// CurrentSkin.
        /// </summary>
        public static readonly string[] SkinSuffix = new string[] { "", "_Dmg", "_Wrap", "_Sage" };
        public static readonly string[] SkinParts = new string[] { "Body_Dmg", "Decal_Dmg_Rag", "Decal_Dmg_Mud", "Decal_Dmg_Scratch", "Body_Wrap", "Decal_Wrap_Wrap", "Body_Sage", "Decal_Sage_Cloak" };

        public const int SixPaths = 5;

        private FormController forms;
        private CharacterModel model;
        private GameObject mouth;
        private GameObject mouthNT;
        private GameObject eyesGo;
        private TemporaryOverlayInstance overlay;
        private NarutoChakraAura aura;
        private Animator anim;
        /// <summary>
        /// Time before which the cloak should show; each poll that finds combat pushes it forward.
        /// </summary>
        private float cloakUntil;
        private float cloakPoll;
        private bool cloak;
        private float pollTimer;
        private float skinPoll;
        private bool started;

        /// <summary>
        /// -1 means no renderer named meshNarutoEyes was found, and ApplyLook then skips the eye
        /// material.
        /// </summary>
        private int eyesIdx = -1;
        /// <summary>
        /// Indexes into model.baseRendererInfos, so their materials can be replaced in place.
        /// </summary>
        private readonly List<int> bodyIdx = new List<int>();
        private readonly List<GameObject> skinParts = new List<GameObject>();
        private readonly List<GameObject> kcm1 = new List<GameObject>();
        private readonly List<GameObject> kcm2 = new List<GameObject>();
        private readonly List<GameObject> sixPaths = new List<GameObject>();
        /// <summary>
        /// Starts at -1 so the first Apply, for any form index 0 or above, is not skipped as a
        /// duplicate.
        /// </summary>
        private int applied = -1;
        private readonly List<EntityStateMachine> combatMachines = new List<EntityStateMachine>();
        /// <summary>
        /// -2 means the layer has not been looked up yet; -1 is what GetLayerIndex returns when the
        /// layer is absent.
        /// </summary>
        private int fullBodyLayer = -2;
        private int lastSkin = -1;

        // Skin index a body/decal renderer belongs to, 0 for the default skin.
        public static int SkinOf(string rendererName)
        {
            // Counts down from the last suffix and stops before index 0, whose suffix is empty.
            // Example: "meshNarutoDecal_Dmg_Rag" fails "_Sage" and "_Wrap", then matches the
            // prefix "meshNarutoDecal_Dmg_" and returns 1, while "meshNarutoBody" matches nothing
            // and returns 0.
            for (int i = SkinSuffix.Length - 1; i > 0; i--)
            {
                if (rendererName == "meshNarutoBody" + SkinSuffix[i] || rendererName.StartsWith("meshNarutoDecal" + SkinSuffix[i] + "_"))
                    return i;
            }
            return 0;
        }

        public static IEnumerable<string> AllFormParts => KCM1Parts.Concat(KCM2Parts).Concat(SPParts);

        /// <summary>
        /// Read on each poll, so a config change takes effect at the next cloak check.
        /// </summary>
        public static float CloakLinger => NarutoTuning.SixPathsCloakLinger.Value;

        public bool SixPathsCloak => cloak;

        private static void LoadShared()
        {
            // Returns early once mBody is loaded, or when there is no bundle; ApplyLook then skips
            // writing materials because mBody and mEyes are null.
            if (mBody || !assetBundle)
                return;
            mBody = Modules.Materials.LoadMaterial(assetBundle, "matNarutoBody");
            // The LoadAsset probe only tests whether the asset exists before loading it through
            // Modules.Materials.
            mBodyNT = assetBundle.LoadAsset<Material>("matNarutoBodyNT") ? Modules.Materials.LoadMaterial(assetBundle, "matNarutoBodyNT") : mBody;
            mBodySage = assetBundle.LoadAsset<Material>("matNarutoBodySage") ? Modules.Materials.LoadMaterial(assetBundle, "matNarutoBodySage") : mBody;
            mEyes = Modules.Materials.LoadMaterial(assetBundle, "matNarutoEyes");
            mEyesNT = assetBundle.LoadAsset<Material>("matNarutoEyesNT") ? Modules.Materials.LoadMaterial(assetBundle, "matNarutoEyesNT") : mEyes;
            mEyesSage = assetBundle.LoadAsset<Material>("matNarutoEyesSage") ? Modules.Materials.LoadMaterial(assetBundle, "matNarutoEyesSage") : mEyes;
            mEyesSP = assetBundle.LoadAsset<Material>("matNarutoEyesSP") ? Modules.Materials.LoadMaterial(assetBundle, "matNarutoEyesSP") : mEyesSage;
            // A failed load is swallowed; overlayBase stays null and ApplyLook skips the overlay.
            try
            {
                overlayBase = LegacyResourcesAPI.Load<Material>("Materials/matWolfhatOverlay") ?? LegacyResourcesAPI.Load<Material>("Materials/matFullCrit");
            }
            catch
            {
            }
        }

        private void Start()
        {
            // Must run before ApplyLook, which checks mBody and mEyes.
            LoadShared();
            forms = GetComponent<FormController>();
            var locator = GetComponent<ModelLocator>();
            model = locator && locator.modelTransform ? locator.modelTransform.GetComponent<CharacterModel>() : null;
            if (model)
            {
                // Names are checked in order. Body meshes go both into bodyIdx, for material
                // swaps, and into skinParts, so skin selection can hide them.
                for (int i = 0; i < model.baseRendererInfos.Length; i++)
                {
                    Renderer r = model.baseRendererInfos[i].renderer;
                    if (!r)
                        continue;
                    if (r.name.StartsWith("meshNarutoBody"))
                    {
                        bodyIdx.Add(i);
                        skinParts.Add(r.gameObject);
                    }
                    else if (r.name.StartsWith("meshNarutoDecal"))
                        skinParts.Add(r.gameObject);
                    else if (r.name == "meshNarutoEyes")
                    {
                        eyesIdx = i;
                        eyesGo = r.gameObject;
                    }
                    else if (r.name.StartsWith("meshNarutoKCM1_"))
                        kcm1.Add(r.gameObject);
                    else if (r.name.StartsWith("meshNarutoKCM2_"))
                        kcm2.Add(r.gameObject);
                    else if (r.name.StartsWith("meshNarutoSP_"))
                        sixPaths.Add(r.gameObject);
                    else if (r.name == "meshNarutoMouth")
                        mouth = r.gameObject;
                    else if (r.name == "meshNarutoMouthNT")
                        mouthNT = r.gameObject;
                }
            }
            if (forms)
                forms.onFormChanged += (oldForm, newForm) => Apply(newForm);
            // A body with its own FormController applies its form at once. Otherwise the owner's
            // form is used; if no owner is found, started stays false and Update retries every
            // frame.
            if (forms)
                Apply(forms.ActiveForm);
            else
            {
                var owner = NarutoClones.OwnerBody(gameObject);
                var ownerForms = owner ? owner.GetComponent<FormController>() : null;
                if (ownerForms)
                    Apply(ownerForms.ActiveForm);
            }
            // Only these machines count toward InCombat.
            foreach (var machine in GetComponents<EntityStateMachine>())
            {
                if (machine.customName == "Weapon" || machine.customName == "Weapon2" || machine.customName == "Body")
                    combatMachines.Add(machine);
            }
            aura = GetComponent<NarutoChakraAura>();
            anim = model ? model.GetComponent<Animator>() : null;
        }

        /// <summary>
        /// Basic attack states are left out, so plain melee combos do not bring up the cloak.
        /// </summary>
        private static bool IsM1(EntityStates.EntityState st)
        {
            return st is SlashCombo || st is NarutoSprintKick || st is NarutoAirKick || st is NarutoDivePunch;
        }

        // Charging, any non-idle non-M1 skill state, or flying counts as combat.
        private bool InCombat()
        {
            if (aura && aura.ChargingNow)
                return true;
            foreach (var machine in combatMachines)
            {
                // A machine counts as busy when its state is neither its main state type, Idle nor
                // a basic attack state.
                if (machine && machine.state != null && machine.state.GetType() != machine.mainStateType.stateType
                    && !(machine.state is EntityStates.Idle) && !IsM1(machine.state))
                    return true;
            }
            if (anim)
            {
                // Looked up once and cached; a negative result turns off the flight check.
                if (fullBodyLayer == -2)
                    fullBodyLayer = anim.GetLayerIndex("FullBody, Override");
                if (fullBodyLayer >= 0)
                {
                    var info = anim.GetCurrentAnimatorStateInfo(fullBodyLayer);
                    if (info.IsName("FlyHover") || info.IsName("FlyFast"))
                        return true;
                }
            }
            return false;
        }

        // In Six Paths the cloak shows while fighting and lingers a little after.
        private void LateUpdate()
        {
            // Outside form 5 the cloak is cleared every frame, so SixPathsCloak reads false.
            if (applied != SixPaths)
            {
                cloak = false;
                return;
            }
            // Checks every 0.1 s. Example: with CloakLinger 3 and combat last seen at t=10,
            // cloakUntil is 13. The first poll after 13 sets wantCloak to false, so the cloak
            // meshes are hidden, and the aura flares and the burst plays.
            cloakPoll -= Time.deltaTime;
            if (cloakPoll > 0f)
                return;
            cloakPoll = 0.1f;
            if (InCombat())
                cloakUntil = Time.time + CloakLinger;
            bool wantCloak = Time.time < cloakUntil;
            // Acts only on a change, so materials are not rebuilt on every poll.
            if (wantCloak == cloak)
                return;
            cloak = wantCloak;
            ApplyLook(SixPaths);
            if (aura)
                aura.Flare(0.6f);
            SwapFlash(SixPaths);
        }

        private void Update()
        {
            // Waits for started, because until the first apply `applied` is still -1.
            skinPoll -= Time.deltaTime;
            if (skinPoll <= 0f && started)
            {
                skinPoll = 0.25f;
                if (CurrentSkin() != lastSkin)
                    ApplyLook(applied);
            }
            // A body with its own FormController is driven by the event; the code below only
            // serves bodies that follow an owner.
            if (forms)
                return;
            pollTimer -= Time.deltaTime;
            // Before the first apply the timer is ignored, so the owner is checked every frame
            // until it is found.
            if (pollTimer > 0f && started)
                return;
            pollTimer = 0.25f;
            var owner = NarutoClones.OwnerBody(gameObject);
            var ownerForms = owner ? owner.GetComponent<FormController>() : null;
            if (!ownerForms)
            {
                // With the timer at zero, the next frame tries again.
                pollTimer = 0f;
                return;
            }
            Apply(ownerForms.ActiveForm);
        }

        private void Apply(int form)
        {
            // Without a model, `applied` stays unchanged, so a later call with the same form still
            // runs.
            if (form == applied || !model)
                return;
            applied = form;
            // Entering form 5 starts with the cloak hidden; it shows only after InCombat reports
            // combat.
            if (form == SixPaths)
            {
                cloak = false;
                cloakUntil = 0f;
            }
            // The first apply sets up the look without a burst; each later change gets one.
            bool first = !started;
            started = true;
            ApplyLook(form);
            if (!first)
                SwapFlash(form);
        }

        private void SwapFlash(int form)
        {
            var body = GetComponent<CharacterBody>();
            // No burst while the model is inactive or the body is invisible, so the effect does
            // not give the body away.
            if (!body || !model || !model.gameObject.activeInHierarchy)
                return;
            if (body.modelLocator && body.modelLocator.modelTransform)
            {
                var bodyModel = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
                if (bodyModel != null && bodyModel.invisibilityCount > 0)
                    return;
            }
            FormFx.ChakraBurst(body, NarutoChakraAura.FormColor(form));
        }

        private void ApplyLook(int form)
        {
            if (!model)
                return;
            if (mBody)
            {
                // Form 2 gets the Sage body, form 1 the NT body, and every other form the base
                // body.
                foreach (int i in bodyIdx)
                    model.baseRendererInfos[i].defaultMaterial = form == 2 ? mBodySage : form == 1 ? mBodyNT : mBody;
            }
            if (eyesIdx >= 0 && mEyes)
            {
                Material eyes;
                if (form == 1 || form == 3 || form == 4)
                    eyes = mEyesNT;
                else if (form == SixPaths)
                    eyes = mEyesSP;
                else if (form == 2)
                    eyes = mEyesSage;
                else
                    eyes = mEyes;
                model.baseRendererInfos[eyesIdx].defaultMaterial = eyes;
            }

            // A form's part list is used only if it has meshes. Example: form 4 with no KCM2
            // meshes gives null, so the skin meshes, eyes and mouth stay visible. Form 5 uses its
            // parts only while the cloak shows.
            List<GameObject> formParts = form == 3 && kcm1.Count > 0 ? kcm1
                : form == 4 && kcm2.Count > 0 ? kcm2
                : form == SixPaths && cloak && sixPaths.Count > 0 ? sixPaths
                : null;
            foreach (var go in kcm1)
                go.SetActive(formParts == kcm1);
            foreach (var go in kcm2)
                go.SetActive(formParts == kcm2);
            foreach (var go in sixPaths)
                go.SetActive(formParts == sixPaths);

            int skin = CurrentSkin();
            lastSkin = skin;
            // Skin meshes show only when no form parts are active and their suffix matches the
            // skin. Example: for skin 2, meshNarutoBody_Wrap and meshNarutoDecal_Wrap_Wrap show
            // and meshNarutoBody is hidden.
            foreach (var go in skinParts)
            {
                if (go)
                    go.SetActive(formParts == null && SkinOf(go.name) == skin);
            }
            if (eyesGo)
                eyesGo.SetActive(formParts == null);
            // Requires both mouth meshes; form 1 uses the NT mouth.
            if (mouth && mouthNT)
            {
                mouthNT.SetActive(formParts == null && form == 1);
                mouth.SetActive(formParts == null && form != 1);
            }
            // Makes the CharacterModel rebuild from the changed default materials and visibility.
            model.forceUpdate = true;
            model.materialsDirty = true;

            // The previous overlay is removed first, so this component holds at most one.
            if (overlay != null)
            {
                overlay.Destroy();
                overlay.gameObject = null;
                overlay = null;
            }
            // A form index at or past the table's end gets a clear tint and therefore no overlay.
            Color tint = form < Overlay.Length ? Overlay[form] : Color.clear;
            if (tint.a > 0f && overlayBase)
            {
                overlay = TemporaryOverlayManager.AddOverlay(model.gameObject);
                // With an endless duration and no removal when it ends, the overlay stays until
                // the next ApplyLook or OnDestroy.
                overlay.duration = float.MaxValue;
                overlay.animateShaderAlpha = false;
                overlay.destroyComponentOnEnd = false;
                overlay.originalMaterial = overlayBase;
                overlay.AddToCharacterModel(model);
                Material mat = overlay.materialInstance;
                if (mat)
                {
                    // Whichever colour property the shader exposes receives the tint.
                    if (mat.HasProperty("_TintColor"))
                        mat.SetColor("_TintColor", tint);
                    if (mat.HasProperty("_Color"))
                        mat.SetColor("_Color", tint);
                }
            }
        }

        /// <summary>
        /// Own bodies read their own model's skin controller; following bodies read the owner's
        /// model.
        /// </summary>
        private int CurrentSkin()
        {
            ModelSkinController skins;
            if (forms)
                skins = model ? model.GetComponent<ModelSkinController>() : null;
            else
            {
                var owner = NarutoClones.OwnerBody(gameObject);
                Transform ownerModel = owner && owner.modelLocator ? owner.modelLocator.modelTransform : null;
                skins = ownerModel ? ownerModel.GetComponent<ModelSkinController>() : null;
            }
            int skin = skins ? skins.currentSkinIndex : 0;
            // Out-of-range indices fall back to skin 0. Example: index 5 gives 0, because
            // SkinSuffix has 4 entries.
            if (skin < 0 || skin >= SkinSuffix.Length)
                return 0;
            return skin;
        }

        private void OnDestroy()
        {
            if (overlay != null)
            {
                overlay.Destroy();
                overlay.gameObject = null;
                overlay = null;
            }
        }
    }
}
