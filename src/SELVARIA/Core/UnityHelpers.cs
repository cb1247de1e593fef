/*
 * Destroys every direct child of a GameObject or Transform; the GameObject overload forwards its
 * transform.
 */
using UnityEngine;

namespace SELVARIA.Core {
    public class UnityHelpers : MonoBehaviour {
        public static void DestroyChildren(GameObject obj) {
            DestroyChildren(obj.transform);
        }

        public static void DestroyChildren(Transform t) {
            for (int i = 0; i < t.childCount; i++) {
                Destroy(t.GetChild(i).gameObject);
            }
        }
    }
}
