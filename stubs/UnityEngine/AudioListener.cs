// Stand-in for Unity's UnityEngine.AudioListener (engine not available here).
namespace UnityEngine
{
    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }
}
