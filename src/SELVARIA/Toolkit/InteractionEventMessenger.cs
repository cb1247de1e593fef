/*
 * Routes game events to the IEventHandler components on the same GameObject. GameEventDispatcher
 * gathers their responses and stops at the first that asks to. InteractionEventMessenger turns
 * taps, item uses, Spine animation events, global named triggers and changes to its item's state
 * into such events. It falls back to MessageGenerator defaults when no listener handles a tap or
 * use. ResetContent subscribes to item changes and Spine events, and OnDisable and OnDeactivated
 * remove those subscriptions.
 */
using UnityEngine;
using System;
using Spine;
using Spine.Unity;

namespace SELVARIA.Toolkit
{
	public abstract class GameEventDispatcher : MonoBehaviour
	{
		protected IEventHandler[] FindLocalListeners()
		{
			return gameObject.GetComponents<IEventHandler>();
		}

		protected EventResponse TriggerListeners(string eventType)
		{
			return TriggerListeners(new GameEventEntry(eventType));
		}

		public void TriggerEvent(GameEventEntry gameEvent)
		{
			TriggerListeners(gameEvent);
		}

		/// <summary>
		/// A null event returns false, converted to an EventResponse. Otherwise the result is a
		/// stopping response as soon as a listener succeeds and asks to stop, or else whether at
		/// least one listener succeeded. Example: listeners answering success, null and
		/// success-with-stop halt at the third and never reach a fourth.
		/// </summary>
		protected EventResponse TriggerListeners(GameEventEntry gameEvent)
		{
			if (gameEvent == null)
			{
				Logger.LogError("TriggerListeners given null gameEvent!");
				return false;
			}
			Logger.LogRoom("Triggering event listeners on object {0} with event {1}", gameObject.name, gameEvent.type);

			int sucs = 0;
			IEventHandler[] listeners = FindLocalListeners();
			if (listeners == null)
			{
				Logger.LogRoom("There are no listeners attached to {0}", gameObject.name);
				return false;
			}
			foreach (IEventHandler listener in listeners)
			{
				if (listener == null)
				{
					Logger.LogError("Why is this null?");
				}
				else
				{
					EventResponse success = listener.HandleEvent(gameEvent);
					Logger.LogRoom("{0}: {1}", listener, success);
					if (success != null && success.success)
					{
						if (success.stop)
						{
							Logger.LogRoom("{0} successfully handled {1} and asked event propagation to stop.  Stopping event propagation.", listener, gameEvent);
							EventResponse stopSuccess = new EventResponse(true, true);
							Logger.LogRoom(stopSuccess);
							return stopSuccess;
						}
						else
						{
							sucs++;
						}
					}
				}
			}
			Logger.LogRoom("{0} listeners attached to {1} successfully captured {2} event.", sucs, gameObject.name, gameEvent.type);
			return (sucs > 0);
		}
	}

	public class InteractionEventMessenger : GameEventDispatcher, IResetable, IUsable, ITappable, IContextRelated
	{
		private SkeletonAnimation spineAnim;
		private Animator anim;

		[ItemName]
		public string itemName;
		/// <summary>
		/// Holds -1 until ResetContent reads the item's state. It is the last state seen, used to
		/// ignore change reports that match it.
		/// </summary>
		private int itemState = -1;

		protected virtual void Awake()
		{
			Logger.LogAwake(this);
			if (string.IsNullOrEmpty(itemName))
			{
				Logger.LogWarning("InteractionEventMessenger on '{0}' initialized without itemName filled!", gameObject.name);
			}
			spineAnim = GetComponent<SkeletonAnimation>();
			if (spineAnim != null)
			{
				Logger.LogRoom("{0} has a Spine animation.", gameObject.name);
			}
		}

		public static void InvokeTrigger(string triggerName)
		{
			// Every active messenger in the scene receives the same Custom event with the name
			// argument, and each passes it to its own handlers.
			InteractionEventMessenger[] messengers = FindObjectsOfType(typeof(InteractionEventMessenger)) as InteractionEventMessenger[];
			GameEventEntry e = new GameEventEntry(GameEventType.Custom);
			e.SetArg("name", triggerName);
			foreach (InteractionEventMessenger messenger in messengers)
			{
				messenger.TriggerEvent(e);
			}
		}

		#region IContextRelated implementation
		public void SetContext(string context)
		{
			itemName = context;
		}

		public string GetContext()
		{
			return itemName;
		}
		#endregion

		#region OnSpine
		public void OnSpineEvent(TrackEntry trackEntry, Spine.Event e)
		{
			Logger.LogRoom("Spine event fired: {0}", e.data.name);
			// The Spine event's string value selects the action, and its name is the payload: a
			// message id, a sound name or notification text.
			switch (e.data.String)
			{
				case "InvokeMessage":
					Logger.LogRoom("Spine Invoked Message : {0}", e.data.name);
					MessageManager.InvokeMessage(e.data.name);
					break;
				case "PlaySound":
					Logger.LogRoom("Spine Play Sound : {0}", e.data.name);
					SFXManager.Instance.PlaySound(e.data.name);
					break;
				case "Notification":
					Logger.LogRoom("Spine Show Notification : {0}", e.data.name);
					GameManager.SendNotification("tooltip", new string[] { "show", e.data.name });
					break;
				default:
					Logger.LogRoom("Custom Spine Event Triggered : {0}", e.data.name);
					GameEventEntry gameEvent = new GameEventEntry(GameEventType.SpineEvent);
					gameEvent.SetArg("name", e.data.name);
					// Unrecognised strings reach the local listeners as a SpineEvent carrying the
					// event name.
					TriggerListeners(gameEvent);
					break;
			}
		}
		#endregion

