// Stand-in for Unity's UnityEngine.ParticleSystem (engine not available here): only its playing state; it brings its renderer along.
namespace UnityEngine
{
    [RequireComponent(typeof(Renderer))]
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
