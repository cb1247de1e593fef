using System.Collections.Generic;
using UnityEngine;

namespace SELVARIA {
	/// <summary>
	/// Pool of room and AR content instances, kept by content name. Instances are named after
	/// their content; returned ones are deactivated and handed out again for the same name and
	/// prefab.
	/// </summary>
	public class ContentPool : MonoBehaviour {

		private static ContentPool _instance;
		public static ContentPool Instance {
			get {
				return _instance;
			}
		}

		private Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		private Dictionary<string, List<GameObject>> free = new Dictionary<string, List<GameObject>>();

		void Awake() {
			if (_instance != null && _instance != this) {
				Destroy(this.gameObject);
			} else {
				Logger.LogAwake(this);
				_instance = this;
			}
		}

		/// <summary>
		/// Copies made from another prefab of the same name (content loaded again) are dropped.
		/// </summary>
		private List<GameObject> FreeList(string name, GameObject prefab) {
			GameObject known;
			if (prefab != null && prefabs.TryGetValue(name, out known) && known != prefab && free.ContainsKey(name)) {
				foreach (GameObject obj in free[name]) {
					if (obj != null) {
						Destroy(obj);
					}
				}
				free.Remove(name);
			}
			if (prefab != null) {
				prefabs[name] = prefab;
			}
			if (!free.ContainsKey(name)) {
				free[name] = new List<GameObject>();
			}
			free[name].RemoveAll(obj => obj == null);
			return free[name];
		}

		public void PreLoad(string name, GameObject prefab) {
			List<GameObject> list = FreeList(name, prefab);
			GameObject obj = Instantiate(prefab, transform);
			obj.name = name;
			obj.SetActive(false);
			list.Add(obj);
		}

		/// <summary>
		/// A pooled copy comes inactive under the pool; a new one comes as Instantiate makes it.
		/// </summary>
		public GameObject instantiatePrefab(string name, GameObject prefab) {
			List<GameObject> list = FreeList(name, prefab);
			if (list.Count > 0) {
				GameObject pooled = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				return pooled;
			}
			GameObject obj = Instantiate(prefab);
			obj.name = name;
			return obj;
		}

		/// <summary>
		/// Deactivates obj and keeps it under its name. It is moved under the pool in LateUpdate,
		/// not here, because StageManager returns its children while enumerating them.
		/// </summary>
		public void returnGameObject(GameObject obj) {
			if (obj == null) {
				return;
			}
			obj.SetActive(false);
			List<GameObject> list = FreeList(obj.name, null);
			if (!list.Contains(obj)) {
				list.Add(obj);
			}
		}

		void LateUpdate() {
			foreach (List<GameObject> list in free.Values) {
				foreach (GameObject obj in list) {
					if (obj != null && obj.transform.parent != transform) {
						obj.transform.SetParent(transform, false);
					}
				}
			}
		}
	}
}
