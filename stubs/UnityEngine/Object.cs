// Stand-in for the Unity engine (UnityEngine.Object): plain replacement so the game's code can run; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		internal int id = ++lastId;
		internal string _name;
		internal bool destroyed, destroyPending;

		public string name
		{
			get { var c = this as Component; return c != null ? c.go?._name : _name; }
			set { var c = this as Component; if (c != null) { if (c.go != null) c.go._name = value; } else _name = value; }
		}

		public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other == null ? destroyed : other is Object o && this == o;
		public override int GetHashCode() => id;

		internal static bool Dead(Object o) => (object)o == null || o.destroyed;
		public static bool operator ==(Object x, Object y)
		{
			bool a = Dead(x), b = Dead(y);
			return a || b ? a && b : ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => !Dead(exists);

		// Destroy -----------------------------------------------------------------------------------------
		public static void Destroy(Object obj) => Engine.Destroy(obj, false, false);
		public static void DestroyImmediate(Object obj) => Engine.Destroy(obj, true, false);
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.Destroy(obj, true, allowDestroyingAssets);

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.go;
			if (Dead(go) || go.asset) return;
			if ((object)go.tr.parentT != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go.sceneData = SceneManagement.SceneManager.ddol;
		}

		// Find --------------------------------------------------------------------------------------------
		public static Object FindObjectOfType(Type type)
		{
			foreach (var o in Live(type)) return o;
			return null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>(Live(type));
			var arr = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			found.CopyTo(arr);
			return arr;
		}
		public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));

		// live objects on active GameObjects, in creation order (assets excluded)
		static IEnumerable<Object> Live(Type type)
		{
			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				foreach (var go in Engine.objects.ToArray())
					if (!go.destroyed && go.activeInHierarchy) yield return go;
			}
			foreach (var c in Engine.components.ToArray())
				if (!c.destroyed && type.IsInstanceOfType(c) && c.go.activeInHierarchy) yield return c;
		}

		// Instantiate -------------------------------------------------------------------------------------
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, default);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
			=> (T)Clone(original, null, true, position, rotation);

		static Object Clone(Object original, Transform parent, bool stays, Vector3? pos, Quaternion rot)
		{
			if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.go;
			if (srcGo == null)
			{
				// a plain asset (texture, scriptable object...): field-wise copy with own arrays and lists
				var copy = (Object)original.MemberwiseClone();
				copy.id = ++lastId;
				copy.destroyPending = false;
				for (var t = copy.GetType(); t != typeof(Object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly && (f.FieldType.IsArray || IsList(f.FieldType)) && f.GetValue(copy) != null)
							f.SetValue(copy, Serializer.Copy(f.GetValue(copy), NewMap(), 0));
				copy._name = original._name + "(Clone)";
				return copy;
			}
			var map = NewMap();
			Engine.BeginDefer();
			GameObject root;
			try
			{
				root = CloneTree(srcGo, map);
				root._name = srcGo._name + "(Clone)";
				foreach (var pair in map)
					if (pair.Key is Component c && !(c is Transform)) Serializer.CopyFields(c, pair.Value, map);
				if ((object)parent != null) root.tr.SetParent(parent, stays);
				if (pos.HasValue) { root.tr.position = pos.Value; root.tr.rotation = rot; }
			}
			finally { Engine.EndDefer(); }
			return original is Component ? map[original] : root;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src._name, src.tr is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			go.activeSelfFlag = src.activeSelfFlag;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			go.tr.CopyFrom(src.tr);
			map[src.tr] = go.tr;
			foreach (var c in src.comps)
			{
				if (c is Transform) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
				go.Attach(n);
				map[c] = n;
			}
			foreach (var child in src.tr.children)
			{
				var k = CloneTree(child.go, map);
				k.tr.parentT = go.tr;
				go.tr.children.Add(k.tr);
			}
			return go;
		}

		internal static Dictionary<Object, Object> NewMap() => new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
		internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
	}

	// Unity's serialization rules, as used by Instantiate
	internal static class Serializer
	{
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
		static readonly object Skip = new object();

		static FieldInfo[] Fields(Type type)
		{
			lock (cache)
			{
				if (cache.TryGetValue(type, out var fs)) return fs;
				var list = new List<FieldInfo>();
				for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !f.IsLiteral)
							list.Add(f);
				return cache[type] = list.ToArray();
			}
		}

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (var f in Fields(src.GetType()))
			{
				var v = f.GetValue(src) ?? Empty(f.FieldType);   // Unity's serializer leaves no array, list or serializable class null
				v = Copy(v, map, depth);
				if (v != Skip) f.SetValue(dst, v);
			}
		}

		static object Empty(Type t)
		{
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (Object.IsList(t) || (t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
				&& t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)) return Activator.CreateInstance(t);
			return null;
		}

		internal static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			var t = v.GetType();
			// Any struct is returned whole here, with all its fields. Unity serializes only
			// built-in and [Serializable] structs, and only their serialized fields. So in a Unity
			// copy, a field of another struct type comes out default.
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
			if (depth > 10) return Skip;
			if (v is Array a)
			{
				var n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { var e = Copy(a.GetValue(i), map, depth + 1); n.SetValue(e == Skip ? null : e, i); }
				return n;
			}
			if (Object.IsList(t))
			{
				var src = (IList)v; var n = (IList)Activator.CreateInstance(t);
				foreach (var x in src) { var e = Copy(x, map, depth + 1); n.Add(e == Skip ? null : e); }
				return n;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(v is IDictionary))
			{
				object n;
				try { n = Activator.CreateInstance(t, true); }
				catch (MissingMethodException) { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return Skip;
		}
	}
}
