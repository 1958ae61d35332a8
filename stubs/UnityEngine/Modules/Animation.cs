// Stand-in for UnityEngine.Animator, AnimatorStateInfo and ParticleSystem (Unity engine): no drawing; they
// keep the state that the code plays and let its time run, so normalizedTime and isPlaying move on.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int hash, float normalizedTime, float length)
        {
            shortNameHash = hash; this.normalizedTime = normalizedTime; this.length = length;
        }
        public int shortNameHash { get; }
        public float normalizedTime { get; }
        public float length { get; }
        public bool IsName(string name)
        {
            if (Animator.StringToHash(name) == shortNameHash) return true;
            var dot = name.LastIndexOf('.');   // "Base Layer.State"
            return dot >= 0 && Animator.StringToHash(name.Substring(dot + 1)) == shortNameHash;
        }
    }

    /// <summary>One layer; a state lasts stateLength seconds (1 unless a data file sets it), so
    /// normalizedTime reaches 1 after that long at speed 1, and keeps growing as Unity's does.</summary>
    public class Animator : Behaviour, IModuleClock
    {
        public float stateLength = 1f;
        public float speed { get; set; } = 1f;
        int stateHash;
        float time;
        HashSet<int> triggers;
        int triggersOwner;   // a clone (another instance id) makes its own set

        /// <summary>CRC-32 of the name: stable across runs.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>Without a time, the state already playing goes on (as in Unity); else it starts there.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            ModuleClock.add(this);
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateNameHash == stateHash) return;
                normalizedTime = 0f;
            }
            stateHash = stateNameHash;
            time = normalizedTime * stateLength;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(stateHash, stateLength > 0f ? time / stateLength : 1f, stateLength);

        public void SetTrigger(int id)
        {
            if (triggersOwner != GetInstanceID()) { triggers = triggers == null ? new HashSet<int>() : new HashSet<int>(triggers); triggersOwner = GetInstanceID(); }
            triggers.Add(id);
        }

        void OnEnable() => ModuleClock.add(this);

        bool IModuleClock.tick(float dt)
        {
            if (enabled && gameObject.activeInHierarchy) time += dt * speed;
            return true;
        }
    }

    /// <summary>Keeps Play/Stop; a run lasts `duration` seconds (at simulationSpeed) unless it loops.
    /// Play on awake: it starts whenever its object becomes active, as Unity's does.</summary>
    public class ParticleSystem : Component, IModuleClock
    {
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        /// <summary>Writes through to its ParticleSystem, as Unity's module struct does.</summary>
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public MinMaxCurve startRotation { get => ps.startRotation; set => ps.startRotation = value; }
        }

        public float duration = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float simulationSpeed = 1f;
        public MinMaxGradient startColor = new MinMaxGradient(Color.white);
        public MinMaxCurve startRotation;
        bool playing;
        float time;

        public MainModule main => new MainModule(this);
        public bool isPlaying => playing;
        public bool IsAlive(bool withChildren = true)
        {
            if (!withChildren) return playing;
            foreach (var ps in GetComponentsInChildren<ParticleSystem>()) if (ps.playing) return true;
            return false;
        }
        public void Play(bool withChildren = true)
        {
            if (withChildren) { foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.Play(false); return; }
            ModuleClock.add(this);
            if (!playing) { playing = true; time = 0f; }
        }
        public void Stop(bool withChildren = true)
        {
            if (withChildren) { foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.Stop(false); return; }
            playing = false;
        }

        // sent by the engine when the object becomes active / inactive
        void OnEnable() { ModuleClock.add(this); if (playOnAwake) { playing = true; time = 0f; } }
        void OnDisable() => playing = false;

        bool IModuleClock.tick(float dt)
        {
            if (playing && gameObject.activeInHierarchy)
            {
                time += dt * simulationSpeed;
                if (!loop && time >= duration) playing = false;
            }
            return true;
        }
    }
}
