using UnityEngine;

namespace TouchScript.Utils
{
    internal static class TransformUtils
    {
        /// <summary>
        /// Translated a point defined in <paramref name="transform"/> global space to the <paramref name="transform"/> parent space.
        /// If the <paramref name="transform"/> has no parent the <paramref name="global"/> point is returned intact.
        /// </summary>
        public static Vector3 GlobalToLocalPosition(Transform transform, Vector3 global)
        {
            if (transform.parent == null) return global;
            return transform.parent.InverseTransformPoint(global);
        }

        /// <summary>
        /// Translated a direction defined in <paramref name="transform"/> global space to the <paramref name="transform"/> parent space.
        /// If the <paramref name="transform"/> has no parent the <paramref name="global"/> direction is returned intact.
        /// </summary>
        public static Vector3 GlobalToLocalDirection(Transform transform, Vector3 global)
        {
            if (transform.parent == null) return global;
            return transform.parent.InverseTransformDirection(global);
        }

        /// <summary>
        /// Translated a vector defined in <paramref name="transform"/> global space to the <paramref name="transform"/> parent space.
        /// If the <paramref name="transform"/> has no parent the <paramref name="global"/> vector is returned intact.
        /// </summary>
        public static Vector3 GlobalToLocalVector(Transform transform, Vector3 global)
        {
            // Walks up to the root first, then undoes each parent's rotation and scale on the way
            // back down. This ignores position, so it suits offsets rather than points.
            var parent = transform.parent;
            if (parent == null) return global;
            var scale = parent.localScale;
            var vector = GlobalToLocalVector(parent, global);
            vector = (Quaternion.Inverse(parent.localRotation))*vector;
            // A zero scale axis would divide by zero; that component becomes 0 instead.
            vector.x = Mathf.Approximately(scale.x, 0) ? 0 : vector.x/scale.x;
            vector.y = Mathf.Approximately(scale.y, 0) ? 0 : vector.y/scale.y;
            vector.z = Mathf.Approximately(scale.z, 0) ? 0 : vector.z/scale.z;
            return vector;
        }
    }
}
