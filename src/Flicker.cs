/*
 * Makes a sprite flicker after reset. Starting from transparent, it repeatedly fades white alpha
 * in over a random 0–1.2 s, fades it out over a random 0–0.5 s, then pauses for a random 0–1.2 s.
 * The cycle repeats while the object stays active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SELVARIA.Toolkit;
using Spine;
using Spine.Unity;
using UnityEngine;
using SELVARIA.UI;
using Logger = SELVARIA.Logger;

public class Flicker : MonoBehaviour, SELVARIA.Toolkit.IResetable {

	private SpriteRenderer r;

    void Awake() {
        r = GetComponent<SpriteRenderer>();
    }

    public void ResetContent() {
        r.color = Color.clear;
        StartCoroutine(FlickerAnim());
    }

	private IEnumerator FlickerAnim() {

	    while (gameObject.activeSelf) {
            var start = Time.time;
            var duration = UnityEngine.Random.Range(0f, 1.2f);
            var t = 0f;
            // Each loop exits on the first frame past its bound, so the last alpha written can be
            // slightly above 1 or below 0.
            while (t <= 1f) {
                Logger.LogWarning(t.ToString());
                t = (Time.time - start)/duration;
                r.color = new Color(1, 1, 1, t);
                yield return null;
            }
            duration = UnityEngine.Random.Range(0f, 0.5f);
            start = Time.time;
            while (t >= 0f) {
                t = 1-(Time.time - start) / duration;
                r.color = new Color(1, 1, 1, t);
                yield return null;
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1.2f));
        }
    }
}
