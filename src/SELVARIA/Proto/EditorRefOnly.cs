/*
 * Destroys its whole GameObject on Awake, so it never stays in play.
 */
using UnityEngine;

namespace SELVARIA.Proto {
    public class EditorRefOnly : MonoBehaviour {

        void Awake() {
            Destroy(gameObject);
        }
    }
}
