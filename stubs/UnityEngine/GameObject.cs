// Stand-in for the Unity engine (GameObject): plain replacement so the game's code can run; not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal Transform tr;
		internal bool activeSelfFlag = true;
		internal bool asset;                 // part of a prefab asset: no lifecycle, not found, in no scene
		internal SceneData sceneData;        // meaningful on roots; children belong to their root's scene

		/// <summary>
		/// Any string is accepted as a tag in this stub. Unity instead throws when the tag is not
		/// defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept as the layer here. Unity accepts only 0 to 31 and reports an error for
		/// other values.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		public GameObject(string name, params Type[] components)
		{
			_name = name;
			sceneData = Engine.CreationScene();
			asset = sceneData == SceneManager.assets;
			if (!asset) Engine.objects.Add(this);
			tr = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			Attach(tr);
			foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		internal void Alive()
		{
			if (destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
		}

		public Transform transform { get { Alive(); return tr; } }

		public bool activeSelf => activeSelfFlag;
		public bool activeInHierarchy
		{
			get { for (var t = tr; (object)t != null; t = t.parentT) if (!t.go.activeSelfFlag) return false; return true; }
		}

		public void SetActive(bool value)
		{
			Alive();
			if (activeSelfFlag == value) return;
			activeSelfFlag = value;
			Engine.TouchTree(this);
		}

		// components ------------------------------------------------------------------------------------
		internal void Attach(Component c)
		{
			c.go = this;
			comps.Add(c);
			if (asset) return;
			Engine.components.Add(c);
			if (!(c is Transform)) Engine.Touch(this, c);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			Alive();
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(tr is RectTransform)) tr.ReplaceWith(new RectTransform());
				return type.IsInstanceOfType(tr) ? tr : null;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in comps) if (c is T t) return t;
			return default;
		}
		public Component GetComponent(Type type)
		{
			foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			var l = new List<T>();
			foreach (var c in comps) if (c is T t) l.Add(t);
			return l.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			foreach (var c in InChildren(typeof(T), false)) return (T)(object)c;
			return default;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var l = new List<T>();
			foreach (var c in InChildren(typeof(T), includeInactive)) l.Add((T)(object)c);
			return l.ToArray();
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var l = new List<Component>(InChildren(type, includeInactive));
			var a = (Component[])Array.CreateInstance(typeof(Component).IsAssignableFrom(type) ? type : typeof(Component), l.Count);
			l.CopyTo(a);
			return a;
		}
		public T GetComponentInParent<T>()
		{
			for (var t = tr; (object)t != null; t = t.parentT)
				if (t.go.activeInHierarchy) foreach (var c in t.go.comps) if (c is T r) return r;
			return default;
		}

		// depth first, self first; skips inactive objects unless asked
		IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			Alive();
			var stack = new Stack<Transform>();
			stack.Push(tr);
			while (stack.Count > 0)
			{
				var t = stack.Pop();
				if (!includeInactive && !t.go.activeInHierarchy) continue;
				foreach (var c in t.go.comps.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
				for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
			}
		}

		// find ------------------------------------------------------------------------------------------
		public static GameObject Find(string name)
		{
			var parts = name.Split('/');
			foreach (var go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy || go._name != parts[parts.Length - 1]) continue;
				var t = go.tr;
				int i = parts.Length - 2;
				for (; i >= 0 && parts[i] != ""; i--)
				{
					t = t.parentT;
					if ((object)t == null || t.go._name != parts[i]) break;
				}
				if (i < 0 || (parts[i] == "" && (object)t.parentT == null)) return go;
			}
			return null;
		}
	}
}
