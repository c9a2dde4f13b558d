// Stand-in for Unity's ParticleSystem and ParticleSystemRenderer: play state (nothing is drawn).
namespace UnityEngine;

public class ParticleSystem : Component
{
    bool _playing;
    public bool isPlaying => _playing && gameObject != null && gameObject.activeInHierarchy;
    public int playCount { get; private set; }    // stand-in only: how often Play was called
    // Like Unity, Play and Stop reach the child systems too.
    public void Play() { foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) { p._playing = true; p.playCount++; } }
    public void Stop() { foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) p._playing = false; }
}

public class ParticleSystemRenderer : Renderer { }
