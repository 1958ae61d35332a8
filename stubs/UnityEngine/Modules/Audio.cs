// Stand-in for UnityEngine.AudioClip, AudioSource and UnityEngine.Audio.AudioMixer (Unity engine):
// silent; a source "plays" for its clip's length (divided by pitch) and keeps what the code sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour, IModuleClock
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public bool loop { get; set; }
        float remaining;
        public bool isPlaying => remaining > 0f;

        public void Play()
        {
            if (clip == null) return;
            remaining = loop ? float.PositiveInfinity : clip.length;
            ModuleClock.add(this);
        }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            remaining = System.Math.Max(remaining, clip.length);
            ModuleClock.add(this);
        }
        public void Stop() => remaining = 0f;
        void OnDisable() => remaining = 0f;

        bool IModuleClock.tick(float dt)
        {
            // sound runs in real time, whatever Time.timeScale is
            if (remaining > 0f && enabled && gameObject.activeInHierarchy) remaining -= Time.unscaledDeltaTime * pitch;
            return true;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Exposed parameters kept by name.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
