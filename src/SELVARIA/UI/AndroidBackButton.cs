/*
 * Routes each Escape key press, which Unity reports for Android's back key, to the shared
 * BackButton's Hit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
    public class AndroidBackButton : MonoBehaviour {

        void Update() {

            if (Input.GetKeyDown(KeyCode.Escape)) {
                BackButton.Instance.Hit();
            }
        }
    }
}
