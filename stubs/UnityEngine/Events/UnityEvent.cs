// Stand-in for the Unity engine (UnityEngine.Events): plain replacement so the game's code can run; not Unity's code.
// Persistent listeners (what the inspector would wire) are serialized (target, method name) pairs, so they survive
// Object.Instantiate; runtime listeners (AddListener) are not serialized, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		// Host-side: wires target.methodName (public or private; no argument, or the event's one argument).
		public void AddPersistentListener(Object target, string methodName)
			=> (m_PersistentCalls ??= new List<PersistentCall>()).Add(new PersistentCall { target = target, methodName = methodName });

		protected void InvokePersistent(object[] args)
		{
			if (m_PersistentCalls == null) return;
			foreach (var call in m_PersistentCalls.ToArray())
			{
				if (call.target == null || string.IsNullOrEmpty(call.methodName)) continue;
				MethodInfo m = Find(call.target.GetType(), call.methodName, args);
				if (m == null) { Debug.LogError("Invalid method " + call.methodName + " on " + call.target.GetType().Name); continue; }
				try { m.Invoke(call.target, m.GetParameters().Length == 0 ? null : args); }
				catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
		}

		static MethodInfo Find(Type type, string name, object[] args)
		{
			for (var t = type; t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					var ps = m.GetParameters();
					if (ps.Length == 0 || (ps.Length == 1 && args.Length == 1 && (args[0] == null || ps[0].ParameterType.IsInstanceOfType(args[0])))) return m;
				}
			return null;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> m_Calls;

		public void AddListener(UnityAction call) => (m_Calls ??= new List<UnityAction>()).Add(call);
		public void RemoveListener(UnityAction call) => m_Calls?.Remove(call);

		public void Invoke()
		{
			InvokePersistent(Array.Empty<object>());
			if (m_Calls != null) foreach (var c in m_Calls.ToArray()) c();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		List<UnityAction<T0>> m_Calls;

		public void AddListener(UnityAction<T0> call) => (m_Calls ??= new List<UnityAction<T0>>()).Add(call);
		public void RemoveListener(UnityAction<T0> call) => m_Calls?.Remove(call);

		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			if (m_Calls != null) foreach (var c in m_Calls.ToArray()) c(arg0);
		}
	}
}
