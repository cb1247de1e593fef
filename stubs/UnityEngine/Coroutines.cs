// Stand-in for the Unity engine (coroutines and yield instructions): plain replacement so the game's code can run; not Unity's code.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	// done by the engine or a stand-in; isDone turns true on a later frame
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal int yieldFrame, endFrame;
		internal double until;
		internal bool done;

		Coroutine() { }

		// runs to the first yield at once
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, routine = routine };
			Engine.coroutines.Add(c);
			c.Advance();
			return c;
		}

		internal void Stop() => done = true;

		internal static void StopAll(MonoBehaviour mb)
		{
			foreach (var c in Engine.coroutines) if (c.owner == (object)mb) c.done = true;
		}

		void Advance()
		{
			bool more;
			try { more = routine.MoveNext(); }
			catch (Exception e) { Engine.LogException(e); more = false; }
			if (done) return;
			if (!more) { done = true; return; }
			var y = routine.Current;
			yieldFrame = Engine.frame;
			wait = y;
			if (y is WaitForSeconds w) until = Engine.time + w.seconds;
			else if (y is WaitForEndOfFrame) endFrame = Engine.inEndOfFrame ? Engine.frame + 1 : Engine.frame;
			else if (y is IEnumerator e && !(y is CustomYieldInstruction)) wait = Start(owner, e);
		}

		bool Ready(bool endOfFrame)
		{
			if (done) return false;
			if (Object.Dead(owner)) { done = true; return false; }
			if (endOfFrame) return wait is WaitForEndOfFrame && Engine.frame >= endFrame;
			if (wait is WaitForEndOfFrame || Engine.frame <= yieldFrame) return false;
			switch (wait)
			{
				case WaitForSeconds _: return Engine.time >= until - 1e-6;
				case Coroutine k: return k.done;
				case AsyncOperation a: return a.isDone;
				case CustomYieldInstruction y:
					try { return !y.keepWaiting; }
					catch (Exception e) { Engine.LogException(e); return true; }
				default: return true;
			}
		}

		// resumes every coroutine whose wait is over; a parent whose child just finished resumes in the same pass
		internal static void Pass(bool endOfFrame)
		{
			Engine.inEndOfFrame = endOfFrame;
			var snap = Engine.coroutines.ToArray();
			for (bool progress = true; progress;)
			{
				progress = false;
				foreach (var c in snap)
					if (c.Ready(endOfFrame)) { c.Advance(); progress = true; }
			}
			Engine.inEndOfFrame = false;
		}
	}
}
