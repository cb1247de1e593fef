using SELVARIA.Toolkit;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// This component will reset spine and animation upon room load for 
/// a reset button.
/// </summary>
public class ResetSpine : MonoBehaviour, IResetable
{
    public void ResetContent()
    {
        SkeletonAnimation skelAnim = GetComponent<SkeletonAnimation>();
        // Every level is checked because an unassigned skeleton asset leaves these null.
        if (skelAnim != null && skelAnim.skeleton != null && skelAnim.skeleton.data != null)
        {
            // The first animation in the skeleton data is used as the reset pose; with no
            // animations the Spine part is skipped.
            if (skelAnim.skeleton.data.animations.Count > 0)
            {
                // Track 0 is replaced, keeping whatever loop setting the component already has.
                skelAnim.state.SetAnimation(0, skelAnim.skeleton.data.animations.Items[0], skelAnim.loop);
            }
        }

        Animation anim = GetComponent<Animation>();
        if (anim != null)
        {
            // Restarts the legacy Animation's default clip, if it has one.
            anim.Play();
        }
    }
}
