// Stand-in for Unity's UnityEngine.Screen (engine not available here): the size of the window, set by the host.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
