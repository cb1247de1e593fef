// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's code can run; not Unity's code.
// No animation data exists here: the Animator records triggers and the host says when a state is left.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		// Host-side: every trigger set, in order, and the last one.
		public readonly List<string> triggers = new List<string>();
		public string lastTrigger => triggers.Count > 0 ? triggers[triggers.Count - 1] : null;
		// Host-side: the state machine behaviours of the controller's states.
		public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

		public void SetTrigger(string name) => triggers.Add(name);
		public void ResetTrigger(string name) => triggers.Remove(name);

		// Host-side: the current state of layerIndex ends; its behaviours get OnStateExit.
		public void ExitState(int layerIndex = 0)
		{
			foreach (var b in behaviours.ToArray()) b.OnStateExit(this, new AnimatorStateInfo { normalizedTime = 1 }, layerIndex);
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		public bool isPlaying => false;
		// Restarting the default clip; with no clip data it ends at once.
		public bool Play() => true;
		public IEnumerator GetEnumerator() { yield break; }
	}
}
