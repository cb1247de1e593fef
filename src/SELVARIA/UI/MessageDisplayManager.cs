/*
 * Singleton that queues dialogue messages and shows them one at a time in popups. Packets arrive
 * through QueueMessage, either directly or from the game's message event. The first packet queued
 * while idle starts the showDialogue coroutine, which dequeues each packet, builds and positions
 * its popup, and waits for the popup animation. It then waits a word-count-based time or a tap
 * before hiding the popup and firing the per-message delegates. state runs Idle, Busy, Wait and
 * back to Idle once the queue is empty; popup objects are cached per PopupDef and hidden rather
 * than destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace SELVARIA.UI
{
	/// <summary>
	/// Pointer presses on this object's Image reach OnPointerDown only while showDialogue has
	/// raycastTarget switched on.
	/// </summary>
	public class MessageDisplayManager : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler
	{
		//wrapper class to pair a prefab with a message type
		[System.Serializable]
		public class PopupDef
		{
			public MessageType type;
			public GameObject prefab;
			/// <summary>
			/// Created on the first Instantiate call and returned unchanged afterwards, so every
			/// message of this type reuses one popup object.
			/// </summary>
			private GameObject _instance;

			public GameObject Instantiate()
			{
				if (_instance == null)
				{
					_instance = Object.Instantiate(prefab, prefab.transform.position, Quaternion.identity);
				}

				return _instance;
			}
		}

		public class MessageIconDef
		{
			public string name;
			/// <summary>
			/// Icons whose caseId is -1 or lower survive ClearNonCaseIcons; the others are kept
			/// only while their case is current.
			/// </summary>
			public int caseId;
			public Sprite sprite;

			public MessageIconDef(string name, Sprite sprite, int caseId)
			{
				this.name = name;
				this.sprite = sprite;
				this.caseId = caseId;
			}
		}


		[System.Serializable]
		public enum TextState
		{
			/// <summary>
			/// Idle means no display coroutine is running, Busy means it has started but no message
			/// is shown yet, and Wait means a message is on screen and taps are accepted.
			/// </summary>
			Idle,
			Busy,
			Wait
		}

		[System.Serializable]
		public enum PopupLocation
		{
			Top,
			Middle,
			Bottom
		}

		private static MessageDisplayManager _instance;
		public static MessageDisplayManager Instance
		{
			get { return _instance; }
		}

		#region Inspector props

		public float fadeTime = 1.0f; //duration of fade animation

		public float minTime = 1.0f; //minimum time before text automatically fades
		public float secPerWord = 0.5f; //if minTime is less than time it takes to read a message, message will last longer

		//float locations
		public float top = 0.9f;
		public float middle = 0.5f;
		public float bottom = 0.1f;

		public float marginPx = 20; //determines padding on popup edges
		/// <summary>
		/// marginPx is scaled by Screen.height / refHeight, so 20 px at 1920 becomes 10 px on a
		/// 960-pixel-high screen.
		/// </summary>
		public float refHeight = 1920.0f; //for resolution independance

		public delegate void OnMessageDisplayed(MessagePacket pkt);

		public delegate void OnMessageAnimationComplete(MessagePacket pkt);

		public delegate void OnMessageDismissed(MessagePacket pkt);

		public delegate void OnMessagesBegin();

		public delegate void OnMessagesEnd();

		/// <summary>
		/// showDialogue fires onMessagesBegin once, then for each message onMessageDisplayed,
		/// onMessageAnimationComplete and, after the popup is hidden, onMessageDismissed, and
		/// finally onMessagesEnd once the queue is empty.
		/// </summary>
		public OnMessageDisplayed onMessageDisplayed;
		public OnMessageAnimationComplete onMessageAnimationComplete;
		public OnMessageDismissed onMessageDismissed;
		public OnMessagesBegin onMessagesBegin;
		public OnMessagesEnd onMessagesEnd;

		#endregion

		#region Private vars

		private Queue<MessagePacket> queue;
		public PopupDef[] definitions;
		public Dictionary<string, MessageIconDef> icons; //mapping of icon names to Sprites
		public TextState state = TextState.Idle;
		public bool isTapping = false;
		/// <summary>
		/// Clear and interrupting packets also set this, which ends the message currently on
		/// screen.
		/// </summary>
		public bool tapped = false; //length of dialogue should be defined by user tap.
		public bool interrupted = false; //message should be cleared without completing message

		private string currentDialogue;

		public Image clickImage;

		#endregion

		public PopupLocation defaultLoc = PopupLocation.Middle;
		public PopupLocation currentLoc;

		private GameObject currentPopupObj;
		/// <summary>
		/// NotificationBox on currentPopupObj; showDialogue polls its animating flag and calls
		/// FinishNow on it.
		/// </summary>
		private NotificationBox currentPopup;

		private MessagePacket _currentPacket;

		#region Behavior methods

		private void Awake()
		{
			//singleton pattern
			if (_instance != null && _instance != this)
			{
				// Destroy(this) removes only this component, so a duplicate's GameObject stays in
				// the scene.
				Destroy(this);
			}
			else
			{
				_instance = this;

				// The queue, icon table and first packet are created only by the instance that
				// wins the singleton check.
				queue = new Queue<MessagePacket>();
				icons = new Dictionary<string, MessageIconDef>();
				_currentPacket = new MessagePacket();
				
				// An Image is required on this object; its raycasts stay off until a message is
				// displayed, so taps pass through while idle.
				clickImage = GetComponent<Image>();
				clickImage.raycastTarget = false;
			}
		}

		public MessagePacket currentPacket
		{
			get { return _currentPacket; }
		}

		public bool isActive
		{
			get { return state != TextState.Idle; }
		}

		public string currentChar
		{
			get
			{
				// Returns null when nothing is displaying or the packet has no message, such as
				// the empty packet set after the queue drains.
				if (!isActive) return null;
				if (_currentPacket.msg == null) return null;
				return _currentPacket.msg.characterName;
			}
		}

		public void OnPointerDown(UnityEngine.EventSystems.PointerEventData e = null)
		{
			UserTapped();
		}

		private void OnMessageInvoked(MessagePacket pkt)
		{
			Logger.LogUI("Message invoked: {0}", pkt.msg.id);
			QueueMessage(pkt);
		}

		public void UserTapped()
		{
			// A tap counts only in Wait, and isTapping with DelayTaps accepts at most one tap per
			// 0.2 seconds.
			if (state == TextState.Wait && !isTapping)
			{
				isTapping = true;
				Logger.Log("User tapped dialogue");
				tapped = true;
				StartCoroutine(DelayTaps());
			}
		}

		//tapped by the game
		public void OnTapped()
		{
			Logger.LogUI("Tapped via game");
			UserTapped();
		}

		private System.Collections.IEnumerator DelayTaps()
		{
			yield return new WaitForSeconds(0.2f);
			isTapping = false;
		}

		public void AddIcon(string iconName, Sprite sprite, int caseId)
		{
			MessageIconDef def = new MessageIconDef(iconName, sprite, caseId);
			// The indexer overwrites an existing icon of the same name instead of throwing.
			icons[iconName] = def;
		}

		public void ClearNonCaseIcons(int currentCase)
		{
			List<string> toRemove = new List<string>();

			foreach (KeyValuePair<string, MessageIconDef> entry in icons)
			{
				// Icons belonging to another case are collected first, because removing Dictionary
				// entries during the foreach would throw.
				if (entry.Value.caseId > -1 && entry.Value.caseId != currentCase)
				{
					Logger.LogUI("Clearing message icon from case {0}: {1}", entry.Value.caseId, entry.Value.name);
					toRemove.Add(entry.Key);
					// allowDestroyingAssets is true, so the sprite object itself is destroyed, not
					// just the reference to it.
					Object.DestroyImmediate(entry.Value.sprite, true);
					entry.Value.sprite = null;
				}
			}

			foreach (string key in toRemove)
			{
				icons.Remove(key);
			}
		}

		public Sprite GetIcon(string iconName)
		{
			// A name with no registered icon yields null; ApplyMessageToObject logs it and leaves
			// the popup icon unchanged.
			if (icons.ContainsKey(iconName))
			{
				return icons[iconName].sprite;
			}

			return null;
		}

		#endregion

		#region Game event management

		private void OnEnable()
		{
			// Game state transitions and new content both cut off pending dialogue through Clear.
			GameManager.onStateTransition += Clear;
			GameManager.beforeNewContent += Clear;
			GameManager.onMessageInvoked += OnMessageInvoked;
			DrawerController.onViewportHeightChanged += OnViewportHeightChanged;
		}

		private void OnDisable()
		{
			GameManager.onStateTransition -= Clear;
			GameManager.beforeNewContent -= Clear;
			GameManager.onMessageInvoked -= OnMessageInvoked;
			DrawerController.onViewportHeightChanged -= OnViewportHeightChanged;
		}

		private void OnViewportHeightChanged(float yPosition)
		{
			PositionPopup();
		}

		#endregion

		#region Message queueing/displaying management

		public void QueueMessage(MessagePacket pkt)
		{
			// An interrupting packet drops everything queued and ends the current message, then is
			// queued alone so it is shown next.
			if (pkt.interrupt)
			{
				Logger.LogUI("Message {0} interrupting messages.", pkt.msg.id);
				interrupted = true;
				queue.Clear();
				Clear();
			}

			queue.Enqueue(pkt);
			Logger.LogUI("Queued message {0} ({1} messages queued)", pkt.msg.id, queue.Count);

			// A running coroutine picks new packets up in its loop, so a second one is started
			// only from Idle.
			if (state == TextState.Idle)
			{
				state = TextState.Busy;
				StartCoroutine(showDialogue());
			}
		}

		public void SetLocation(PopupLocation toLoc)
		{
			currentLoc = toLoc;
			OnLocationChanged();
		}

		public void ClearLocation()
		{
			SetLocation(defaultLoc);
		}

		public GameObject GetMessagePrefab(MessageType type)
		{
			foreach (PopupDef def in definitions)
			{
				if (def.type == type)
					return def.prefab;
			}

			Logger.LogWarning("No prefab for {0}.  Using default.", type);

			// An unmatched type falls back to the first definition, so definitions needs at least
			// one entry.
			return definitions[0].prefab;
		}

		public GameObject GetMessagePrefabInstance(MessageType type)
		{
			foreach (PopupDef def in definitions)
			{
				if (def.type == type)
					return def.Instantiate();
			}

			Logger.LogWarning("No prefab for {0}.  Using default.", type);

			return definitions[0].Instantiate();
		}

		public void CreatePopup(MessagePacket pkt)
		{
			MessageDef msg = pkt.msg;
			// The previous popup is hidden first; currentPopup must be set before
			// ApplyMessageToObject, and positioning comes last, once the popup is parented.
			DestroyPopup();
			currentPopupObj = GetMessagePrefabInstance(msg.type);
			currentPopupObj.SetActive(true);
			currentPopupObj.transform.SetParent(gameObject.transform, false); //affixes popup parent to this object
			currentPopup = currentPopupObj.GetComponent<NotificationBox>();
			ApplyMessageToObject(pkt);
			PositionPopup();
		}

		public void DestroyPopup()
		{
			// The popup is only deactivated because PopupDef keeps and reuses it.
			if (currentPopupObj == null) return;

			currentPopupObj.SetActive(false);
			currentPopupObj = null;
		}

		public void ApplyMessageToObject(MessagePacket pkt)
		{
			MessageDef msg = pkt.msg;

			// Text comes from the packet's Render output, and the icon is looked up by the
			// message's characterName.
			currentPopup.SetText(pkt.Render());

			if (msg.characterName != null)
			{
				Sprite icon = GetIcon(msg.characterName);

				if (icon == null)
				{
					Logger.LogUI(string.Format("Missing icon for {0}", msg.characterName));
				}
				else
				{
					currentPopup.SetIcon(icon);
				}
			}
		}

		private void OnContextChanged()
		{
			PositionPopup();
		}

		private void OnLocationChanged()
		{
			PositionPopup();
		}

		private void PositionPopup()
		{
			if (currentPopupObj == null) return;

			Vector3 normalized = Vector3.zero; //normalized screen coordinates
			Vector3 posOffset = Vector3.zero; //point offset (pixels)
			float margin = (Screen.height / refHeight) * marginPx;

			// Top and Bottom are both shifted right and down by the margin; Middle is shifted only
			// to the right.
			if (currentLoc == PopupLocation.Top)
			{
				normalized = new Vector3(0, top, 0);
				posOffset = new Vector3(margin, -margin, 0);
			}
			else if (currentLoc == PopupLocation.Middle)
			{
				normalized = new Vector3(0, middle, 0);
				posOffset = new Vector3(margin, 0, 0);
			}
			else
			{
				normalized = new Vector3(0, bottom, 0);
				posOffset = new Vector3(margin, -margin, 0);
			}

			Vector3 screenLoc = Vector3.zero;

			//normalize screen values to fit different resolutions
			if (Camera.main != null)
			{
				// For example, middle 0.5 on a 1080-pixel-high screen gives y 540, and x becomes
				// the margin.
				screenLoc = Camera.main.ViewportToScreenPoint(normalized)
				            + posOffset;

				currentPopupObj.GetComponent<RectTransform>().position = screenLoc;
			}
			else
			{
				// With no main camera the popup sits at its anchor instead.
				currentPopupObj.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
			}
		}

		private float GetMessageDuration(MessagePacket pkt)
		{
			// Duration is the number of space-separated pieces times secPerWord, at least minTime:
			// 6 words at 0.5 gives 3 s, and 1 word gives 0.5, raised to 1.0.
			string[] words = pkt.Render().Split(' ');
			float seconds = Mathf.Max(secPerWord * words.Length, minTime);

			Logger.LogUI("{0}: {1} ({2} words at {3} sec per word)", seconds, pkt.Render(), words.Length,
				secPerWord);
			return seconds;
		}

		#endregion

		private System.Collections.IEnumerator showDialogue()
		{
			tapped = false;
			state = TextState.Busy;

			if (onMessagesBegin != null)
			{
				onMessagesBegin();
			}

			Logger.LogUI("Beginning display of messages.  Queue count is currently {0}", queue.Count);
			// From here until the queue empties, taps on this object are delivered to UserTapped.
			clickImage.raycastTarget = true; //this allows the user to tap on the dialogue

			while (queue.Count > 0)
			{
				tapped = false; //tapping corresponds to this line of dialogue
				interrupted = false;

				_currentPacket = queue.Dequeue();

				Logger.LogUI("Displaying message {0}", currentPacket.msg.id);

				CreatePopup(_currentPacket);

				if (onMessageDisplayed != null)
					onMessageDisplayed(currentPacket);

				//we don't begin accepting tap events until the message is
				//complete so we know they apply to this message.
				state = TextState.Wait;

				//wait for animation initialization to complete before allowing
				//automatic timer
				while (currentPopup.animating)
				{
					// A tap or interrupt during the animation fast-forwards it, and the tap is
					// consumed so it does not also dismiss the message.
					if (tapped || interrupted)
					{
						Logger.LogUI("Interrupted message mid-animation.");
						tapped = false;
						currentPopup.FinishNow();
					}

					yield return null;
				}

				// Discards any tap that arrived as the animation ended, so only taps made after it
				// count toward dismissal.
				tapped = false;

				//display animation has completed, fire an event
				if (onMessageAnimationComplete != null)
				{
					onMessageAnimationComplete(currentPacket);
				}

				//this allows a variable amount of time for user to 
				//read the dialogue until score is tapped for the next message.
				float startTime = Time.time;
				float duration = GetMessageDuration(_currentPacket);

				// The wait ends on timeout, on a user tap, or when Clear or an interrupt sets
				// tapped or interrupted.
				while (Time.time < (startTime + duration) && !tapped && !interrupted)
				{
					yield return null;
				}

				if (tapped || interrupted)
				{
					Logger.LogUI("Player manually dismissed message {0}", currentPacket.msg.id);
				}

				tapped = false;
				interrupted = false;

				Logger.LogUI("Dismissing message {0}", currentPacket.msg.id);

				//destroy popup
				DestroyPopup();

				//after destroying the message, everything it triggers will show up first
				if (onMessageDismissed != null)
					onMessageDismissed(currentPacket);
			}

			// currentPacket is replaced with a fresh empty packet once the queue has drained.
			_currentPacket = new MessagePacket();
			Logger.LogUI("Messages stopped displaying - Queue count {0}", queue.Count);
			// Returning to Idle here lets the next QueueMessage start a new coroutine.
			state = TextState.Idle;
			clickImage.raycastTarget = false;

			if (onMessagesEnd != null)
			{
				onMessagesEnd();
			}
		}

		/**
		 * Clear out any queued dialogue, but make it
		 * last less than a second before disappearing
		 */
		public void Clear()
		{
			// Emptying the queue and setting tapped lets the current message end on the
			// coroutine's next frame, after fast-forwarding any animation still running.
			Logger.LogUI("Clearing dialogue (emptying queue)");
			queue.Clear();
			tapped = true;
		}
	}
}
