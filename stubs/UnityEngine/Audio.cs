// Stand-in for Unity audio: AudioClip, AudioSource (PlayOneShot records what it played) and
// UnityEngine.Audio.AudioMixerGroup. Nothing is heard.
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }
        int _samples, _frequency;
        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, _samples = lengthSamples, _frequency = frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Stand-in only: every PlayOneShot this source played, in order.</summary>
        public List<(AudioClip Clip, float VolumeScale)> StandInPlayed { get; } = new();

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            StandInPlayed.Add((clip, volumeScale));
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>The stand-in level may make its own groups (new AudioMixerGroup { name = "SFX" }).</summary>
    public class AudioMixerGroup : Object { }
}
