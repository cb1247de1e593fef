/*
 * Pops an object in when reset. Its scale grows from 10% to 120% of the scale recorded in Awake
 * over 0.2 s, then settles back to that scale over another 0.2 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SELVARIA;
using SELVARIA.UI;

namespace SELVARIA.Proto {
    public class BounceOnAR : MonoBehaviour, Toolkit.IResetable {
        public void ResetContent() {
            StartCoroutine(BounceAnim());
        }

        IEnumerator BounceAnim() {
            var midScale = startScale * 1.2f;
            float t = 0;
            float startTime = Time.time;
            float bounceTime = 0.2f;

            Vector3 smallScale = startScale * 0.1f;

            while (t < 1f) {
                t = (Time.time - startTime) / bounceTime;
                // Vector3.Lerp clamps t, so the frame where t passes 1 lands exactly on midScale.
                gameObject.transform.localScale = Vector3.Lerp(smallScale, midScale, t);
                yield return null;
            }
            startTime = Time.time;
            t = 0;
            while (t < 1f) {
                t = (Time.time - startTime) / bounceTime;
                gameObject.transform.localScale = Vector3.Lerp(midScale, startScale, t);
                yield return null;
            }
        }

        Vector3 startScale;

        void Awake() {
            // Recorded once, so repeated resets return to the Awake scale rather than a mid-bounce
            // scale.
            startScale = gameObject.transform.localScale;
        }
    }
}
