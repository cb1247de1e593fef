/*
 * Waits until SFXManager exists, registers each listed sound definition stamped with caseId, then
 * removes only this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SELVARIA;

public class SFXLoader : MonoBehaviour {
    public int caseId;
    public List<SFXDef> sfxs;
    void Awake() {
        StartCoroutine(WaitStart());
    }
    IEnumerator WaitStart() {
        while (SFXManager.Instance == null) { yield return null; }
        foreach (var n in sfxs) {
            n.caseId = caseId;
            SFXManager.Instance.AddSounds(n);
        }
        Destroy(this);
    }
}
