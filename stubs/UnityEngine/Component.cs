// Stand-in for the Unity engine (Component, Behaviour, MonoBehaviour, ScriptableObject): plain replacement so the game's code can run; not Unity's code.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Lookups go through the GameObject after a check that throws once the component is destroyed;
	/// a Behaviour's enabled change is passed to the engine, which runs OnEnable/OnDisable;
	/// coroutines join the engine's list, and a named one is found by reflection among
	/// parameterless methods returning IEnumerator.
	/// </summary>
	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, onEnabled, started;   // lifecycle state kept by the engine

		// true when the component counts as enabled (Behaviour overrides with its flag)
		internal virtual bool EnabledFlag => true;

		internal void Alive()
		{
			if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
		}

		public GameObject gameObject { get { Alive(); return go; } }
		public Transform transform { get { Alive(); return go?.tr; } }

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => gameObject.GetComponentsInChildren(t, includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;
		internal override bool EnabledFlag => enabledFlag;

		public bool enabled
		{
			get => enabledFlag;
			set { if (enabledFlag == value) return; enabledFlag = value; if (go != null) Engine.Touch(go, this); }
		}
		public bool isActiveAndEnabled => onEnabled;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
			if (go == null || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			for (var t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
					return StartCoroutine((IEnumerator)m.Invoke(this, null));
			}
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in Engine.coroutines)
				if (!c.done && c.owner == (object)this && c.routine == routine) { c.Stop(); return; }
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == (object)this) routine.Stop();
		}

		public void StopAllCoroutines() => Coroutine.StopAll(this);

		public static void print(object message) => Debug.Log(message);
	}

	public class ScriptableObject : Object { }
}
