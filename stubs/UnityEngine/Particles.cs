// Stand-in for Unity's ParticleSystem and ParticleSystemRenderer: play state and emitted counts.
namespace UnityEngine;

public class ParticleSystem : Component
{
    public ParticleSystem() { }
    public ParticleSystem(IntPtr pointer) : base(pointer) { }
    bool _playing;
    public bool isPlaying => _playing && gameObject != null && gameObject.activeInHierarchy;
    public bool isStopped => !_playing;
    public int particleCount { get; private set; }
    public int emittedCount { get; private set; } // stand-in only: every particle emitted so far
    public int playCount { get; private set; }    // stand-in only: how often Play was called
    public void Play() => Play(true);
    public void Play(bool withChildren) { _playing = true; playCount++; if (withChildren) foreach (var c in Children()) c.Play(false); }
    public void Stop() => Stop(true);
    public void Stop(bool withChildren) { _playing = false; if (withChildren) foreach (var c in Children()) c.Stop(false); }
    public void Clear() => Clear(true);
    public void Clear(bool withChildren) { particleCount = 0; if (withChildren) foreach (var c in Children()) c.Clear(false); }
    public void Emit(int count) { if (count <= 0) return; particleCount += count; emittedCount += count; }
    IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this);
}

public class ParticleSystemRenderer : Renderer
{
    public ParticleSystemRenderer() { }
    public ParticleSystemRenderer(IntPtr pointer) : base(pointer) { }
}
