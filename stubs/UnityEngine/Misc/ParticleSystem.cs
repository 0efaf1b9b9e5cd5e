// Stand-in for Unity (UnityEngine.ParticleSystem and its modules), written for this project from its callers.
// Particles are counted, not drawn: each one lives its start lifetime; emission follows rateOverTime and Emit.
// The module structs write through to the values stored on the system, as Unity's do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5, ConeVolume = 8, Circle = 10, SkinnedMeshRenderer = 14 }
    public enum ParticleSystemMeshShapeType { Vertex, Edge, Triangle }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemAnimationType { WholeSheet, SingleRow }
    public enum ParticleSystemTrailMode { PerParticle, Ribbon }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public partial class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Material trailMaterial { get; set; }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public partial class ParticleSystem : Component
    {
        public partial struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant) : this() { constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            internal float Mean => mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) * 0.5f
                : mode == ParticleSystemCurveMode.Constant ? constantMax : curveMultiplier;

            internal MinMaxCurve WithMultiplier(float m)
            {
                if (mode == ParticleSystemCurveMode.Constant) constantMax = m;
                else if (mode == ParticleSystemCurveMode.TwoConstants) { constantMin = constantMax > 0f ? constantMin * m / constantMax : m; constantMax = m; }
                else curveMultiplier = m;
                return this;
            }
        }

        public partial struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color) : this() { colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        internal struct MainValues
        {
            public bool loop, playOnAwake, startSize3D;
            public int maxParticles;
            public float duration;
            public MinMaxCurve startSpeed, startLifetime, startSize, startSizeX, startSizeY, startSizeZ, startRotation;
            public MinMaxGradient startColor;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
        }
        internal struct EmissionValues { public bool enabled; public MinMaxCurve rateOverTime; }
        internal struct ShapeValues
        {
            public bool enabled;
            public ParticleSystemShapeType shapeType;
            public float radius, radiusThickness, angle, length, normalOffset;
            public Vector3 rotation;
            public SkinnedMeshRenderer skinnedMeshRenderer;
            public ParticleSystemMeshShapeType meshShapeType;
        }
        internal struct XyzValues { public bool enabled; public ParticleSystemSimulationSpace space; public MinMaxCurve x, y, z, orbitalY, radial; }
        internal struct NoiseValues
        {
            public bool enabled, separateAxes, damping;
            public MinMaxCurve strength, strengthX, strengthY, strengthZ, scrollSpeed;
            public float frequency;
            public int octaveCount;
        }
        internal struct SheetValues { public bool enabled; public int numTilesX, numTilesY, cycleCount; public ParticleSystemAnimationType animation; public MinMaxCurve startFrame, frameOverTime; }
        internal struct TrailValues
        {
            public bool enabled, worldSpace, dieWithParticles, inheritParticleColor, sizeAffectsWidth;
            public ParticleSystemTrailMode mode;
            public float ratio, minVertexDistance;
            public MinMaxCurve lifetime, widthOverTrail;
            public MinMaxGradient colorOverTrail;
        }

        internal MainValues mv = new MainValues
        {
            loop = true, playOnAwake = true, maxParticles = 1000, duration = 5f, startSpeed = 5f, startLifetime = 5f,
            startSize = 1f, startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f, startColor = Color.white
        };
        internal EmissionValues ev = new EmissionValues { enabled = true, rateOverTime = 10f };
        internal ShapeValues sv = new ShapeValues { enabled = true, shapeType = ParticleSystemShapeType.Cone, radius = 1f, radiusThickness = 1f, angle = 25f, length = 5f };
        /// <summary>
        /// Update reads none of these modules, nor the shape settings above; they only store what
        /// is set, while in Unity they move, turn, size, tint and animate each particle.
        /// </summary>
        internal XyzValues velV, forceV, rotV;
        internal bool colorEnabled, sizeEnabled;
        internal MinMaxGradient colorV = Color.white;
        internal MinMaxCurve sizeV = 1f;
        internal NoiseValues nv = new NoiseValues { strength = 1f, strengthX = 1f, strengthY = 1f, strengthZ = 1f, frequency = 0.5f, octaveCount = 1 };
        internal SheetValues tv = new SheetValues { numTilesX = 1, numTilesY = 1, cycleCount = 1, frameOverTime = 1f };
        internal TrailValues trv = new TrailValues { ratio = 1f, lifetime = 1f, dieWithParticles = true, widthOverTrail = 1f, colorOverTrail = Color.white };

        [NonSerialized] bool emitting;
        [NonSerialized] float playTime, toEmit;
        [NonSerialized] readonly List<float> ages = new List<float>();

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);
        public TrailModule trails => new TrailModule(this);

        public bool isPlaying => emitting || ages.Count > 0;
        public int particleCount => ages.Count;

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
                if (!ps.emitting) { ps.emitting = true; ps.playTime = 0f; ps.toEmit = 0f; }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.ages.Clear();
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.ages.Clear();
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count && ages.Count < mv.maxParticles; i++) ages.Add(0f);
        }

        void OnEnable()
        {
            if (mv.playOnAwake) Play(false);
        }

        void Update()
        {
            // Lifetime is read afresh each frame for all live particles. Two constants give their
            // midpoint, so 2 and 4 give every particle 3 seconds, and a curve gives only its
            // multiplier. Unity instead fixes a lifetime per particle at birth, so changing
            // startLifetime here also shortens or lengthens particles already alive.
            float dt = Time.deltaTime, life = mv.startLifetime.Mean;
            for (int i = ages.Count - 1; i >= 0; i--)
                if ((ages[i] += dt) >= life) ages.RemoveAt(i);
            if (!emitting) return;
            playTime += dt;
            if (!mv.loop && playTime >= mv.duration) { emitting = false; return; }
            if (!ev.enabled) return;
            // In curve modes only the multiplier sets the rate, and the curve's shape is ignored,
            // where Unity evaluates the curve over the system's duration; two constants emit at
            // their midpoint.
            toEmit += Mathf.Max(0f, ev.rateOverTime.Mean) * dt;
            int n = Mathf.FloorToInt(toEmit);
            toEmit -= n;
            Emit(n);
        }

        public partial struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public bool loop { get => ps.mv.loop; set => ps.mv.loop = value; }
            public bool playOnAwake { get => ps.mv.playOnAwake; set => ps.mv.playOnAwake = value; }
            public int maxParticles { get => ps.mv.maxParticles; set => ps.mv.maxParticles = value; }
            public MinMaxCurve startSpeed { get => ps.mv.startSpeed; set => ps.mv.startSpeed = value; }
            public MinMaxCurve startLifetime { get => ps.mv.startLifetime; set => ps.mv.startLifetime = value; }
            public bool startSize3D { get => ps.mv.startSize3D; set => ps.mv.startSize3D = value; }
            public MinMaxCurve startSize { get => ps.mv.startSize; set => ps.mv.startSize = value; }
            public MinMaxCurve startSizeX { get => ps.mv.startSizeX; set => ps.mv.startSizeX = value; }
            public MinMaxCurve startSizeY { get => ps.mv.startSizeY; set => ps.mv.startSizeY = value; }
            public MinMaxCurve startSizeZ { get => ps.mv.startSizeZ; set => ps.mv.startSizeZ = value; }
            public MinMaxCurve startRotation { get => ps.mv.startRotation; set => ps.mv.startRotation = value; }
            public MinMaxGradient startColor { get => ps.mv.startColor; set => ps.mv.startColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.mv.simulationSpace; set => ps.mv.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => ps.mv.scalingMode; set => ps.mv.scalingMode = value; }
        }

        public partial struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.ev.enabled; set => ps.ev.enabled = value; }
            public MinMaxCurve rateOverTime { get => ps.ev.rateOverTime; set => ps.ev.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => ps.ev.rateOverTime.Mean; set => ps.ev.rateOverTime = ps.ev.rateOverTime.WithMultiplier(value); }
        }

        public partial struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.sv.enabled; set => ps.sv.enabled = value; }
            public ParticleSystemShapeType shapeType { get => ps.sv.shapeType; set => ps.sv.shapeType = value; }
            public float radius { get => ps.sv.radius; set => ps.sv.radius = value; }
            public float radiusThickness { get => ps.sv.radiusThickness; set => ps.sv.radiusThickness = value; }
            public float angle { get => ps.sv.angle; set => ps.sv.angle = value; }
            public float length { get => ps.sv.length; set => ps.sv.length = value; }
            public float normalOffset { get => ps.sv.normalOffset; set => ps.sv.normalOffset = value; }
            public Vector3 rotation { get => ps.sv.rotation; set => ps.sv.rotation = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => ps.sv.skinnedMeshRenderer; set => ps.sv.skinnedMeshRenderer = value; }
            public ParticleSystemMeshShapeType meshShapeType { get => ps.sv.meshShapeType; set => ps.sv.meshShapeType = value; }
        }

        public partial struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.velV.enabled; set => ps.velV.enabled = value; }
            public ParticleSystemSimulationSpace space { get => ps.velV.space; set => ps.velV.space = value; }
            public MinMaxCurve x { get => ps.velV.x; set => ps.velV.x = value; }
            public MinMaxCurve y { get => ps.velV.y; set => ps.velV.y = value; }
            public MinMaxCurve z { get => ps.velV.z; set => ps.velV.z = value; }
            public MinMaxCurve orbitalY { get => ps.velV.orbitalY; set => ps.velV.orbitalY = value; }
            public MinMaxCurve radial { get => ps.velV.radial; set => ps.velV.radial = value; }
        }

        public partial struct ForceOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ForceOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.forceV.enabled; set => ps.forceV.enabled = value; }
            public ParticleSystemSimulationSpace space { get => ps.forceV.space; set => ps.forceV.space = value; }
            public MinMaxCurve x { get => ps.forceV.x; set => ps.forceV.x = value; }
            public MinMaxCurve y { get => ps.forceV.y; set => ps.forceV.y = value; }
            public MinMaxCurve z { get => ps.forceV.z; set => ps.forceV.z = value; }
        }

        public partial struct RotationOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal RotationOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.rotV.enabled; set => ps.rotV.enabled = value; }
            public MinMaxCurve z { get => ps.rotV.z; set => ps.rotV.z = value; }
        }

        public partial struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.colorEnabled; set => ps.colorEnabled = value; }
            public MinMaxGradient color { get => ps.colorV; set => ps.colorV = value; }
        }

        public partial struct SizeOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.sizeEnabled; set => ps.sizeEnabled = value; }
            public MinMaxCurve size { get => ps.sizeV; set => ps.sizeV = value; }
        }

        public partial struct NoiseModule
        {
            readonly ParticleSystem ps;
            internal NoiseModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.nv.enabled; set => ps.nv.enabled = value; }
            public bool separateAxes { get => ps.nv.separateAxes; set => ps.nv.separateAxes = value; }
            public bool damping { get => ps.nv.damping; set => ps.nv.damping = value; }
            public MinMaxCurve strength { get => ps.nv.strength; set => ps.nv.strength = value; }
            public MinMaxCurve strengthX { get => ps.nv.strengthX; set => ps.nv.strengthX = value; }
            public MinMaxCurve strengthY { get => ps.nv.strengthY; set => ps.nv.strengthY = value; }
            public MinMaxCurve strengthZ { get => ps.nv.strengthZ; set => ps.nv.strengthZ = value; }
            public MinMaxCurve scrollSpeed { get => ps.nv.scrollSpeed; set => ps.nv.scrollSpeed = value; }
            public float frequency { get => ps.nv.frequency; set => ps.nv.frequency = value; }
            public int octaveCount { get => ps.nv.octaveCount; set => ps.nv.octaveCount = value; }
        }

        public partial struct TextureSheetAnimationModule
        {
            readonly ParticleSystem ps;
            internal TextureSheetAnimationModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.tv.enabled; set => ps.tv.enabled = value; }
            public int numTilesX { get => ps.tv.numTilesX; set => ps.tv.numTilesX = value; }
            public int numTilesY { get => ps.tv.numTilesY; set => ps.tv.numTilesY = value; }
            public int cycleCount { get => ps.tv.cycleCount; set => ps.tv.cycleCount = value; }
            public ParticleSystemAnimationType animation { get => ps.tv.animation; set => ps.tv.animation = value; }
            public MinMaxCurve startFrame { get => ps.tv.startFrame; set => ps.tv.startFrame = value; }
            public MinMaxCurve frameOverTime { get => ps.tv.frameOverTime; set => ps.tv.frameOverTime = value; }
        }

        public partial struct TrailModule
        {
            readonly ParticleSystem ps;
            internal TrailModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.trv.enabled; set => ps.trv.enabled = value; }
            public bool worldSpace { get => ps.trv.worldSpace; set => ps.trv.worldSpace = value; }
            public bool dieWithParticles { get => ps.trv.dieWithParticles; set => ps.trv.dieWithParticles = value; }
            public bool inheritParticleColor { get => ps.trv.inheritParticleColor; set => ps.trv.inheritParticleColor = value; }
            public bool sizeAffectsWidth { get => ps.trv.sizeAffectsWidth; set => ps.trv.sizeAffectsWidth = value; }
            public ParticleSystemTrailMode mode { get => ps.trv.mode; set => ps.trv.mode = value; }
            public float ratio { get => ps.trv.ratio; set => ps.trv.ratio = value; }
            public float minVertexDistance { get => ps.trv.minVertexDistance; set => ps.trv.minVertexDistance = value; }
            public MinMaxCurve lifetime { get => ps.trv.lifetime; set => ps.trv.lifetime = value; }
            public MinMaxCurve widthOverTrail { get => ps.trv.widthOverTrail; set => ps.trv.widthOverTrail = value; }
            public MinMaxGradient colorOverTrail { get => ps.trv.colorOverTrail; set => ps.trv.colorOverTrail = value; }
        }
    }
}
