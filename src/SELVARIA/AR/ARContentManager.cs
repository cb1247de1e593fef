/*
 * Keeps a registry of AR content items keyed by name, each linking a prefab, the tracking target
 * names that show it, an associated inventory item and a case id. A singleton subscribes to the
 * global tracker's found and lost events only while the game is in the AR state. TargetFound
 * resolves a target name to an item, gives its prefab to the stage and arms the tap gesture.
 * TargetLost, or leaving AR, awards the associated item and clears the stage. currentTarget,
 * currentItem and currentARContent describe the single target shown at a time, and a new target
 * first releases the old one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TouchScript.Gestures;
using SELVARIA;

// 3.18.17 I see no reason to have the content item pairs, the prefab is all you need.
// Instead, we can map the name of targets to the gameobject and load it from there.

namespace SELVARIA.AR {
    [Serializable()]
    public class ARContentItem {
        /// <summary>
        /// Key in the manager's items dictionary; registering another item with the same name
        /// replaces this one.
        /// </summary>
        public string name;
        public GameObject prefab;
        
        /// <summary>
        /// GetItemByTarget scans these names; a name listed under two items resolves to whichever
        /// the dictionary enumerates first.
        /// </summary>
        [TargetName]
        public string[] targets;

        [ItemName]
        public string associatedItem;

		// Associated case (for garbage collection)
		public int caseId = 0;

		/// <summary>
		/// Returns early when the prefab is already null. Afterwards prefab is null while the item
		/// stays in the registry.
		/// </summary>
		public void ClearPrefab() {
			if (prefab == null) {
				return;
			}
			Toolkit.Util.DeepDestroy(prefab);
			prefab = new GameObject();
			prefab.SetActive(true);
			UnityEngine.Object.Destroy(prefab);
			prefab = null;
		}
    }

    public class ARContentManager : MonoBehaviour {

		public delegate void OnTargetFound(string trackableName);
		/// <summary>
		/// Raised with the target name once a target has been activated.
		/// </summary>
		public static OnTargetFound onTargetFound;

		/// <summary>
		/// Set by the first instance to wake; Awake destroys later duplicates.
		/// </summary>
		private static ARContentManager _instance;
		public static ARContentManager Instance {
			get { return _instance; }
		}

		/// <summary>
		/// Non-empty while a target is shown; TargetFound and TargetLost compare incoming names
		/// against it.
		/// </summary>
		private string currentTarget;
		/// <summary>
		/// Taken from the item's associatedItem, and only when the game is in the AR state.
		/// </summary>
		private string currentItem;
		private ARContentItem currentARContent;
        public Dictionary<string, ARContentItem> items;
		public TapGesture tapGesture;

		void Awake() {
			if (_instance != null && _instance != this) {
				Destroy(gameObject);
			} else {
				Logger.LogAwake(this);
				_instance = this;
				items = new Dictionary<string, ARContentItem>();
			}
		}

		/// <summary>
		/// Guards the tracker subscriptions so each handler is attached at most once and does not
		/// run twice per event.
		/// </summary>
		private bool listening;
		private void EnableListening() {
			if (!listening) {
				Logger.LogCoreWarning("Enabling Vuforia TargetFound delegates.");
				GlobalTracker.Instance.onTrackableFound += TargetFound;
				GlobalTracker.Instance.onTrackableLost += TargetLost;
				listening = true;
			}
		}

		private void DisableListening() {
			if (listening) {
				Logger.LogCoreWarning("Disabling Vuforia TargetFound delegates.");
				GlobalTracker.Instance.onTrackableFound -= TargetFound;
				GlobalTracker.Instance.onTrackableLost -= TargetLost;
				listening = false;
			}
		}

		/// <summary>
		/// Needs the tracker before OnStateChanged, which subscribes to it when the game already
		/// starts in the AR state.
		/// </summary>
		void Start() {
			Logger.LogStart(this);
			currentTarget = null;
			if (GlobalTracker.Instance == null) {
				throw new UnityException("GlobalTracker is not instantiated!");
			}
			OnStateChanged();
		}

		void OnEnable() {
			Logger.LogEnable(this);
			GameManager.onStateTransition += OnStateTransition;
			GameManager.onStateChanged += OnStateChanged;
		}

		void OnDisable() {
			Logger.LogDisable(this);
			DisableListening();
			GameManager.onStateTransition -= OnStateTransition;
			GameManager.onStateChanged -= OnStateChanged;
			tapGesture.Tapped -= OnTapped;
		}

		void OnStateTransition() {
			// Leaving AR with content in view awards its item, if it has one, and releases the target.
			// AddCurrentItem skips owned items, so TargetLost awards nothing twice.
			if (GameManager.prevState == GameState.AR) {
				AddCurrentItem();
				if (!string.IsNullOrEmpty(currentTarget)) {
					TargetLost(currentTarget);
				}
			}
            // Listening and the tap handler are dropped on every transition; OnStateChanged
            // re-attaches them when the new state is AR.
            DisableListening();
            tapGesture.Tapped -= OnTapped;
        }


		/// <summary>
		/// Keeps items tagged 0 and the given case. For example, case 3 clears the prefabs of items
		/// tagged 1, 2 and 4, but their entries stay in the dictionary.
		/// </summary>
		public void ClearNonCaseItems(int caseId) {
			foreach (KeyValuePair<string,ARContentItem> kvp in items) {
				ARContentItem item = kvp.Value;
				if (item.caseId > 0 && item.caseId != caseId) {
					Logger.LogAR("Clearing AR asset: {0}", item.name);
					item.ClearPrefab();
				} else {
					Logger.LogAR("NOT Clearing AR asset: {0}", item.name);
				}
			}
		}

		/// <summary>
		/// Destroys every registered prefab and then empties the registry.
		/// </summary>
		private void ClearAssets() {
			foreach (KeyValuePair<string,ARContentItem> kvp in items) {
				Logger.LogAR("Clearing AR asset: {0}", kvp.Value.name);
				kvp.Value.ClearPrefab();
			}
			items.Clear();
		}


		void OnStateChanged() {
			if (GameManager.state == GameState.AR && !listening) {
				EnableListening();
			} else if (GameManager.state != GameState.AR && listening) {
				DisableListening();
			}
		}

		void OnTapped(object sender, EventArgs e) {
			if (GameManager.state != GameState.AR) {
				Logger.LogWarning("ARContentManager received OnTapped event while game was in {0} state!", GameManager.state);
			}
			// Without an associated item, a tap only logs and changes nothing.
			if (string.IsNullOrEmpty(currentItem)) {
				Logger.LogError("Player tapped AR content {0}, which has no associated item.", currentTarget);
				return;
			}
			// Both branches award the item; an item already owned becomes the last item and the
			// Room state shows its room.
			if (!PlayerManager.HasItem(currentItem)) {
				Logger.LogAR("Player tapped AR content {0} with NEW associated item {1}.  Going player the item.", currentTarget, currentItem);
				AddCurrentItem();
			} else {
				Logger.LogAR("Player tapped AR content {0} with associated item {1}.  Going to {1} room.", currentTarget, currentItem);
				AddCurrentItem();
				PlayerManager.SetLastItem(currentItem);
				GameManager.state = GameState.Room;
			}
		}

		/// <summary>
		/// Does nothing when there is no item or the player already owns it, so tap, loss and state
		/// transition can all call it without granting twice.
		/// </summary>
		private void AddCurrentItem() {
			if (!string.IsNullOrEmpty(currentItem) && !PlayerManager.HasItem(currentItem)) {
				PlayerManager.AddItem(currentItem, 0, false);
				MessageGenerator.OnItemCollected(currentItem, 0);
			}
		}


		/// <summary>
		/// Add a new AR Content prefab
		/// </summary>
		public void AddARContentItem(ARContentItem item){
			Logger.LogAR(string.Format("Added new AR content: {0}", item.name));
			// Indexer assignment overwrites an existing name instead of throwing as Add would.
			items[item.name] = item;
		}

		/// <summary>
		/// Internal: Gets the ARContentItem for the provided Vuforia target name
		/// </summary>
		public ARContentItem GetItemByTarget(string targetName) {
			// Linear search over every item and each of its targets, returning the first match.
			foreach (KeyValuePair<string,ARContentItem> kvp in items) {
                foreach (string t in kvp.Value.targets) {
                    if (t == targetName) {
                        return kvp.Value;
                    }
                }
			}
			Logger.LogWarning("No item in AR content for " + targetName);
			return null;
		}

		public void TargetFound(string trackableName) {
			// A repeat of the shown target is ignored, and a different target first releases the
			// current one through TargetLost.
			if (!string.IsNullOrEmpty(currentTarget)) {
				if (currentTarget == trackableName) {
					return;
				}
				Logger.LogWarning("New target '" + trackableName + "' was found before last target, '" + currentTarget + "' was lost");
				TargetLost(currentTarget);
			}
			Logger.LogAR("Found target " + trackableName);
			ActivateTarget(trackableName);
		}

		private void ActivateTarget(string trackableName) {
			ARContentItem item = GetItemByTarget(trackableName);
			if (item == null) {
				return;
			}

			if (GameManager.state == GameState.AR) {
				currentARContent = item;
				StageManager.Instance.SetContent(item.name, item.prefab, LayerMask.NameToLayer("ARContent"));
				currentItem = item.associatedItem;
				// Removing before adding keeps exactly one tap subscription when targets are
				// activated repeatedly.
				tapGesture.Tapped -= OnTapped;
				tapGesture.Tapped += OnTapped;
				Logger.LogAR("Setting content to AR layer");
			} 
			// A handler inside the stage content receives the target name, so a single content can
			// react differently to each target.
			ITargetContentHandler handler = StageManager.Instance.stage.GetComponentInChildren<ITargetContentHandler>();
			if (handler != null) {
				Logger.LogAR("Target content {0} can handle multiple targets differently.", currentARContent);
				handler.ActivateTarget(trackableName);
			}
			currentTarget = trackableName;
			if (onTargetFound != null) {
				onTargetFound(trackableName);
			}
			SFXManager.Instance.PlaySound("target");
            
        }

		public void TargetLost(string trackableName) {
			// The loss of any target other than the shown one is ignored.
			if (trackableName != currentTarget) {
				return;
			}
			if (!string.IsNullOrEmpty(currentItem)) {
				Logger.LogAR("Player lost target - giving them item {0}", currentItem);
				AddCurrentItem();
			}
			tapGesture.Tapped -= OnTapped;
			if (string.IsNullOrEmpty(currentTarget)) {
				return;	
			}
			Logger.LogAR("Lost target " + trackableName);
			// Clears the stage only while it still shows this item's content, leaving content set
			// by others.
			if ((StageManager.Instance != null) && (StageManager.Instance.currentContent == currentARContent.name)) {
				StageManager.Instance.ClearContent();
			}
			// Resetting all three fields lets the next TargetFound start with no previous target
			// to release.
			currentTarget = null;
			currentItem = null;
			currentARContent = null;
		}
    }
}
