// Stand-in for DOTween's DG.Tweening.ShortcutExtensions (package not available here).
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// The tween calls used; each applies its end value at once instead of animating over the duration.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static void DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            target.rotation = endValue;
        }
    }
}
