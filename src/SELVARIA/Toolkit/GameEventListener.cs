/*
 * Component that reacts to game events on its GameObject. HandleEvent matches the type and args of
 * the incoming event against evt, checks every condition, and then runs the actions one after
 * another in a coroutine. While that coroutine runs, locked makes further events fail Eval. toRun
 * holds the actions not yet started and toClean the ones finished, so on deactivation (disable or
 * room exit) Cleanup is called on the finished actions and Exit on the ones never started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SELVARIA.Toolkit
{
	public class GameEventListener : MonoBehaviour, IResetable, IEventHandler, IPreResetable, IRoomEnter, IRoomExit
	{	
		public GameEventEntry evt;
		public List<GameConditionEntry> conditions;
		public List<GameActionEntry> actions;
		public int priority;

		public bool StopPropagation = true;

		Queue<GameActionEntry> toRun;
		Queue<GameActionEntry> toClean;
		/// <summary>
		/// Stays set for the whole action run; Eval returns false while it is set.
		/// </summary>
		bool locked;

		public GameEventListener ()
		{
			conditions = new List<GameConditionEntry>();
			actions = new List<GameActionEntry>();
			toRun = new Queue<GameActionEntry>();
			toClean = new Queue<GameActionEntry>();
		}
		
		void OnEnable ()
		{
		}

		void OnDisable ()
		{
			OnDeactivated();
		}

		/// <summary>
		/// A coroutine stopped by disabling the object never reaches the line that clears locked,
		/// so reset clears it here. It also drops queued actions without calling their Exit.
		/// </summary>
		public void PreResetContent ()
		{
			locked = false;
			toRun.Clear();
			HandleEvent(new GameEventEntry(GameEventType.PreReset));
		}
		
		public void ResetContent ()
		{
			HandleEvent(new GameEventEntry(GameEventType.Reset));
		}

		public void OnRoomEnter ()
		{
			HandleEvent(new GameEventEntry(GameEventType.EnterRoom));
		}

		public void OnRoomExit ()
		{
			OnDeactivated();
		}
		
		public EventResponse HandleEvent (GameEventEntry e)
		{
			if (evt.type != e.type)
				return false;
			
			// Every arg configured on this listener must be present on the incoming event with an
			// equal string value, and extra args on the event are ignored. Example: a UsedWith
			// listener with itemName "key" matches an event whose itemName is "key" but not one
			// whose itemName is "rope".
			foreach (GamePropertyArg ep in evt.args) {
				if (e.GetArg(ep.name) == null) {
					Logger.Log(string.Format("Missing required argument: {0}", ep.name));
					return false;
				}
				
				if (e.GetArgValue(ep.name) != ep.value) {
					Logger.Log("Argument {0} does not match ({1} vs {2})", ep.name, e.GetArgValue(ep.name), ep.value);
					return false;	
				}
			}
			
			Logger.Log(string.Format("Event triggered: {0}", e.type));
			
			if (!Eval()) {
				return false;
			}
			
			Logger.Log("Conditions met.  Executing actions.");
			
			RunActions();
			
			return new EventResponse(true, StopPropagation);
		}

		public void AddAction()
		{
			actions.Add(new GameActionEntry());
		}
		
		public void AddCondition()
		{
			conditions.Add(new GameConditionEntry());
		}
		 
		public bool Eval ()
		{
			if (locked) {
				return false;
			}
			
			// Every condition must pass, and an empty list passes.
			foreach (GameConditionEntry cond in conditions) {
				if (!cond.Eval(this.gameObject)) {
					return false;
				}
			}
			
			return true;
		}
		
		public void RunActions ()
		{
			Logger.LogRoom("Executing actions for {0} on {1}", evt.type, gameObject.name);
			
			// StartCoroutine cannot run on an inactive object, so the actions are skipped with a
			// warning.
			if (gameObject.activeInHierarchy) {
				StartCoroutine(RunActionsCo());
			}
			else {
				Logger.LogWarning("Attempted to start coroutine on disabled gameobject {0}", gameObject.name);
			}
		}

		IEnumerator RunActionsCo ()
		{
			locked = true;
			// Copies the list, so edits to actions do not affect a run already in progress.
			toRun = new Queue<GameActionEntry>(actions);
			toClean.Clear();
			
			while (toRun.Count > 0)
			{
				GameActionEntry action = toRun.Dequeue();
				Logger.LogRoom("Running action: {0}", action.type);

				IEnumerator it = action.Run(gameObject);
				
				// Each step of an action takes one frame. Whatever the action yields is thrown
				// away, so a yield instruction from the action is never waited on directly.
				while (it.MoveNext())
				{
					yield return null;
				}
				
				// Not A-Ok with memory churn, but they're tiny objects and it prevents
				// cleanup from running on incompletely run actions
				toClean.Enqueue(action);
			}

			Logger.Log("Actions complete.");
			locked = false;
		}

		void Cleanup()
		{
			Logger.LogRoom("Cleaning up actions on {0}", gameObject.name);
			
			while (toClean.Count > 0)
			{
				GameActionEntry actionEntry = toClean.Dequeue();
				Logger.LogRoom("Cleaning up action: {0}", actionEntry.type);
				actionEntry.Cleanup(gameObject);
			}
		}

		void Exit()
		{
			Logger.LogRoom("GameEventListener interrupted.  Executing mission-critical actions on {0}", gameObject.name);
			
			while (toRun.Count > 0)
			{
				GameActionEntry actionEntry = toRun.Dequeue();
				Logger.LogRoom("Running action Exit: {0}", actionEntry.type);
				actionEntry.Exit(gameObject);
			}
			
			Logger.Log("Actions complete.");
		}
		
		/// <summary>
		/// Cleanup runs before Exit. The action that was running when the coroutine stopped is in
		/// neither queue, so it gets neither call.
		/// </summary>
		public void OnDeactivated()
		{
			Cleanup();
			Exit();
		}
	}
}
