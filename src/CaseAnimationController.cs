using System.Collections;
using UnityEngine;

// Base controller for case animation sequences.
public abstract class CaseAnimationController : MonoBehaviour {
    /// <summary>
    /// Must match the trigger parameter name in the Animator controller.
    /// </summary>
    private const string openTrigger = "open";
    private const string closeTrigger = "close";

    // The animator that controls the animations.
    protected Animator anim;

    /// <summary>
    /// WaitForAnim yields once per frame until this is true. It is cleared before the trigger fires
    /// so a leftover true cannot end the wait at once. Reset clears it too.
    /// </summary>
    private bool opened;

    // Before the first update.
    protected virtual void Awake() {
        // Get components.
        anim = GetComponent<Animator>();
    }

    // Waits for the animation to end.
    protected IEnumerator WaitForAnim() {
        // Reset attributes.
        opened = false;

        // Start animation.
        anim.SetTrigger(openTrigger);

        // Wait for animation to finish.
        while (!opened) yield return null;

        // Reset attributes.
        opened = false;
    }

    // Resets the controller to its base state.
    public virtual void Reset() {
        // Reset flags.
        opened = false;

        // Stop ongoing coroutines.
        StopAllCoroutines();
    }

    // Triggers an event. An animation event ends WaitForAnim.
    public virtual void TriggerEvent(string name) { opened = true; }
}
