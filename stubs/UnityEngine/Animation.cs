// Stand-in for the engine's animation and particle components. An animator plays its clips (the prefab's data) in
// the controller's plainest form: a clip loops while its bool parameter is true, at its float parameter times the
// animator's speed, and at its event's time calls the event's method on the object's behaviours. Particles play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [Serializable]
        class Clip
        {
            public string whileBool, speedFloat, eventMethod;
            public float length, eventTime;
            [NonSerialized] public float time;
            /// <summary>How many times the clip, played time seconds, has passed its event.</summary>
            public int Passed() => time < eventTime ? 0 : (int)((time - eventTime) / length) + 1;
        }

        static readonly List<Animator> playing = new();
        readonly Dictionary<string, object> parameters = new();
        [SerializeField] List<Clip> clips = new();
        public float speed { get; set; } = 1;
        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
            if (value && !playing.Contains(this)) playing.Add(this);
        }
        public void SetFloat(string name, float value) => parameters[name] = value;

        /// <summary>Plays the frame's time on each animator a bool set playing (the loop calls it after Update, as the engine animates).</summary>
        internal static void Animate()
        {
            foreach (var a in playing.ToArray())
            {
                if (a.destroyed) { playing.Remove(a); continue; }
                if (!a.isActiveAndEnabled) continue;
                bool any = false;
                foreach (var c in a.clips)
                {
                    if (!(a.parameters.GetValueOrDefault(c.whileBool) is true)) { c.time = 0; continue; }
                    any = true;
                    int before = c.Passed();
                    c.time += Time.deltaTime * a.speed * (a.parameters.GetValueOrDefault(c.speedFloat) as float? ?? 1);
                    for (int i = before; i < c.Passed(); i++)
                        foreach (var mb in a.GetComponents<MonoBehaviour>()) StandInLoop.CallMethod(mb, c.eventMethod);
                }
                if (!any) playing.Remove(a);
            }
        }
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
