// Stand-in for the Unity engine: particle systems (settings kept where something reads them, nothing simulated) and gradients.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Sphere, Cone }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    public struct GradientColorKey
    {
        public GradientColorKey(Color col, float time) { }
    }

    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time) { }
    }

    public class Gradient
    {
        /// <summary>
        /// The keys are ignored in this stub; Unity stores them so the gradient can be evaluated
        /// and read back through its colorKeys and alphaKeys.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; } = 2f;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // A constant or a random value between two constants.
        public struct MinMaxCurve
        {
            public float constantMax;
            public float constant { get { return constantMax; } set { constantMax = value; } }

            public MinMaxCurve(float constant) { constantMax = constant; }
            /// <summary>
            /// The minimum is dropped and only the maximum kept, so a random range reads back as
            /// its upper constant; Unity keeps both in constantMin and constantMax.
            /// </summary>
            public MinMaxCurve(float min, float max) { constantMax = max; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // A colour, a random colour between two, or a gradient.
        public struct MinMaxGradient
        {
            /// <summary>
            /// These constructors keep nothing, so a colour or gradient assigned to a system cannot
            /// be read back; Unity stores it in color, colorMin, colorMax or gradient.
            /// </summary>
            public MinMaxGradient(Color color) { }
            public MinMaxGradient(Color min, Color max) { }
            public MinMaxGradient(Gradient gradient) { }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        // Modules are views of the system: setting a module's property sets the system's value.
        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value; } }
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public MinMaxCurve gravityModifier { get { return ps.gravityModifier; } set { ps.gravityModifier = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return ps.simulationSpace; } set { ps.simulationSpace = value; } }
            public int maxParticles { get { return ps.maxParticles; } set { ps.maxParticles = Math.Max(0, value); } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public MinMaxCurve rateOverTime { get { return ps.rateOverTime; } set { ps.rateOverTime = value; } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

            public ParticleSystemShapeType shapeType { get { return ps.shapeType; } set { ps.shapeType = value; } }
            public float angle { get { return ps.shapeAngle; } set { ps.shapeAngle = value; } }
            public float radius { get { return ps.shapeRadius; } set { ps.shapeRadius = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get { return ps.colorEnabled; } set { ps.colorEnabled = value; } }
            public MinMaxGradient color { get { return ps.lifetimeColor; } set { ps.lifetimeColor = value; } }
        }

        // Unity's defaults for a new system.
        private bool loop = true, playing = true;
        private MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f, rateOverTime = 10f;
        private MinMaxGradient startColor = Color.white, lifetimeColor = Color.white;
        private ParticleSystemSimulationSpace simulationSpace;
        private int maxParticles = 1000;
        private bool colorEnabled;
        private ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        private float shapeAngle = 25f, shapeRadius = 1f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public bool isPlaying => playing && gameObject.activeInHierarchy;

        // A new system plays at once (play on awake).
        public void Play() { playing = true; }
        public void Emit(int count) { }
    }
}
