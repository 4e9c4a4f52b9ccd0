// Stand-in for the engine's animation and particle components: they hold the parameters and settings set on
// them and play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new();
        public float speed { get; set; } = 1;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public static implicit operator MinMaxCurve(float value) => new MinMaxCurve { constant = value };
        }
        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public Burst(float time, short count) { this.time = time; this.count = count; }
        }
        // Each module is a view on the settings held by its system, as in the engine.
        public struct MainModule
        {
            internal ParticleSystem s;
            public bool loop { get => s.loop; set => s.loop = value; }
            public MinMaxCurve startLifetime { get => s.lifetime; set => s.lifetime = value; }
            public MinMaxCurve startSpeed { get => s.speed; set => s.speed = value; }
            public MinMaxCurve startSize { get => s.size; set => s.size = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
        }
        public struct EmissionModule
        {
            internal ParticleSystem s;
            public MinMaxCurve rateOverTime { get => s.rate; set => s.rate = value; }
            public MinMaxCurve rateOverDistance { get => s.distanceRate; set => s.distanceRate = value; }
            public void SetBursts(Burst[] bursts) => s.bursts = (Burst[])bursts.Clone();
        }
        public struct ShapeModule
        {
            internal ParticleSystem s;
            public float radius { get => s.radius; set => s.radius = value; }
        }
        // The optional modules (trails, sub-emitters, velocity, force, noise, collision) are only switched on or off.
        public struct ToggleModule
        {
            internal ParticleSystem s;
            internal int index;
            public bool enabled { get => s.modulesOn[index]; set => s.modulesOn[index] = value; }
        }

        bool loop = true;
        MinMaxCurve lifetime = 5, speed = 5, size = 1, rate = 10, distanceRate;
        int maxParticles = 1000;
        float radius = 1;
        Burst[] bursts = new Burst[0];
        readonly bool[] modulesOn = new bool[6];
        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule { s = this };
        public EmissionModule emission => new EmissionModule { s = this };
        public ShapeModule shape => new ShapeModule { s = this };
        public ToggleModule trails => new ToggleModule { s = this, index = 0 };
        public ToggleModule subEmitters => new ToggleModule { s = this, index = 1 };
        public ToggleModule velocityOverLifetime => new ToggleModule { s = this, index = 2 };
        public ToggleModule forceOverLifetime => new ToggleModule { s = this, index = 3 };
        public ToggleModule noise => new ToggleModule { s = this, index = 4 };
        public ToggleModule collision => new ToggleModule { s = this, index = 5 };

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) p.isPlaying = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p.isPlaying = false;
        }
    }
}
