/*
 * Builds and drives a particle aura around a character. It shows while the character is charging,
 * or at all times for forms whose passive opacity is above zero. The aura is built lazily the
 * first time its level rises: particle systems and, except on clones, a point light go under one
 * child root. After that, each frame eases a level, an opacity and a scale, and feeds them into
 * emission rates, a shared material property block and the root's transform. For clones, charging
 * state comes from the weapon state machine. For the authoritative owner it comes from the chakra
 * controller, which also broadcasts changes. Otherwise it comes from remoteCharging. Init must
 * supply the materials before anything is built, and the root is destroyed with the component.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components {
  public class NarutoChakraAura : MonoBehaviour {
    /// <summary>
    /// Default colors used at build time, before SetPalette recolors; they equal entry 0 of PLight
    /// and PDeep.
    /// </summary>
    public static readonly Color Light = new Color(0.62f, 0.88f, 1);
    public static readonly Color Deep = new Color(0.18f, 0.45f, 1);
    /// <summary>
    /// Per-form palette tables with six entries each. Update clamps the form to PLight's range and
    /// uses that index on every table, so all of them must keep the same length.
    /// </summary>
    static readonly Color[] PLight = { new Color(0.62f, 0.88f, 1), new Color(1, 0.55f, 0.32f), new Color(0.55f, 1, 0.85f), new Color(1, 0.88f, 0.40f), new Color(1, 0.85f, 0.35f), new Color(1, 0.97f, 0.82f) };
    static readonly Color[] PMid = { new Color(0.35f, 0.65f, 1), new Color(1, 0.22f, 0.06f), new Color(0.12f, 0.85f, 0.68f), new Color(1, 0.66f, 0.10f), new Color(1, 0.60f, 0.08f), new Color(1, 0.84f, 0.38f) };
    static readonly Color[] PDeep = { new Color(0.18f, 0.45f, 1), new Color(0.75f, 0.04f, 0), new Color(0, 0.50f, 0.45f), new Color(0.90f, 0.38f, 0), new Color(0.85f, 0.32f, 0), new Color(1, 0.62f, 0.12f) };
    static readonly Color[] PLamp = { new Color(0.35f, 0.65f, 1), new Color(1, 0.25f, 0.08f), new Color(0.2f, 0.9f, 0.7f), new Color(1, 0.72f, 0.2f), new Color(1, 0.68f, 0.18f), new Color(1, 0.88f, 0.5f) };
    /// <summary>
    /// Multiplies the RGB of _Color in SetOpacity; values above 1 brighten that form's aura.
    /// </summary>
    static readonly float[] PBright = { 1, 1, 1, 1.12f, 1.12f, 1.35f };
    /// <summary>
    /// Zero means the form shows an aura only while charging. A nonzero value keeps it on at that
    /// alpha: form 1 idles at 0.05 opacity with the root scaled to PassiveScale[1].
    /// </summary>
    public static readonly float[] FormAuraOpacity = { 0.0f, 0.05f, 0.0f, 0.05f, 0.05f, 0.05f };
    /// <summary>
    /// Root scale used when idle in a form with passive opacity; charging or a zero-opacity form
    /// eases it back to one.
    /// </summary>
    public static readonly Vector3[] PassiveScale = { Vector3.one, new Vector3(0.42f,0.88f,0.42f), Vector3.one, new Vector3(0.42f,0.88f,0.42f), new Vector3(0.42f,0.88f,0.42f), new Vector3(0.42f,0.88f,0.42f) };
    static readonly int ColorId = Shader.PropertyToID("_Color");
    /// <summary>
    /// Palette index that boosts glow, streak and lamp output and is the only one that emits motes.
    /// </summary>
    public const int SixPathsForm = 5;
    /// <summary>
    /// Mutable scale for how strongly flames lean against movement in Drag; moving 10 units/s along
    /// x settles at a force of -3 on x.
    /// </summary>
    public static float TipDrag = 0.30f;
    /// <summary>
    /// Exponential smoothing rate for the drag velocity; at 60 fps each frame moves about 15%
    /// toward the new value (1 - e^-0.167).
    /// </summary>
    const float DragDecay = 10f;

    /// <summary>
    /// Out-of-range forms clamp to the nearest end entry.
    /// </summary>
    public static Color FormColor(int form) { return PMid[Mathf.Clamp(form, 0, PMid.Length - 1)]; }
    public static Color FormLight(int form) { return PLight[Mathf.Clamp(form, 0, PLight.Length - 1)]; }

    /// <summary>
    /// Stores the bundle and loads three materials, and warns if any is missing. Without flameMat,
    /// Update never builds the aura; without bodyMat, Build skips the aura system.
    /// </summary>
    public static void Init(AssetBundle b) {
      bundle = b;
      flameMat = b ? b.LoadAsset<Material>("matNarutoAuraFlame") : null;
      glowMat = b ? b.LoadAsset<Material>("matNarutoAuraGlow") : null;
      bodyMat = b ? b.LoadAsset<Material>("matNarutoAuraBody") : null;
      if (!flameMat || !glowMat || !bodyMat) Log.Warning("chakra aura materials missing from the bundle");
    }

    public static Material GlowMaterial { get { return glowMat; } }
    public static Material FlameMaterial { get { return flameMat; } }

    static AssetBundle bundle;
    static Material flameMat, glowMat, bodyMat;

    /// <summary>
    /// Charge state Charging returns for non-clone instances without authority; nothing in this
    /// file writes it.
    /// </summary>
    [System.NonSerialized] public bool remoteCharging;
    /// <summary>
    /// Real charge state from the last Update, set before Flare forces the visuals on.
    /// </summary>
    public bool ChargingNow { get; private set; }

    CharacterBody body;
    NarutoChakraController ctl;
    NarutoDisguise disguise;
    EntityStateMachine weapon;
    CharacterModel model;
    /// <summary>
    /// Clones read charging from the weapon state and their form from their owner. They emit flames
    /// and streaks at 0.6 rate, use lower aura and glow alpha, and get no lamp.
    /// </summary>
    bool isClone;

    GameObject root;
    ParticleSystem flames, aura, glow, streaks, ground, motes;
    ParticleSystem footFlames;
    /// <summary>
    /// Emission rates per second at full level, set in Build and multiplied by level each frame.
    /// </summary>
    float baseFlames, baseFootFlames, baseAura, baseGlow, baseStreaks, baseGround, baseMotes;
    Light lamp;
    /// <summary>
    /// Fade from 0 to 1 that scales every emission rate and the lamp.
    /// </summary>
    float level;
    /// <summary>
    /// Last value broadcast; starts false, so the first true triggers a send.
    /// </summary>
    bool lastSent;
    /// <summary>
    /// Character height in world units, at least 1. Build scales sizes by H / 1.8.
    /// </summary>
    float H = 1.8f;
    /// <summary>
    /// Starts at -1 so the first SetPalette after Build always applies.
    /// </summary>
    int palette = -1;
    /// <summary>
    /// A shownOpacity of -1 forces the next SetOpacity to write the property block.
    /// </summary>
    float opacity = 1f, shownOpacity = -1f;
    SurvivorFramework.Forms.FormController forms;
    MaterialPropertyBlock mpb;
    /// <summary>
    /// Countdown until a clone re-reads its owner's form.
    /// </summary>
    float formPoll;
    int cloneForm;

    /// <summary>
    /// Null-safe lookup of the component on an object.
    /// </summary>
    public static NarutoChakraAura Of(GameObject o) {
      if (!o) return null;
      return o.GetComponent<NarutoChakraAura>();
    }

    /// <summary>
    /// Caches references once. H is the collider height times world y scale: height 2 at scale 1.2
    /// gives 2.4, floored at 1.
    /// </summary>
    void Start() {
      body = GetComponent<CharacterBody>();
      ctl = GetComponent<NarutoChakraController>();
      disguise = GetComponent<NarutoDisguise>();
      forms = GetComponent<SurvivorFramework.Forms.FormController>();
      isClone = GetComponent<NarutoMod.Survivors.Naruto.Clones.NarutoCloneMarker>() != null;
      // If several state machines are named "Weapon", the last one found wins.
      foreach (var m in GetComponents<EntityStateMachine>())
        if (m.customName == "Weapon") weapon = m;
      var ml = GetComponent<ModelLocator>();
      model = ml && ml.modelTransform ? ml.modelTransform.GetComponent<CharacterModel>() : null;
      var cc = GetComponent<CapsuleCollider>();
      if (cc) H = Mathf.Max(1f, cc.height * transform.lossyScale.y);
    }

    /// <summary>
    /// The root is a child object, so it is destroyed explicitly along with the component.
    /// </summary>
    void OnDestroy() {
      if (root) Destroy(root);
    }

    /// <summary>
    /// Picks the charge source. Clones check whether the weapon is in CloneChargeChakra. The
    /// authoritative owner reads the controller. Every other instance uses remoteCharging.
    /// </summary>
    bool Charging() {
      if (isClone)
        return weapon && weapon.state is NarutoMod.Survivors.Naruto.SkillStates.CloneChargeChakra;
      // Sends only on transitions: pressing charge sends one true, releasing sends one false, and
      // no messages go out while the state holds.
      if (ctl && body && body.hasEffectiveAuthority) {
        bool now = ctl.isCharging;
        if (now != lastSent) {
          lastSent = now;
          Broadcast(now);
        }
        return now;
      }
      return remoteCharging;
    }

    /// <summary>
    /// A server tells all clients, and a client tells the server, using the body's netId. Send
    /// errors are logged instead of thrown so Update keeps running.
    /// </summary>
    void Broadcast(bool on) {
      if (!body || !NetworkManager.singleton || (!NetworkServer.active && !NetworkClient.active)) return;
      try {
        if (NetworkServer.active)
          new ChakraChargeBroadcast(body.netId, on).Send(NetworkDestination.Clients);
        else
          new ChakraChargeMessage(body.netId, on).Send(NetworkDestination.Server);
      } catch (System.Exception e) { Log.Warning("chakra charge sync failed: " + e.Message); }
    }

    /// <summary>
    /// Flare forces the charging look until the given time and Suppress hides the aura. Each call
    /// replaces the previous end time, so Flare(2) followed by Flare(0.5) ends after half a second.
    /// </summary>
    float flareUntil;
    public void Flare(float seconds) { flareUntil = Time.time + seconds; }
    float suppressUntil;
    public void Suppress(float seconds) { suppressUntil = Time.time + seconds; }

    /// <summary>
    /// Per-frame driver. It derives hidden, form and charge state, eases level, opacity and scale,
    /// builds on demand, then applies palette, opacity, alignment and emission rates.
    /// </summary>
    void Update() {
      if (!body) return;
      // Hidden covers disguise, model invisibility, missing or dead health, and an active
      // Suppress.
      bool hidden = (disguise && disguise.Disguised) || (model && model.invisibilityCount > 0)
                    || !body.healthComponent || !body.healthComponent.alive || Time.time < suppressUntil;
      int rform = Mathf.Clamp(CurrentForm(), 0, PLight.Length - 1);
      float passive = FormAuraOpacity[rform];
      bool charging = Charging();
      ChargingNow = charging;
      // The flare applies after ChargingNow is recorded, so external readers see only real
      // charging.
      if (Time.time < flareUntil) charging = true;
      bool on = (charging || passive > 0f) && !hidden;
      // Rises at 3.5 per second, so it goes from 0 to 1 in about 0.29 s, and falls at 2.5 per
      // second, about 0.4 s.
      level = Mathf.MoveTowards(level, on ? 1f : 0f, Time.deltaTime * (on ? 3.5f : 2.5f));
      // Opacity aims at full while charging or in a form without passive opacity, otherwise at the
      // form's passive value.
      opacity = Mathf.MoveTowards(opacity, (charging || passive <= 0f) ? 1f : passive, Time.deltaTime * 3f);
      Vector3 wantScale = (charging || passive <= 0f) ? Vector3.one : PassiveScale[rform];
      shownScale = Vector3.MoveTowards(shownScale, wantScale, Time.deltaTime * 2.5f);
      // Builds only once the level is above zero and the flame material exists, so a
      // never-charging character creates no objects.
      if (!root) {
        if (level <= 0f || !flameMat) return;
        Build();
      }
      SetPalette(rform);
      SetOpacity(opacity);
      Align();

      // Clears live particles at once while hidden, since the level fade alone would leave
      // already-emitted ones visible.
      if (hidden && root.activeSelf)
        foreach (var ps in root.GetComponentsInChildren<ParticleSystem>()) ps.Clear();

      float f = isClone ? 0.6f : 1f;
      // Ranges roughly 0.65 to 1.05, a 7 rad/s sine plus slow Perlin noise.
      float flicker = 0.85f + 0.15f * Mathf.Sin(Time.time * 7f) + 0.1f * (Mathf.PerlinNoise(Time.time * 6f, 0.3f) - 0.5f);
      Drag();
      bool six = palette == SixPathsForm;
      Rate(flames, baseFlames * level * f);
      Rate(footFlames, baseFootFlames * level * f);
      Rate(aura, baseAura * level);
      Rate(glow, baseGlow * level * (six ? 1.5f : 1f));
      Rate(streaks, baseStreaks * level * f * (six ? 1.7f : 1f));
      // Motes emit only in the SixPathsForm palette.
      Rate(motes, six ? baseMotes * level * f : 0f);
      Rate(ground, baseGround * level);
      if (lamp) {
        // At full level, neutral flicker and opacity 1 this gives 2.2, or 3.08 in SixPathsForm.
        lamp.intensity = 2.2f * level * flicker * opacity * (palette == SixPathsForm ? 1.4f : 1f);
        // Turns the light off once the level has nearly faded out.
        lamp.enabled = level > 0.01f;
      }
    }

    /// <summary>
    /// Uses this object's form controller if present. A non-clone without one is form 0. A clone
    /// polls its owner's controller every 0.25 s and reuses the cached value in between.
    /// </summary>
    int CurrentForm() {
      if (forms) return forms.ActiveForm;
      if (!isClone) return 0;
      formPoll -= Time.deltaTime;
      if (formPoll <= 0f) {
        formPoll = 0.25f;
        var owner = NarutoMod.Survivors.Naruto.Clones.NarutoClones.OwnerBody(gameObject);
        var of = owner ? owner.GetComponent<SurvivorFramework.Forms.FormController>() : null;
        cloneForm = of ? of.ActiveForm : 0;
      }
      return cloneForm;
    }

    /// <summary>
    /// Recolors only when the form changes and the root exists, so palette stays -1 until Build. p
    /// must already be in range; Update clamps it.
    /// </summary>
    void SetPalette(int p) {
      if (p == palette) return;
      if (!root) return;
      palette = p;
      Color l = PLight[p], m = PMid[p], d = PDeep[p];
      // Start colors pick randomly between a and b per particle.
      void StartColor(ParticleSystem ps, Color a, Color b) {
        if (!ps) return;
        var mm = ps.main; mm.startColor = new ParticleSystem.MinMaxGradient(a, b);
      }
      // Replaces the lifetime gradient so particles fade toward the palette's deep color.
      void Life(ParticleSystem ps, Color end, float peak, float inAt, float outFrom) {
        if (!ps) return;
        var col = ps.colorOverLifetime;
        col.color = Fade(Color.white, end, peak, inAt, outFrom);
      }
      StartColor(flames, l, m); Life(flames, d, 0.38f, 0.12f, 0.55f);
      StartColor(footFlames, l, m); Life(footFlames, d, 0.34f, 0.12f, 0.5f);
      StartColor(aura, l, Color.Lerp(l, m, 0.5f));
      StartColor(glow, m, m);
      StartColor(streaks, Color.Lerp(l, Color.white, 0.4f), l); Life(streaks, d, 0.9f, 0.15f, 0.55f);
      StartColor(ground, Color.Lerp(m, l, 0.3f), Color.Lerp(m, l, 0.3f));
      StartColor(motes, l, Color.white);
      if (lamp) lamp.color = PLamp[p];
      // Forces SetOpacity to rewrite the block with the new palette's brightness.
      shownOpacity = -1f;
    }

    /// <summary>
    /// Skips changes under 0.005 to avoid rewriting blocks every frame. It writes one property
    /// block to every renderer under the root, with RGB set to PBright and alpha set to the eased
    /// opacity.
    /// </summary>
    void SetOpacity(float a) {
      if (Mathf.Abs(a - shownOpacity) < 0.005f || !root) return;
      shownOpacity = a;
      if (mpb == null) mpb = new MaterialPropertyBlock();
      float bright = (palette >= 0 && palette < PBright.Length) ? PBright[palette] : 1f;
      mpb.SetColor(ColorId, new Color(bright, bright, bright, a));
      foreach (var r in root.GetComponentsInChildren<ParticleSystemRenderer>())
        r.SetPropertyBlock(mpb);
    }

    /// <summary>
    /// Estimates velocity from position change, with dt floored to avoid dividing by zero, and
    /// smooths it. Flames then get a world-space force opposite to it, halved vertically, so they
    /// trail behind motion.
    /// </summary>
    void Drag() {
      if (!flames) return;
      float dt = Mathf.Max(0.0001f, Time.deltaTime);
      Vector3 pos = transform.position;
      Vector3 now = hasLast ? (pos - lastPos) / dt : Vector3.zero;
      lastPos = pos; hasLast = true;
      // Speeds above 50 units/s (squared 2500) are treated as jumps and ignored.
      if (now.sqrMagnitude > 2500f) now = Vector3.zero;
      vel = Vector3.Lerp(vel, now, 1f - Mathf.Exp(-DragDecay * dt));
      var fo = flames.forceOverLifetime;
      fo.enabled = true;
      fo.space = ParticleSystemSimulationSpace.World;
      fo.x = new ParticleSystem.MinMaxCurve(-vel.x * TipDrag);
      fo.y = new ParticleSystem.MinMaxCurve(-vel.y * TipDrag * 0.5f);
      fo.z = new ParticleSystem.MinMaxCurve(-vel.z * TipDrag);
    }

    Vector3 lastPos, vel;
    bool hasLast;
    Transform headT, pelvisT;
    float pelvisHeight = -1f;
    Vector3 smoothUp = Vector3.up;
    Vector3 shownScale = Vector3.one;

    /// <summary>
    /// Places the root under the pelvis along the smoothed pelvis-to-head direction, so the aura
    /// tilts with the pose. Until bones are found and a standing height is measured, the root keeps
    /// its local spot from Build.
    /// </summary>
    void Align() {
      if (!root) return;
      // Bone lookup retries every frame until both Head and Pelvis exist.
      if (!headT || !pelvisT) {
        ChildLocator loc = model ? model.GetComponent<ChildLocator>() : null;
        if (loc) {
          headT = loc.FindChild("Head");
          pelvisT = loc.FindChild("Pelvis");
        }
        if (!headT || !pelvisT) return;
      }
      // Measures the pelvis height above the feet once, only while grounded and within 25 degrees
      // of upright, with a floor of 0.3.
      if (pelvisHeight < 0f) {
        if (body && body.characterMotor && body.characterMotor.isGrounded
            && Vector3.Angle(headT.position - pelvisT.position, Vector3.up) < 25f) {
          pelvisHeight = Mathf.Max(0.3f, pelvisT.position.y - body.footPosition.y);
        } else
          return;
      }
      Vector3 hv = headT.position - pelvisT.position;
      if (hv.sqrMagnitude < 0.0001f) return;
      hv.Normalize();
      // Smooths the up direction at rate 14; at 60 fps about 21% per frame.
      smoothUp = Vector3.Slerp(smoothUp, hv, 1f - Mathf.Exp(-14f * Time.deltaTime));
      Vector3 fwd = Vector3.ProjectOnPlane(transform.forward, smoothUp);
      // Falls back to world forward when the body's forward is parallel to up.
      if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.ProjectOnPlane(Vector3.forward, smoothUp);
      root.transform.SetPositionAndRotation(pelvisT.position - smoothUp * pelvisHeight, Quaternion.LookRotation(fwd.normalized, smoothUp));
      root.transform.localScale = shownScale;
    }

    /// <summary>
    /// Sets the emission multiplier; a zero rate stops new particles without clearing live ones.
    /// </summary>
    static void Rate(ParticleSystem ps, float r) {
      if (!ps) return;
      var em = ps.emission;
      em.rateOverTimeMultiplier = r;
    }

    /// <summary>
    /// Creates a looping, stopped child system with zero speed and zero emission. Build configures
    /// it and plays it afterwards, and Update sets its rate. Shadows are off.
    /// </summary>
    ParticleSystem NewPS(string name, Material mat, Vector3 localPos, ParticleSystemSimulationSpace space, int max) {
      var go = new GameObject(name);
      go.transform.SetParent(root.transform, false);
      go.transform.localPosition = localPos;
      var ps = go.AddComponent<ParticleSystem>();
      ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      var main = ps.main;
      main.loop = true;
      main.playOnAwake = false;
      main.simulationSpace = space;
      main.maxParticles = max;
      main.startSpeed = 0f;
      main.scalingMode = ParticleSystemScalingMode.Local;
      var em = ps.emission;
      em.enabled = true;
      em.rateOverTime = 0f;
      var pr = go.GetComponent<ParticleSystemRenderer>();
      pr.sharedMaterial = mat;
      pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      pr.receiveShadows = false;
      return ps;
    }

    /// <summary>
    /// Color runs from a to b. Alpha is 0 at the start, peakAlpha at inAt, 70% of the peak at
    /// outFrom and 0 at the end. For flames that is 0.38 at 12% of life and 0.266 at 55%.
    /// </summary>
    static Gradient Fade(Color a, Color b, float peakAlpha, float inAt, float outFrom) {
      Gradient g = new Gradient();
      g.SetKeys(new[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(peakAlpha, inAt),
                        new GradientAlphaKey(peakAlpha * 0.7f, outFrom), new GradientAlphaKey(0f, 1f) });
      return g;
    }

    /// <summary>
    /// Uses a 4×1 sheet with a random start frame, cycled the given number of times over each
    /// particle's life.
    /// </summary>
    static void Flicker(ParticleSystem ps, int cycles) {
      var tex = ps.textureSheetAnimation;
      tex.enabled = true;
      tex.numTilesX = 4;
      tex.numTilesY = 1;
      tex.animation = ParticleSystemAnimationType.WholeSheet;
      tex.startFrame = new ParticleSystem.MinMaxCurve(0f, 3.99f);
      tex.frameOverTime = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
      tex.cycleCount = cycles;
    }

    /// <summary>
    /// s scales sizes to the body, so H 2.7 gives s 1.5. The root starts at the capsule's bottom,
    /// or half the height below center without a capsule.
    /// </summary>
    void Build() {
      float s = H / 1.8f;
      root = new GameObject("NarutoChakraAura");
      root.transform.SetParent(transform, false);
      var cc = GetComponent<CapsuleCollider>();
      float feet = cc ? cc.center.y - cc.height * 0.5f : -H * 0.5f;
      root.transform.localPosition = new Vector3(0f, feet, 0f);

      // A cone volume with angle 0 is a cylinder, radius 0.32s and length 0.75H, rotated to point
      // up.
      flames = NewPS("Flames", flameMat, Vector3.zero, ParticleSystemSimulationSpace.Local, 420);
      {
        var main = flames.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.30f, 0.75f);
        main.startSize3D = true;
        main.startSizeX = new ParticleSystem.MinMaxCurve(0.82f * s, 1.30f * s);
        main.startSizeY = new ParticleSystem.MinMaxCurve(1.00f * s, 1.70f * s);
        main.startSizeZ = 1f;
        main.startRotation = new ParticleSystem.MinMaxCurve(-0.3f, 0.3f);
        // Initial blue; SetPalette overwrites it on the same frame.
        main.startColor = new ParticleSystem.MinMaxGradient(Light, new Color(0.35f, 0.65f, 1f));
        var sh = flames.shape;
        sh.enabled = true;
        sh.shapeType = ParticleSystemShapeType.ConeVolume;
        sh.angle = 0f;
        sh.radius = 0.32f * s;
        sh.radiusThickness = 1f;
        sh.length = H * 0.75f;
        sh.rotation = new Vector3(-90f, 0f, 0f);
        var vel = flames.velocityOverLifetime;
        vel.enabled = true;
        vel.space = ParticleSystemSimulationSpace.Local;
        vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.y = new ParticleSystem.MinMaxCurve(1.1f * s, 2.2f * s);
        vel.orbitalY = new ParticleSystem.MinMaxCurve(0.3f, 0.9f);
        var noise = flames.noise;
        noise.enabled = true;
        noise.separateAxes = true;
        noise.strengthX = 0.20f * s;
        noise.strengthY = 0.55f * s;
        noise.strengthZ = 0.20f * s;
        noise.frequency = 2.6f;
        noise.scrollSpeed = 2.8f;
        noise.octaveCount = 2;
        noise.damping = true;
        var ro = flames.rotationOverLifetime;
        ro.enabled = true;
        ro.z = new ParticleSystem.MinMaxCurve(-1.3f, 1.3f);
        var col = flames.colorOverLifetime;
        col.enabled = true;
        col.color = Fade(Color.white, Deep, 0.38f, 0.12f, 0.55f);
        var siz = flames.sizeOverLifetime;
        siz.enabled = true;
        // Size swells, dips and swells again before shrinking, which makes the tongues pulse.
        siz.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
          new Keyframe(0f, 0.5f), new Keyframe(0.18f, 1f), new Keyframe(0.42f, 0.82f), new Keyframe(0.66f, 1.06f), new Keyframe(1f, 0.55f)));
        Flicker(flames, 3);
        flames.GetComponent<ParticleSystemRenderer>().renderMode = ParticleSystemRenderMode.VerticalBillboard;
      }
      // At level 1 this gives 130 flames per second, or 78 on a clone.
      baseFlames = 130f;

      // Shorter flames emitted from a ring at the feet.
      footFlames = NewPS("BaseFlames", flameMat, Vector3.zero, ParticleSystemSimulationSpace.Local, 160);
      {
        var main = footFlames.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.50f);
        main.startSize3D = true;
        main.startSizeX = new ParticleSystem.MinMaxCurve(0.60f * s, 1.00f * s);
        main.startSizeY = new ParticleSystem.MinMaxCurve(0.55f * s, 0.95f * s);
        main.startSizeZ = 1f;
        main.startRotation = new ParticleSystem.MinMaxCurve(-0.25f, 0.25f);
        var sh = footFlames.shape;
        sh.enabled = true;
        sh.shapeType = ParticleSystemShapeType.Circle;
        sh.radius = 0.6f * s;
        sh.radiusThickness = 0.45f;
        sh.rotation = new Vector3(-90f, 0f, 0f);
        var vel = footFlames.velocityOverLifetime;
        vel.enabled = true;
        vel.space = ParticleSystemSimulationSpace.Local;
        vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.y = new ParticleSystem.MinMaxCurve(0.9f * s, 1.7f * s);
        // A negative radial velocity pulls foot flames inward as they rise.
        vel.radial = new ParticleSystem.MinMaxCurve(-0.35f * s, -0.15f * s);
        vel.orbitalY = new ParticleSystem.MinMaxCurve(0.4f, 1f);
        var noise = footFlames.noise;
        noise.enabled = true;
        noise.separateAxes = true;
        noise.strengthX = 0.18f * s;
        noise.strengthY = 0.40f * s;
        noise.strengthZ = 0.18f * s;
        noise.frequency = 2.8f;
        noise.scrollSpeed = 3f;
        noise.octaveCount = 2;
        noise.damping = true;
        var ro = footFlames.rotationOverLifetime;
        ro.enabled = true;
        ro.z = new ParticleSystem.MinMaxCurve(-1.2f, 1.2f);
        var col = footFlames.colorOverLifetime;
        col.enabled = true;
        col.color = Fade(Color.white, Deep, 0.34f, 0.12f, 0.5f);
        var siz = footFlames.sizeOverLifetime;
        siz.enabled = true;
        siz.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
          new Keyframe(0f, 0.5f), new Keyframe(0.2f, 1f), new Keyframe(0.6f, 0.9f), new Keyframe(1f, 0.4f)));
        Flicker(footFlames, 3);
        footFlames.GetComponent<ParticleSystemRenderer>().renderMode = ParticleSystemRenderMode.VerticalBillboard;
      }
      baseFootFlames = 55f;

      // Built only when bodyMat loaded. Elsewhere, every use of aura is null-checked.
      if (bodyMat) {
      aura = NewPS("Aura", bodyMat, new Vector3(0f, H * 0.56f, 0f), ParticleSystemSimulationSpace.Local, 24);
      {
        var main = aura.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.5f);
        main.startSize3D = true;
        main.startSizeX = new ParticleSystem.MinMaxCurve(H * 0.83f, H * 0.99f);
        main.startSizeY = new ParticleSystem.MinMaxCurve(H * 1.15f, H * 1.32f);
        main.startSizeZ = 1f;
        main.startRotation = new ParticleSystem.MinMaxCurve(-0.08f, 0.08f);
        main.startColor = new ParticleSystem.MinMaxGradient(Light, new Color(0.4f, 0.7f, 1f));
        var sh = aura.shape;
        sh.enabled = false;
        var col = aura.colorOverLifetime;
        col.enabled = true;
        // Clones get a fainter body silhouette.
        col.color = Fade(Color.white, Color.white, isClone ? 0.22f : 0.28f, 0.25f, 0.6f);
        var siz = aura.sizeOverLifetime;
        siz.enabled = true;
        siz.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.94f, 1f, 1.06f));
        Flicker(aura, 2);
        aura.GetComponent<ParticleSystemRenderer>().renderMode = ParticleSystemRenderMode.VerticalBillboard;
      }
      baseAura = 12f;
      }

      // A large soft billboard centered on the torso.
      glow = NewPS("Glow", glowMat, new Vector3(0f, H * 0.52f, 0f), ParticleSystemSimulationSpace.Local, 12);
      {
        var main = glow.main;
        main.startLifetime = 1.1f;
        main.startSize3D = true;
        main.startSizeX = new ParticleSystem.MinMaxCurve(H * 0.78f, H * 0.90f);
        main.startSizeY = new ParticleSystem.MinMaxCurve(H * 1.15f, H * 1.25f);
        main.startSizeZ = 1f;
        main.startColor = new Color(0.35f, 0.65f, 1f);
        var sh = glow.shape;
        sh.enabled = false;
        var col = glow.colorOverLifetime;
        col.enabled = true;
        col.color = Fade(Color.white, Color.white, isClone ? 0.10f : 0.13f, 0.35f, 0.65f);
        glow.GetComponent<ParticleSystemRenderer>().renderMode = ParticleSystemRenderMode.VerticalBillboard;
      }
      baseGlow = 6f;

      // Small orbiting sparks with per-particle trails that inherit their color.
      streaks = NewPS("Streaks", glowMat, Vector3.zero, ParticleSystemSimulationSpace.Local, 60);
      {
        var main = streaks.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.9f, 1.4f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.10f * s, 0.18f * s);
        main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.75f, 0.95f, 1f), Light);
        var sh = streaks.shape;
        sh.enabled = true;
        sh.shapeType = ParticleSystemShapeType.Circle;
        sh.radius = 0.32f * s;
        sh.radiusThickness = 0.2f;
        sh.rotation = new Vector3(-90f, 0f, 0f);
        var vel = streaks.velocityOverLifetime;
        vel.enabled = true;
        vel.space = ParticleSystemSimulationSpace.Local;
        vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.y = new ParticleSystem.MinMaxCurve(0.6f * s, 1.1f * s);
        // A fast orbit makes the sparks spiral around the body.
        vel.orbitalY = new ParticleSystem.MinMaxCurve(4.5f, 6f);
        vel.radial = new ParticleSystem.MinMaxCurve(-0.05f * s, 0f);
        var col = streaks.colorOverLifetime;
        col.enabled = true;
        col.color = Fade(Color.white, Deep, 0.9f, 0.15f, 0.55f);
        var tr = streaks.trails;
        tr.enabled = true;
        tr.mode = ParticleSystemTrailMode.PerParticle;
        tr.ratio = 1f;
        tr.lifetime = new ParticleSystem.MinMaxCurve(0.22f);
        tr.minVertexDistance = 0.04f * s;
        tr.worldSpace = false;
        tr.dieWithParticles = true;
        tr.inheritParticleColor = true;
        tr.sizeAffectsWidth = true;
        tr.widthOverTrail = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0f));
        tr.colorOverTrail = new ParticleSystem.MinMaxGradient(Fade(Color.white, Color.white, 1f, 0.01f, 0.3f));
        streaks.GetComponent<ParticleSystemRenderer>().trailMaterial = glowMat;
      }
      baseStreaks = 0f;

      // A flat ring billboard at the feet that grows from 0.6 to 1.5 times its size.
      ground = NewPS("Ground", glowMat, new Vector3(0f, 0.05f, 0f), ParticleSystemSimulationSpace.Local, 8);
      {
        var main = ground.main;
        main.startLifetime = 0.9f;
        main.startSize = H * 0.5f;
        main.startColor = new Color(0.4f, 0.7f, 1f);
        var sh = ground.shape;
        sh.enabled = false;
        var col = ground.colorOverLifetime;
        col.enabled = true;
        col.color = Fade(Color.white, Color.white, 0.22f, 0.2f, 0.5f);
        var siz = ground.sizeOverLifetime;
        siz.enabled = true;
        siz.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f));
        ground.GetComponent<ParticleSystemRenderer>().renderMode = ParticleSystemRenderMode.HorizontalBillboard;
      }
      baseGround = 2.5f;

      // World-space simulation leaves motes behind as the body moves.
      motes = NewPS("Motes", glowMat, Vector3.zero, ParticleSystemSimulationSpace.World, 80);
      {
        var main = motes.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(1.4f, 2.4f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.06f * s, 0.13f * s);
        main.startColor = Color.white;
        var sh = motes.shape;
        sh.enabled = true;
        sh.shapeType = ParticleSystemShapeType.ConeVolume;
        sh.angle = 0f;
        sh.radius = 0.75f * s;
        sh.radiusThickness = 0.5f;
        sh.length = H * 0.9f;
        sh.rotation = new Vector3(-90f, 0f, 0f);
        var vel = motes.velocityOverLifetime;
        vel.enabled = true;
        vel.space = ParticleSystemSimulationSpace.Local;
        vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.y = new ParticleSystem.MinMaxCurve(0.25f * s, 0.7f * s);
        vel.orbitalY = new ParticleSystem.MinMaxCurve(0.4f, 0.9f);
        var noise = motes.noise;
        noise.enabled = true;
        noise.strength = 0.15f * s;
        noise.frequency = 0.8f;
        noise.scrollSpeed = 0.6f;
        noise.damping = true;
        var col = motes.colorOverLifetime;
        col.enabled = true;
        var g2 = new Gradient();
        g2.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                   new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0.35f, 0.35f), new GradientAlphaKey(1f, 0.55f), new GradientAlphaKey(0.4f, 0.75f), new GradientAlphaKey(0f, 1f) });
        col.color = g2;
      }
      baseMotes = 14f;

      // Plays each system that was created; aura may be null.
      foreach (var ps in new[] { flames, footFlames, aura, glow, streaks, ground, motes }) if (ps) ps.Play();

      // The point light goes only on non-clones. It starts at intensity 0 and is driven by Update.
      if (!isClone) {
        var lo = new GameObject("Light");
        lo.transform.SetParent(root.transform, false);
        lo.transform.localPosition = new Vector3(0f, H * 0.55f, 0f);
        lamp = lo.AddComponent<Light>();
        lamp.type = LightType.Point;
        lamp.color = new Color(0.35f, 0.65f, 1f);
        lamp.range = H * 2.4f;
        lamp.intensity = 0f;
        lamp.shadows = LightShadows.None;
      }
    }
  }
}
