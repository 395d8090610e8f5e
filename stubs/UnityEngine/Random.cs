// Stand-in for Unity's UnityEngine.Random (engine not available here).
namespace UnityEngine
{
    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive > minInclusive ? System.Random.Shared.Next(minInclusive, maxExclusive) : minInclusive;

        /// <summary>
        /// Never returns the maximum, which Unity's float Range can return.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * (float)System.Random.Shared.NextDouble();
    }
}
