// Stand-in for the Unity engine (Transform, RectTransform): plain replacement so the game's code can run; not Unity's code.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 lp;
		internal Quaternion lr = Quaternion.identity;
		internal Vector3 ls = Vector3.one;

		internal Transform() { }

		internal virtual Vector3 GetLocalPosition() => lp;
		internal virtual void SetLocalPosition(Vector3 v) => lp = v;

		public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value.x, value.y, value.z); }

		public Vector3 position
		{
			get => (object)parentT != null ? parentT.TransformPoint(localPosition) : localPosition;
			set => localPosition = (object)parentT != null ? parentT.InverseTransformPoint(value) : value;
		}
		public Quaternion rotation
		{
			get => (object)parentT != null ? parentT.rotation * lr : lr;
			set => lr = (object)parentT != null ? Quaternion.Inverse(parentT.rotation) * value : value;
		}
		/// <summary>
		/// Scales multiply per axis and ignore the child's rotation: a parent scaled (2,1,1) with a
		/// child turned 90° about z gives (2,1,1) here, where Unity reports the scale along the
		/// child's own axes, (1,2,1).
		/// </summary>
		public Vector3 lossyScale => (object)parentT != null ? Vector3.Scale(parentT.lossyScale, ls) : ls;
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

		public Vector3 TransformPoint(Vector3 p)
		{
			var v = localPosition + lr * Vector3.Scale(ls, p);
			return (object)parentT != null ? parentT.TransformPoint(v) : v;
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var v = (object)parentT != null ? parentT.InverseTransformPoint(p) : p;
			return Div(Quaternion.Inverse(lr) * (v - localPosition), ls);
		}
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x != 0 ? a.x / b.x : 0, b.y != 0 ? a.y / b.y : 0, b.z != 0 ? a.z / b.z : 0);

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var f = worldPosition - position;
			if (f.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(f, worldUp);
		}

		// hierarchy -------------------------------------------------------------------------------------
		public Transform parent { get => parentT; set => SetParent(value, true); }
		public Transform root { get { var t = this; while ((object)t.parentT != null) t = t.parentT; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Alive();
			if ((object)p == parentT) return;
			if ((object)p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make '" + name + "' a child of itself or of its own child."); return; }
			Vector3 wp = position, wsc = lossyScale; Quaternion wr = rotation;
			var oldScene = root.go.sceneData;
			if ((object)parentT != null) parentT.children.Remove(this);
			parentT = p;
			if ((object)p != null) { p.children.Add(this); if (p.go.asset) MarkAsset(this); }
			else go.sceneData = oldScene;
			if (worldPositionStays)
			{
				rotation = wr;
				ls = (object)p != null ? Div(wsc, p.lossyScale) : wsc;
				position = wp;
			}
			Engine.TouchTree(go);
		}

		static void MarkAsset(Transform t)
		{
			t.go.asset = true;
			foreach (var c in t.children) MarkAsset(c);
		}

		public bool IsChildOf(Transform parent)
		{
			for (var t = this; (object)t != null; t = t.parentT) if ((object)t == parent) return true;
			return false;
		}

		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				if (part == "") continue;
				Transform hit = null;
				foreach (var c in t.children) if (c.go._name == part) { hit = c; break; }
				if ((object)hit == null) return null;
				t = hit;
			}
			return t;
		}
		public Transform FindChild(string n) => Find(n);

		/// <summary>
		/// A root object keeps its place here, while Unity moves a root transform to the top of its
		/// scene's root objects.
		/// </summary>
		public void SetAsFirstSibling()
		{
			if ((object)parentT == null) return;
			parentT.children.Remove(this);
			parentT.children.Insert(0, this);
		}

		// live, index based like Unity: children moved away while iterating are skipped over
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}

		// copy of local values (Instantiate)
		internal virtual void CopyFrom(Transform t) { lp = t.lp; lr = t.lr; ls = t.ls; }

		// AddComponent<RectTransform>(): the Transform becomes a RectTransform in place
		internal void ReplaceWith(Transform n)
		{
			n.lp = lp; n.lr = lr; n.ls = ls;
			n.parentT = parentT;
			if ((object)parentT != null) parentT.children[parentT.children.IndexOf(this)] = n;
			n.children.AddRange(children);
			foreach (var c in children) c.parentT = n;
			n.go = go;
			go.comps[go.comps.IndexOf(this)] = n;
			go.tr = n;
			int i = Engine.components.IndexOf(this);
			if (i >= 0) Engine.components[i] = n;
			destroyed = true;
		}
	}

	public class RectTransform : Transform
	{
		internal Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
		internal Vector2 aPos, size = new Vector2(100, 100);

		public Vector2 anchorMin { get => aMin; set => aMin = value; }
		public Vector2 anchorMax { get => aMax; set => aMax = value; }
		public Vector2 pivot { get => piv; set => piv = value; }
		public Vector2 anchoredPosition { get => aPos; set => aPos = value; }
		public Vector2 sizeDelta { get => IsCanvas ? rect.size : size; set => size = value; }

		public Vector2 offsetMin
		{
			get => aPos - Vector2.Scale(size, piv);
			set
			{
				var d = value - offsetMin;
				size -= d;
				aPos += Vector2.Scale(d, Vector2.one - piv);
			}
		}
		public Vector2 offsetMax
		{
			get => aPos + Vector2.Scale(size, Vector2.one - piv);
			set
			{
				var d = value - offsetMax;
				size += d;
				aPos += Vector2.Scale(d, piv);
			}
		}

		// the topmost RectTransform is the screen-space canvas: it fills the screen
		bool IsCanvas => !(parentT is RectTransform);

		public Rect rect
		{
			get
			{
				Vector2 s;
				if (IsCanvas)
				{
					var sc = lossyScale;
					s = new Vector2(Screen.width / (sc.x != 0 ? sc.x : 1), Screen.height / (sc.y != 0 ? sc.y : 1));
				}
				else
				{
					var pr = ((RectTransform)parentT).rect;
					s = new Vector2(pr.width * (aMax.x - aMin.x) + size.x, pr.height * (aMax.y - aMin.y) + size.y);
				}
				return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
			}
		}

		// where the pivot sits in the parent's space for anchoredPosition zero
		Vector2 AnchorRef()
		{
			var pr = ((RectTransform)parentT).rect;
			return new Vector2(pr.x + pr.width * (aMin.x + (aMax.x - aMin.x) * piv.x), pr.y + pr.height * (aMin.y + (aMax.y - aMin.y) * piv.y));
		}

		internal override Vector3 GetLocalPosition()
		{
			if (IsCanvas)
				return (object)parentT == null ? new Vector3(Screen.width * piv.x, Screen.height * piv.y, lp.z) : lp;
			var a = AnchorRef() + aPos;
			return new Vector3(a.x, a.y, lp.z);
		}
		internal override void SetLocalPosition(Vector3 v)
		{
			lp = v;
			if (!IsCanvas) aPos = (Vector2)v - AnchorRef();
		}

		// screen rectangle in pixels (bottom-left origin, like Unity screen space)
		public Rect GetScreenRect()
		{
			var r = rect;
			Vector3 a = TransformPoint(new Vector3(r.x, r.y, 0)), b = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0));
			Vector3 c = TransformPoint(new Vector3(r.x, r.y + r.height, 0)), d = TransformPoint(new Vector3(r.x + r.width, r.y, 0));
			float x0 = System.Math.Min(System.Math.Min(a.x, b.x), System.Math.Min(c.x, d.x)), x1 = System.Math.Max(System.Math.Max(a.x, b.x), System.Math.Max(c.x, d.x));
			float y0 = System.Math.Min(System.Math.Min(a.y, b.y), System.Math.Min(c.y, d.y)), y1 = System.Math.Max(System.Math.Max(a.y, b.y), System.Math.Max(c.y, d.y));
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}

		internal override void CopyFrom(Transform t)
		{
			base.CopyFrom(t);
			if (t is RectTransform r) { aMin = r.aMin; aMax = r.aMax; piv = r.piv; aPos = r.aPos; size = r.size; }
		}
	}
}
