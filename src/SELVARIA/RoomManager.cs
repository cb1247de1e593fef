/*
 * Shows one room at a time on the stage and moves between rooms with a fade to black. showRoom
 * validates the request and takes the asset lock. If the room belongs to another case, it switches
 * case first. Otherwise it records the next room and starts FadeThenRoom, which holds the
 * black-screen lock while it clears the old room and sets the new stage content, then releases the
 * lock and waits for the fade up before firing the room-active hooks. OnStateTransition handles
 * leaving room mode by fading out and clearing, or by stopping a running fade.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SELVARIA;
using SELVARIA.Core;
using SELVARIA.Toolkit;
using SELVARIA.UI;

namespace SELVARIA {
	public class RoomManager : MonoBehaviour {

		private static RoomManager _instance;

		public static RoomManager Instance {
			get {
				return _instance;
			}
		}

		void Awake ()
		{
			//If another instance of this singleton class exists, destroy it!
			if (_instance != null && _instance != this) {
				// A second instance is treated as an error and throws rather than destroying
				// itself.
				throw new UnityException ("Cannot have more than one 'RoomManager'!");
			}
			//Else, set the Instance to be reference the current object!
			else {
				_instance = this;
			}
			Logger.LogAwake (this);
		}

		/// <summary>
		/// Transition is set while FadeThenRoom or FadeThenDestroy runs and returned to Idle when
		/// they finish. While it holds, tryShowRoom returns false and showRoom returns early.
		/// </summary>
		public RoomManagerState state;

		public enum RoomManagerState {
			Idle,
			Transition
		}

		private string _currentRoom;
		public string currentRoom {
			get {
				return _currentRoom;
			}
		}
		private string _nextRoom;
		public string nextRoom {
			get {
				return _nextRoom;
			}
		}

		/// <summary>
		/// The room shown before the current one, used by the Android back action. It is filled in
		/// FadeThenRoom and cleared on enable, on every state transition and on each new room
		/// request.
		/// </summary>
		LibraryItem prevRoomItem;
		Coroutine fadeToRoom;	// the running FadeThenRoom, null when none runs



		void Start() {
			Logger.LogStart (this);
			state = RoomManagerState.Idle;

		}

		void OnEnable() {
			prevRoomItem = null;
			Logger.LogEnable (this);
			GameManager.onStateTransition += OnStateTransition;
			PlayerManager.onCaseChanged += OnCaseChanged;
		}

		void OnDisable() {
			Logger.LogDisable (this);
			GameManager.onStateTransition -= OnStateTransition;
			PlayerManager.onCaseChanged -= OnCaseChanged;
			// Releases the locks a fade holds on disable so transitions, the screen and the drawer
			// are not left locked if this goes away mid-transition.
			GameManager.InputLock.Release (this);
			GameManager.TransitionLock.Release (this);
			Fader.Instance.BlackScreenLock.Release (this);
			if (DrawerController.Instance != null) {
				DrawerController.Instance.FullscreenLock.Release (this);
			}
		}



		//Handle this when a case change occurs while in room mode.
		void OnCaseChanged(int caseId) {
			// Requests the Room state again while already in it.
			if(GameManager.state != GameState.Room) {
				return;
			}
			Logger.LogRoom ("Case changed while in room mode.  Initiating room-to-room transition");
			GameManager.changeState (GameState.Room);
		}

		//Handle with state changes
		void OnStateTransition() {

			Logger.LogRoom ("RoomManager reacting to OnStateTransition");

			//If we left the room state, ensure the room is cleared.
			if(GameManager.prevState == GameState.Room && !string.IsNullOrEmpty(currentRoom)) {
				Logger.LogRoom ("RoomManager handling state transition exit: Clearing room {0}.", currentRoom);
				if (state == RoomManagerState.Idle) {
					state = RoomManagerState.Transition;
					StartCoroutine (FadeThenDestroy ());
				} else { 
					// A fade to a room is stopped, with the locks it holds, so it shows no room once room mode is left.
					if (fadeToRoom != null) {
						StopCoroutine (fadeToRoom);
						fadeToRoom = null;
						Fader.Instance.BlackScreenLock.Release (this);
						if (DrawerController.Instance != null) {
							DrawerController.Instance.FullscreenLock.Release (this);
						}
					}
					clearRoom ();
					state = RoomManagerState.Idle;
				}

			}
			// Every state transition drops the previous room, so back cannot return past a mode
			// change.
			prevRoomItem = null;

		}

		void onBackButton() {
			if (GameManager.state == GameState.Room) {
				Logger.LogRoom ("Back button hit while in room.  Escaping room.");
				GameManager.state = GameState.AR;
			}
		}

		//Show a room, but don't override the way we show
		//room when don't have room control (in a case...)
		public bool tryShowRoom(string itemName) {
			// Unlike showRoom, a busy room transition is reported to the caller as false.
			Logger.LogRoom ("Asked to TRY to set room to {0}", itemName);
			if (state == RoomManagerState.Transition) {
				Logger.LogRoom ("Tried to set room to {0}, but already in transition to room {1}", itemName, currentRoom);
				return false;
			}
			showRoom (itemName);
			return true;
		}

		/// <summary>
		/// Throws during a game state transition or for an empty or unknown item name, and does
		/// nothing while a room fade runs. When the room's case differs from the current one, it
		/// stores the item as the last item, switches case and requests the Room state rather than
		/// fading directly.
		/// </summary>
		public void showRoom(string itemName) {
			Logger.LogHeaderChannel ("Room", "Asked to set room to {0}", itemName);
			if (GameManager.state == GameState.Transition) {
				throw new UnityException (string.Format ("Cannot change room while in transition to {0}", GameManager.nextState));
			}

			if (state == RoomManagerState.Transition) {
				Logger.LogRoom (string.Format("Cannot change room to {0} while in transition to room {1}", currentRoom, itemName));
				return;
			}

			if (string.IsNullOrEmpty (itemName))
				throw new UnityException ("Room Manager was asked to set content to a null or empty string");

			if (!Library.ItemExists (itemName))
				throw new UnityException (string.Format ("Room manager asked to show room for item that does not exist: {0}", itemName));

			// Taken for the shown room. clearRoom releases it when the room is cleared.
			GameManager.AssetLock.Acquire (this);

			Logger.LogHeaderChannel ("Room", "Setting current room to {0}", itemName);
			LibraryItem toShow = Library.GetItem (itemName);

			prevRoomItem = null;

			if (GameManager.state == GameState.Transition) {
				Logger.Log ("Asked to set room to {0} while game was in transition; will go to that room after transition is complete.", itemName);
				return;
			} else if (PlayerManager.currentCase != toShow.caseId) {
				Logger.Log ("Asked to set room to {0} of case {1} while in case {2}.  Will need to switch case first.", itemName, toShow.caseId, PlayerManager.currentCase);

				PlayerManager.SetLastItem (itemName);
				PlayerManager.SetCase (toShow.caseId, true);
				GameManager.changeState (GameState.Room);

			} else {

				_nextRoom = itemName;

				// When entering room mode from another state, the state is set directly before the
				// fade starts.
				if (GameManager.state != GameState.Room) {
					GameManager.state = GameState.Room;
				}
				if (state == RoomManagerState.Idle) {
					if (GameManager.onRoomTransition != null) {
						GameManager.onRoomTransition (_nextRoom);
					}
					Logger.LogRoom ("Starting FadeThenRoom coroutine for {0}", itemName);

					// The handle is kept so OnStateTransition can stop this fade if room mode is
					// left partway through.
					fadeToRoom = StartCoroutine (FadeThenRoom ());
				}




			}





		}


		IEnumerator WaitThenDestroy() {

			yield return new WaitForSeconds (1);
			if (GameManager.state != GameState.Room) {
				clearRoom ();
			}	
			state = RoomManagerState.Idle;



		}

		/// <summary>
		/// Holds the transition lock throughout. It runs the room-exit hooks and waits one frame.
		/// Then, unless the drawer's fullscreen lock is held, it holds the screen black, clears the
		/// room and releases black. State returns to Idle in both branches.
		/// </summary>
		IEnumerator FadeThenDestroy() {

			GameManager.TransitionLock.Acquire (this);

			Toolkit.Util.RoomExitRecurse (StageManager.Instance.stage);

			yield return null; //wait for room exit to complete.


			// When the drawer's fullscreen lock is held, the room is neither faded nor cleared
			// here.
			if (DrawerController.Instance != null && DrawerController.Instance.FullscreenLock.Locked) {
				Logger.LogRoom ("Case Intro is doing its thing.  I won't fade out or destroy room.");
			} else {

				Logger.LogRoom ("Doesnt seem like CaseIntro is doing anyhting.  Proceeding with transition");
				Fader.Instance.BlackScreenLock.Acquire (this);
				while (Fader.Instance.state != Fader.FadeState.Black) {
					yield return null;
				}

				clearRoom ();

				Fader.Instance.BlackScreenLock.Release (this);

			}
			state = RoomManagerState.Idle;

			GameManager.TransitionLock.Release (this);


			yield break;
		}

		/// <summary>
		/// Takes the drawer's fullscreen lock only when the drawer is already invisible, so it
		/// stays hidden between rooms. fullscreen records whether this coroutine took the lock, so
		/// only that lock is released at the end.
		/// </summary>
		IEnumerator FadeThenRoom() {

			bool fullscreen = false;
			if (DrawerController.Instance != null && DrawerController.Instance.inventoryState == InventoryState.Invisible) {
				Logger.LogRoom ("On transition to room, drawer is invisible. maintaing drawer invisibility across room transition.");
				DrawerController.Instance.FullscreenLock.Acquire (this);
				fullscreen = true;
			}

			state = RoomManagerState.Transition;
			// Number of frames waited between setting the new content and fading up.
			int transitionFrames = 1;

			Logger.LogRoom ("Beginning fade out to {0}", _nextRoom);

			Fader.Instance.BlackScreenLock.Acquire (this);
			while (Fader.Instance.state != Fader.FadeState.Black) {
				yield return null;
			}
			// The previous room comes from the room being replaced, or is null when no room was
			// shown.
			if (!String.IsNullOrEmpty (_currentRoom)) {
				prevRoomItem = Library.GetItem (_currentRoom);
			} else {
				prevRoomItem = null;
			}
			clearRoom ();
			// Back on Android goes to the previous room, unless the room's own resets (GoBackToRoom) set it.
			BackButton.Instance.SetAndroidOnly (this, GoToPreviousRoom);
			Logger.LogRoom ("RoomManager setting stage to content for item {0}",_nextRoom);
			// This call switches case itself if the item belongs to a case other than the current
			// one.
			StageManager.Instance.SetContentFromItem (_nextRoom);
			_currentRoom = _nextRoom;

			if (GameManager.onRoomChanged != null) {
				GameManager.onRoomChanged (currentRoom);
			}
			Logger.LogRoom ("Stage should have set room to {0}", currentRoom);

			//wait some time
			int startFrame = Time.frameCount;
			while (Time.frameCount < startFrame + transitionFrames) {
				yield return null;
			}

			// Stays black until the drawer's yPosition is 0.3 or less.
			while (DrawerController.Instance != null && DrawerController.Instance.yPosition > 0.3f) {
				yield return null;
			}


			Logger.LogRoom ("Transition frames passed; fading up to {0}", currentRoom);

			// Releasing the black-screen lock lets the fader fade up. The loop below waits for the
			// Black_Fade state before the room counts as active.
			Fader.Instance.BlackScreenLock.Release (this);


			//wait for fade complete
			while (Fader.Instance.state != Fader.FadeState.Black_Fade) {
				yield return null;
			}


			Logger.LogRoom("Fade complete.  Room {0} active.", currentRoom);
			if (fullscreen) {
				DrawerController.Instance.FullscreenLock.Release (this);
			}
			if (GameManager.onRoomActive != null) {
				GameManager.onRoomActive (currentRoom);
			} else {
				Logger.LogRoomWarning ("No listeners to onRoomActive delegate");
			}

			Logger.LogRoomWarning ("After onRoomActive delegate to {0}", currentRoom);

			// Room-enter hooks run last, after the onRoomActive listeners.
			Toolkit.Util.RoomEnterRecurse (StageManager.Instance.stage);
			Logger.LogRoom ("After onRoomEnter on {0}", currentRoom);

			// Returning to Idle and clearing the handle lets a new showRoom start, and tells
			// OnStateTransition there is no fade left to stop.
			state = RoomManagerState.Idle;
			fadeToRoom = null;


		}
		/// <summary>
		/// Returns early when no room is set. Otherwise it clears the stage content and releases
		/// both the background and the asset lock taken in showRoom.
		/// </summary>
		public void clearRoom() {
			Logger.LogRoom ("Asked to clear room.");
			if (currentRoom == null) {
				return;
			}
			Logger.LogHeaderChannel ("Room", "Clearing room " + currentRoom);
			StageManager.Instance.ClearContent ();
			BackgroundManager.Instance.ReleaseBG ();
			_currentRoom = null;
			GameManager.AssetLock.Release (this);

		}

		/// <summary>
		/// The Android back action, ignored during a transition or when there is no previous room.
		/// If the previous room belongs to another case or the player no longer has its item, both
		/// the memory and the back action are dropped. Otherwise the room goes through showRoom.
		/// </summary>
		private void GoToPreviousRoom() {
			if (state != RoomManagerState.Idle) {
				return;
			}
			if (prevRoomItem == null) {
				return;
			} else if (prevRoomItem.caseId != PlayerManager.currentCase || !PlayerManager.HasItem(prevRoomItem.name)) {
				Logger.LogRoom ("Cannot go back to previous room {0}", prevRoomItem.name);
				prevRoomItem = null;
				BackButton.Instance.UnsetAction (this);
				return;
			}
			Logger.LogRoom ("Attempting to go back to previous room: {0}", prevRoomItem);
			showRoom (prevRoomItem.name);
		}
	}
}
