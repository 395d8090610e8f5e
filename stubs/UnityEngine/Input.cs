// Stand-in for Unity's UnityEngine.Input (engine not available here): touches are fed by the host.
namespace UnityEngine
{
    public static class Input
    {
        public static Touch[] touches { get; set; } = new Touch[0];

        public static Touch GetTouch(int index) => touches[index];
    }
}
