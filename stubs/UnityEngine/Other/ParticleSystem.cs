// Stand-in for Unity's ParticleSystem (Unity is not available here): no particles; it keeps its playing state, emission and start colour.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            public float time;
            public MinMaxCurve count;

            public Burst(float time, MinMaxCurve count)
            {
                this.time = time;
                this.count = count;
            }
        }

        // Modules are views that write through to their system, as in Unity.
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rateOverTime { set => system.rateOverTime = value; }
            public void SetBurst(int index, Burst burst) => system.bursts[index] = burst;
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        MinMaxCurve rateOverTime;
        MinMaxGradient startColor;
        readonly Dictionary<int, Burst> bursts = new Dictionary<int, Burst>();
        public bool isPlaying { get; private set; }

        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop(bool withChildren = true) => isPlaying = false;
        /// <summary>
        /// Clear does nothing in this stub, while Unity's Clear removes every particle the system
        /// holds.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// IsAlive here only mirrors isPlaying, so it turns false at Stop, while Unity stays alive
        /// until the remaining particles die out.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => isPlaying;
        public void TriggerSubEmitter(int subEmitterIndex) { }
    }
}
