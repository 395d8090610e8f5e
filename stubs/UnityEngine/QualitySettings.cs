// Stand-in for Unity's UnityEngine.QualitySettings (engine not available here): the levels of a default project.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int s_level = 3;

        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        public static int GetQualityLevel() => s_level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_level = System.Math.Clamp(index, 0, names.Length - 1);
    }
}
