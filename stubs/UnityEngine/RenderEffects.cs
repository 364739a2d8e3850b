// Stands in for the Unity engine: lights, particle systems, animators and cloth. They keep their values and simulate nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1;
        public float shadowStrength = 1;
        public LightShadows shadows;
    }

    public class Cloth : Component
    {
        public bool enabled = true;
    }

    /// <summary>
    /// Emits no particles. It plays from Play until Stop; a system that does not loop also stops
    /// once main.duration seconds of game time have passed.
    /// </summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 velocity;
            public Vector3 rotation3D;
        }

        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public struct MainModule
        {
            internal ParticleSystem ps;

            public bool loop { get => ps.loop; set => ps.loop = value; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
            public float gravityModifierMultiplier { get => ps.gravityModifier; set => ps.gravityModifier = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value.constant; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem ps;

            public MinMaxCurve rateOverTime { get => ps.emissionRate; set => ps.emissionRate = value.constant; }
        }

        bool loop = true;
        float duration = 5;
        float startSpeed = 5;
        bool playing;
        float started;

        public float emissionRate = 10;
        public int maxParticles = 1000;
        public float startSize = 1;
        public Color startColor = Color.white;
        public float gravityModifier;
        public bool enableEmission = true;

        public MainModule main => new MainModule { ps = this };
        public EmissionModule emission => new EmissionModule { ps = this };

        public bool isPlaying => playing && (loop || Time.time - started < duration);
        public bool isStopped => !isPlaying;
        public bool isEmitting => isPlaying && enableEmission;

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                if (!p.isPlaying)
                {
                    p.playing = true;
                    p.started = Time.time;
                }
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                p.playing = false;
            }
        }

        public void Clear(bool withChildren = true) { }

        /// <summary>
        /// Unity's IsAlive stays true while emitted particles remain after Stop; with no particles
        /// here it just matches isPlaying.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => Systems(withChildren).Any(p => p.isPlaying);

        public int GetParticles(Particle[] particles) => 0;

        public void SetParticles(Particle[] particles, int size) { }
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        public bool IsName(string name) => this.name == name;
    }

    /// <summary>Keeps the parameters, layer weights and the state last played; runs no animation.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        string state;

        public float speed = 1;

        /// <summary>
        /// The animation events of the clips, as the scene's assets hold them: setting the trigger
        /// that starts a clip sends the event's function to the object's scripts.
        /// </summary>
        [System.Serializable]
        public class ClipEvent
        {
            public string trigger;
            public string function;
        }

        public List<ClipEvent> clipEvents = new List<ClipEvent>();

        /// <summary>
        /// Ignores layer and normalizedTime and keeps any name, so GetCurrentAnimatorStateInfo
        /// reports it for every layer, unlike Unity.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => state = stateName;

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            foreach (ClipEvent e in clipEvents.FindAll(e => e.trigger == name))
            {
                // Sends the function at once, while Unity sends an animation event only when
                // playback reaches the event's time in a later frame.
                gameObject.SendMessage(e.function, SendMessageOptions.DontRequireReceiver);
            }
        }
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetLayerWeight(int layer) => weights.TryGetValue(layer, out float w) ? w : layer == 0 ? 1 : 0;
        public void SetLayerWeight(int layer, float weight) => weights[layer] = weight;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { name = state };
    }

    public class AnimationState
    {
        public float speed = 1;
        public float time;
    }

    /// <summary>Keeps a state per clip name; plays nothing.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public WrapMode wrapMode;

        /// <summary>
        /// Makes a state for any name, and Play below always gives true; Unity gives null and false
        /// for a clip the component lacks.
        /// </summary>
        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : states[name] = new AnimationState();

        public bool Play(string animation)
        {
            _ = this[animation];
            return true;
        }
    }
}
