using TouchScript.Hit;
using TouchScript.Layers;
using UnityEngine;

namespace TouchScript.Utils
{
    /// <summary>
    /// Utility methods to work on touches.
    /// </summary>
    public static class TouchUtils
    {
        /// <summary>
        /// Checks if the <see cref="Target"/> of a touch is on a <see cref="Transform"/> target or its child.
        /// </summary>
        /// <param name="touch">Touch.</param>
        /// <param name="target"><see cref="Transform"/> to test.</param>
        public static bool IsTouchOnTarget(TouchPoint touch, Transform target)
        {
            // Any null input counts as not on target instead of throwing.
            if (touch == null || touch.Layer == null || target == null) return false;

            TouchHit hit;
            var result = touch.Layer.Hit(touch.Position, out hit);
            if (result == TouchLayer.LayerHitResult.Hit)
            {
                // A hit on the target itself or on any descendant counts.
                if (target == hit.Transform || hit.Transform.IsChildOf(target))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the <see cref="Target"/> of a touch is on the <see cref="Transform"/> recorded when the <paramref name="touch"/> began.
        /// </summary>
        /// <param name="touch">Touch to test.</param>
        public static bool IsTouchOnTarget(TouchPoint touch)
        {
            if (touch == null) return false;
            // Uses the target recorded when the touch began, so a finger that slid off it reports
            // false.
            return IsTouchOnTarget(touch, touch.Target);
        }
    }
}
