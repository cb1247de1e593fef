/*
 * Projects a 2D screen position onto a plane, either along a camera's view ray or along world +Z
 * from the raw position.
 */
using UnityEngine;

namespace TouchScript.Utils
{
    /// <summary>
    /// Methods for canvas projection calculation.
    /// </summary>
    public static class ProjectionUtils
    {
        public static Vector3 CameraToPlaneProjection(Vector2 position, Camera camera, Plane projectionPlane)
        {
            float distance = 0;
            Ray ray = camera.ScreenPointToRay(position);
            var intersects = projectionPlane.Raycast(ray, out distance);

            // A false Raycast with a distance near 0 means the ray runs parallel to the plane. The
            // fallback is the plane point closest to the world origin. A ray pointing away gets a
            // negative distance and still yields the hit behind its origin.
            if (!intersects && Mathf.Approximately(distance, 0))
            {
                return -projectionPlane.normal * projectionPlane.GetDistanceToPoint(Vector3.zero);
            }
            return ray.origin + ray.direction * distance;
        }

        public static Vector3 ScreenToPlaneProjection(Vector2 position, Plane projectionPlane)
        {
            float distance = 0;
            Ray ray = new Ray(position, Vector3.forward);
            var intersects = projectionPlane.Raycast(ray, out distance);

            if (!intersects && Mathf.Approximately(distance, 0))
            {
                return -projectionPlane.normal * projectionPlane.GetDistanceToPoint(Vector3.zero);
            }
            // The ray points along +Z, so only z changes and x and y stay those of the position.
            return ray.origin + new Vector3(0, 0, distance);
        }
    }
}
