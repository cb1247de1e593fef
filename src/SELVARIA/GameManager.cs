using System;
using UnityEngine;
using SELVARIA.DB;

namespace SELVARIA
{
	/// <summary>
	/// Static hub of the game: the game state and its transitions, the input state, the global
	/// locks and the game-wide notifications.
	/// Setting state starts a transition: prevState is the state left, nextState the new one,
	/// state is Transition and onStateTransition fires. On a later frame, once nobody holds
	/// TransitionLock, state becomes nextState and onStateChanged fires.
	/// </summary>
	public static class GameManager
	{
		public delegate void OnStateChanged();
		public delegate void OnContentChanged();
		public delegate void OnRoomChanged(string roomName);
		public delegate void OnContextChanged(string context);
		public delegate void OnLibraryUpdated(LibraryItem item);
		public delegate void OnMessageInvoked(MessagePacket pkt);
		public delegate void OnNotificationReceived(string recipient, string[] args);
		public delegate void OnItemDragged(string itemName);

		public static OnStateChanged onStateTransition;
		public static OnStateChanged onStateChanged;
		public static OnStateChanged onInputStateChanged;
		public static OnStateChanged onGameReset;
		public static OnStateChanged onInventoryChanged;
		public static OnContentChanged onClearContent;
		public static OnContentChanged beforeNewContent;
		public static OnContentChanged onNewContent;
		public static OnRoomChanged onRoomChanged;
		public static OnRoomChanged onRoomTransition;
		public static OnRoomChanged onRoomActive;
		public static OnContextChanged onContextChanged;
		public static OnLibraryUpdated onLibraryUpdated;
		public static OnMessageInvoked onMessageInvoked;
		public static OnNotificationReceived onNotificationReceived;
		public static OnItemDragged onItemDragged;

		public static Action<string> TalkTrigger;

		public static FirstInLastOutLock AssetLock = new FirstInLastOutLock("Asset");
		public static FirstInLastOutLock LoadingLock = new FirstInLastOutLock("Loading");
		public static FirstInLastOutLock InputLock = new FirstInLastOutLock("Input");
		public static FirstInLastOutLock TransitionLock = new FirstInLastOutLock("Transition");

		static GameState _state = GameState.AppInitialization;
		static GameState _nextState = GameState.AppInitialization;
		static GameState _prevState = GameState.AppInitialization;
		static InputState _inputState = InputState.Enabled;
		static int transitionFrame;
		static TransitionDriver driver;

		static GameManager()
		{
			// Input follows the input lock: disabled while anyone holds it.
			InputLock.onAcquired += () => SetInputState(InputState.Disabled);
			InputLock.onReleased += () => SetInputState(InputState.Enabled);
		}

		public static GameState state
		{
			get { return _state; }
			set
			{
				if (value != _state)
				{
					changeState(value);
				}
			}
		}

		public static GameState nextState
		{
			get { return _nextState; }
		}

		public static GameState prevState
		{
			get { return _prevState; }
		}

		/// <summary>
		/// The states of play, the ones ApplicationManager.SetLastState saves.
		/// </summary>
		public static bool inActiveState
		{
			get { return _state == GameState.Room || _state == GameState.AR || _state == GameState.Achievements; }
		}

		public static InputState inputState
		{
			get { return _inputState; }
		}

		public static bool IsDragging { get; set; }

		/// <summary>
		/// Starts a transition to newState even when that is the current state (re-entering Room
		/// loads the room of a new case). Set during a transition, it changes its destination.
		/// storeState has no effect here.
		/// </summary>
		public static void changeState(GameState newState, bool storeState = true)
		{
			if (_state != GameState.Transition)
			{
				_prevState = _state;
			}
			_nextState = newState;
			_state = GameState.Transition;
			transitionFrame = Time.frameCount;
			Logger.LogHeaderChannel("Core", "Game state transition from {0} to {1}", _prevState, _nextState);

			if (driver == null)
			{
				GameObject go = new GameObject("GameManager");
				UnityEngine.Object.DontDestroyOnLoad(go);
				driver = go.AddComponent<TransitionDriver>();
			}

			if (onStateTransition != null)
			{
				onStateTransition();
			}
		}

		public static void SendNotification(string recipient, params string[] args)
		{
			if (onNotificationReceived != null)
			{
				onNotificationReceived(recipient, args);
			}
		}

		/// <summary>
		/// Starts the player over: the saved data and the player's items go, and the player is
		/// put on case 0 with its default items.
		/// </summary>
		public static void ResetGame()
		{
			Logger.LogHeaderChannel("Core", "Resetting game.");
			DataService.ClearDatabase();
			PlayerManager.ClearItems();
			PlayerManager.SetCase(0);
			if (onGameReset != null)
			{
				onGameReset();
			}
		}

		static void SetInputState(InputState newState)
		{
			_inputState = newState;
			if (onInputStateChanged != null)
			{
				onInputStateChanged();
			}
		}

		static void CompleteTransition()
		{
			_state = _nextState;
			Logger.LogHeaderChannel("Core", "Game state is now {0}", _state);
			if (onStateChanged != null)
			{
				onStateChanged();
			}
		}

		/// <summary>
		/// Hidden object that completes a pending transition on a later frame.
		/// </summary>
		class TransitionDriver : MonoBehaviour
		{
			void Update()
			{
				if (_state == GameState.Transition && Time.frameCount > transitionFrame && !TransitionLock.Locked)
				{
					CompleteTransition();
				}
			}
		}
	}
}
