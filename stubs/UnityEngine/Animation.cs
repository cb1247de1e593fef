// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's code can run; not Unity's code.
// No animation data exists here: a host-side clip (name, length, events) plays on enable (the first, the default state) or on the trigger of its name, and fires its
// events on simulated time to the methods of that name on the object's MonoBehaviours.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public struct AnimatorStateInfo { }

	public class AnimationEvent
	{
		public float time;
		public string functionName, stringParameter;
	}

	public class AnimationClip : Object
	{
		readonly List<AnimationEvent> list = new List<AnimationEvent>();
		public float length { get; set; }   // host-side settable (Unity computes it from the curves)
		public AnimationEvent[] events => list.ToArray();
		public void AddEvent(AnimationEvent e) => list.Insert(list.FindLastIndex(x => x.time <= e.time) + 1, e);
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		// Host-side: the controller's clips; clips[0] is the default state.
		public List<AnimationClip> clips = new List<AnimationClip>();
		AnimationClip playing;
		float at;
		int next;

		public void SetTrigger(string name) { var c = clips.Find(x => x.name == name); if (c != null) Play(c); }
		void OnEnable() { if (clips.Count > 0) Play(clips[0]); }
		void Play(AnimationClip c) { playing = c; at = 0; next = 0; }

		void Update()
		{
			var c = playing;
			if (c == null) return;
			at += Time.deltaTime;
			var evs = c.events;
			while (playing == c && next < evs.Length && evs[next].time <= at) Send(c, evs[next++]);
			if (playing == c && at >= c.length && next >= evs.Length) playing = null;
		}

		// As SendMessage with the event's string: every MonoBehaviour's method of that name (public or private; one string or none).
		void Send(AnimationClip c, AnimationEvent e)
		{
			bool heard = false;
			foreach (var mb in GetComponents<MonoBehaviour>())
				for (var t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				{
					const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
					var m = t.GetMethod(e.functionName, f, null, new[] { typeof(string) }, null) ?? t.GetMethod(e.functionName, f, null, System.Type.EmptyTypes, null);
					if (m == null) continue;
					heard = true;
					try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { e.stringParameter }); }
					catch (TargetInvocationException x) { Engine.LogException(x.InnerException); }
					break;
				}
			if (!heard) Debug.LogError("'" + name + "' AnimationEvent '" + e.functionName + "' on animation '" + c.name + "' has no receiver! Are you missing a component?");
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		// Restarting the default clip; with no clip data it ends at once.
		public bool Play() => true;
		public IEnumerator GetEnumerator() { yield break; }
	}
}
