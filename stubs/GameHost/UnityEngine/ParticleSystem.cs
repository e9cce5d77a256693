// Stand-in for Unity's engine (UnityEngine): ParticleSystem keeping the main-module settings read back; no particles are simulated.
namespace UnityEngine
{
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public struct MinMaxCurve
    {
        public float constantMin, constantMax;
        public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    public struct MinMaxGradient
    {
        public Color colorMin, colorMax;
        public MinMaxGradient(Color color) { colorMin = colorMax = color; }
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        internal float duration = 5f;
        internal MinMaxCurve startLifetime = 5f;

        public MainModule main => new MainModule(this);
        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { }

        // Writes through to its ParticleSystem, as Unity's module structs do.
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; }
            /// <summary>
            /// The loop, startColor and scalingMode values set through this module are dropped,
            /// while in Unity the module writes them to its system.
            /// </summary>
            public bool loop { set { } }
            public MinMaxCurve startLifetime { get => ps.startLifetime; }
            public MinMaxGradient startColor { set { } }
            public ParticleSystemScalingMode scalingMode { set { } }
        }
    }
}
