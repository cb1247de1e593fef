/*
 * Owns the stage object under which content is shown. SetContentFromItem looks up a library item,
 * switches case if needed, and passes the item's prefab to SetContent. SetContent clears
 * differently named old content, takes an instance from ContentPool, parents it and resets it at
 * the stage origin, runs the pre-reset and reset hooks, and fires the before and after content
 * events. ClearContent returns every child to the pool and also runs on GameManager's
 * onClearContent. The stage's rotation follows the game state.
 */
using UnityEngine;
using SELVARIA.Toolkit;
using SELVARIA.Core;
using SELVARIA.DB;

namespace SELVARIA {
	public class StageManager : MonoBehaviour {

		public string currentContent;
		private static StageManager _instance;
		public static StageManager Instance {
			get {
				return _instance;
			}
		}

		void Awake ()
		{
			if (_instance != null && _instance != this) {
				Destroy (this.gameObject);
			}  else {
				Logger.LogAwake (this);
				_instance = this;
			}
		}



		public GameObject stage {
			get {
				return this.gameObject;
			}
		}



		void Start() {

			Logger.LogStart (this);


			// The stage starts at the world origin with no rotation and unit scale, and content is
			// placed relative to it.
			gameObject.transform.position = Vector3.zero;
			gameObject.transform.rotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;

			onStateChanged ();

		}

		void OnEnable() {
			GameManager.onClearContent += ClearContent;
			GameManager.onStateChanged += onStateChanged;
		}

		void OnDisable() {
			GameManager.onClearContent -= ClearContent;
			GameManager.onStateChanged -= onStateChanged;
		}

		public void onStateChanged() {
			if (GameManager.state == GameState.AR) {
				// In AR the stage is tilted 90 degrees about X. Every other state uses no
				// rotation.
				gameObject.transform.localRotation = Quaternion.Euler (90, 0, 0);
			} else {
				gameObject.transform.localRotation = Quaternion.identity;
			}
		}

		/// <summary>
		/// layerMask is applied only when it is above 0. The default of 0 leaves the prefab's own
		/// layers.
		/// </summary>
		public void SetContent (string name, GameObject obj, int layerMask=0) {

			if (obj == null) {
				throw new UnityException(string.Format("Prefab for {0} is null!", name));
			}

			Logger.LogHeader ("Stage asked to set content to {0}",name);

			if (GameManager.beforeNewContent != null) {
				GameManager.beforeNewContent ();
			}

			//If we have content, clear it
			if (currentContent != null && currentContent != name) {
				Logger.LogRoom ("Clearing previous content: "+currentContent);
				ClearContent ();
			}

			//set new content
			GameObject content = ContentPool.Instance.instantiatePrefab (name, obj);
			content.SetActive (true);
			content.transform.SetParent (gameObject.transform);
			content.transform.position = Vector3.zero;
			content.transform.localRotation = Quaternion.identity;
			content.transform.localScale = Vector3.one;

			Logger.LogHeader ("Stage set content to {0}",name);
			// Recorded before the reset hooks run, so currentContent already holds the new name
			// while they execute.
			currentContent = name;
			Toolkit.Util.PreResetRecurse (content);

			Toolkit.Util.ResetRecurse (content);



			if (layerMask > 0) {
				Toolkit.Util.SetLayerRecursively (content, layerMask);
			}

			if (GameManager.onNewContent != null) {
				GameManager.onNewContent();
			}


			Logger.LogHeader ("Stage finished initializing content {0}", name);

		}

		public void SetContentFromItem(string itemName) {
			if (string.IsNullOrEmpty (itemName))
				throw new UnityException ("Stage Manager was asked to set content to a null or empty string");
			LibraryItem item = Library.GetItem (itemName);
			Logger.LogCore ("Stage has been asked to set stage content for item {0}", itemName);
			if (item == null)
				throw new UnityException (string.Format ("Item does not exist: {0}", itemName));
			if (PlayerManager.currentCase != item.caseId) {
				Logger.LogPlayer("Stage setting content {1} from other case {0}.  Switching case.", item.caseId, itemName);
				PlayerManager.SetCase (item.caseId, false);//false = don't store the current case since we are setting our content 
			}
			SetContent (item.name, item.prefab);
		}

		public void ClearContent() {
			Logger.LogRoom ("Asked to clear content (Currently {0}", currentContent);
			// An inactive stage is left as it is, and currentContent keeps its value.
			if (!gameObject.activeSelf) {
				return;
			}
			// Every child of the stage goes back to the pool, not only the one named in
			// currentContent.
			foreach (Transform content in gameObject.transform) {
				ContentPool.Instance.returnGameObject (content.gameObject);
			}
			currentContent = null;
		}


	}

}
