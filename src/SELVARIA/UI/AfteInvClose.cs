/*
 * Logs a message whenever the animator exits the attached state.
 */
using UnityEngine;

namespace SELVARIA.UI
{
  public class AfteInvClose : StateMachineBehaviour
  {
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      Logger.Log("Over?");
    }
  }
}