		#region ITappable implementation
		public virtual void OnTapped()
		{
			Logger.LogRoom("Player tapped object {0}", gameObject.name);

			GameEventEntry gameEvent = new GameEventEntry(GameEventType.Tapped);
			EventResponse listenersTriggered = TriggerListeners(gameEvent);
			Logger.LogRoom(listenersTriggered);

			// Only a response with stop set suppresses the default tapped message;
			// TriggerListeners builds such a response when a listener asks to stop.
			if (!listenersTriggered.stop)
			{
				Logger.LogRoom("No event listeners attached to {0} STOPPED {1} event.  Firing default message.", gameObject.name, "Tapped");
				MessageGenerator.OnItemTapped(itemName);
			}
			else
			{
				Logger.LogRoom("Event listeners attached to {0} successfully STOPPED {1} event.", gameObject.name, "Tapped");
			}
		}
		#endregion

		#region IUsable implementation
		public virtual bool OnUsed(string usedWith)
		{
			Logger.LogRoom("Player dragged {0} onto object {1}", usedWith, gameObject.name);

			GameEventEntry gameEvent = new GameEventEntry(GameEventType.UsedWith);
			gameEvent.SetArg("itemName", usedWith);

			// Listeners preempt this action
			bool listenersUsedIt = TriggerListeners(gameEvent);

			// The response is read as a bool here. When it is false the default used-with message
			// fires and false is returned to the caller.
			if (!listenersUsedIt)
			{
				Logger.LogRoom("No listeners used item.  Firing default message.");
				MessageGenerator.OnItemUsedWith(usedWith, itemName);
			}
			else
			{
				Logger.LogRoom("Event listeners attached to {0} successfully captured {1} event.", gameObject.name, "UsedWith");
			}

			return listenersUsedIt;
		}

		public virtual void OnHover(string usedWith)
		{
		}
		#endregion

		// Unlikely Hook
		public virtual void OnEnable()
		{
		}

		public virtual void OnDisable()
		{
			// OnDeactivated already drops both subscriptions; removing a handler that is not
			// subscribed again does nothing.
			OnDeactivated();
			if (spineAnim != null)
			{
				spineAnim.state.Event -= OnSpineEvent;
			}

			PlayerManager.onItemChangedFromTo -= PlayerManager_OnItemChanged;
		}

		public virtual void ResetContent()
		{
			Logger.LogResetContent(this);
			if (!string.IsNullOrEmpty(itemName))
			{
				PlayerDatum datum = PlayerManager.GetItem(itemName);
				if (datum != null)
				{
					itemState = datum.state;
				}
				else
				{
					// A missing item is treated as state 0, so the room still enters a state.
					Logger.LogRoomError("Item {0} did not exist on ResetContent.", itemName);
					itemState = 0;
				}

				Logger.LogRoom("Room {0} Reset with state {1}", itemName, itemState);
				// Listeners get RoomStateEnter for the current state on every reset, with no
				// preceding exit.
				TriggerRoomStateEnter(itemState);
				//  Register our states with our datum
				PlayerManager.onItemChangedFromTo -= PlayerManager_OnItemChanged;
				PlayerManager.onItemChangedFromTo += PlayerManager_OnItemChanged;
			}

			if (spineAnim != null)
			{
				// Removed beforehand, so resetting twice without disabling subscribes once.
				spineAnim.state.Event -= OnSpineEvent;
				spineAnim.state.Event += OnSpineEvent;
				Logger.LogRoom("Registered OnSpineEvent delegate");
			}
			else
			{
				Logger.LogRoom("Unable to register OnSpineEvent delegate");
			}
		}

		private void PlayerManager_OnItemChanged(string newName, int prevState, int state)
		{
			if (itemName != newName)
			{
				return;
			}

			// A report matching itemState is ignored, so a reset that already entered this state
			// does not enter it twice.
			if (state == itemState)
			{
				return;
			}

			Logger.LogRoom("My item '{0}' changed from {1} to {2}!", itemName, prevState, state);

			// Stored before the events fire, so a further report of the same state during dispatch
			// is ignored.
			itemState = state;

			// Example: a change from 1 to 2 sends RoomStateExit with state "1", then
			// RoomStateEnter with state "2".
			GameEventEntry gameEvent = new GameEventEntry(GameEventType.RoomStateExit);
			gameEvent.SetArg("state", prevState.ToString());
			Logger.LogRoom("Triggering room exit from {0}!", prevState);

			TriggerListeners(gameEvent);
			TriggerRoomStateEnter(state);
		}

		private void TriggerRoomStateEnter(int state)
		{
			GameEventEntry gameEvent = new GameEventEntry(GameEventType.RoomStateEnter);
			gameEvent.SetArg("state", state.ToString());

			Logger.LogRoom("Triggering room enter to  {0}!", state);
			TriggerListeners(gameEvent);
		}

		public virtual void OnDeactivated()
		{
			if (spineAnim != null)
			{
				Logger.LogRoom("Unregistering OnSpineEvent");
				spineAnim.state.Event -= OnSpineEvent;
			}
			PlayerManager.onItemChangedFromTo -= PlayerManager_OnItemChanged;
		}
	}
}
