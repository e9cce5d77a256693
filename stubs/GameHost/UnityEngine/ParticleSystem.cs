// Stand-in for Unity's engine (UnityEngine): ParticleSystem keeping its main-module settings; no particles are simulated.
namespace UnityEngine
{
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public struct MinMaxCurve
    {
        public float constantMin, constantMax;
        public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
        public float constant { get => constantMax; set => constantMin = constantMax = value; }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    public struct MinMaxGradient
    {
        public Color colorMin, colorMax;
        public MinMaxGradient(Color color) { colorMin = colorMax = color; }
        public Color color { get => colorMax; set => colorMin = colorMax = value; }
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        internal float duration = 5f;
        internal bool loop = true;
        internal MinMaxCurve startLifetime = 5f;
        internal MinMaxGradient startColor = Color.white;
        internal ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;

        public MainModule main => new MainModule(this);
        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { }

        // Writes through to its ParticleSystem, as Unity's module structs do.
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public ParticleSystemScalingMode scalingMode { get => ps.scalingMode; set => ps.scalingMode = value; }
        }
    }
}
