/*
 * Maps action type names to one shared GameAction object each and lets a serializable entry run
 * whichever action its type selects. The static table is filled once before first use; the Run,
 * Cleanup, Undo and Exit calls look up the entry's type and pass the entry itself, so the action
 * reads its settings from that entry's args. ResetArgs rebuilds those args from the selected
 * action's declaration when the type changes, carrying old values over by position.
 */
using SELVARIA.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELVARIA.Toolkit
{
	public class GameActionType
	{
        /// <summary>
        /// The string values are the table keys; AdvanceRoomState maps to "AdvanceState" and
        /// RendererVisility to "RendererVisibility", so the values, not the constant names,
        /// identify an action.
        /// </summary>
        public const string GiveItem = "GiveItem";
        public const string GoToRoom = "GoToRoom";
        public const string Message = "Message";
        public const string QueueMessage = "QueueMessage";
        public const string WaitForMessage = "WaitForMessage";
        public const string PlaySpine = "PlaySpine";
        public const string QueueSpine = "QueueSpine";
        public const string Reset = "Reset";
        public const string WaitForSpine = "WaitForSpine";
        public const string Log = "Log";
        public const string PlaySound = "PlaySound";
        public const string WaitForSound = "WaitForSound";
        public const string PlayTrack = "PlayTrack";
        public const string EnableCollider = "EnableCollider";
        public const string AdvanceItemState = "AdvanceItemState";
        public const string AdvanceRoomState = "AdvanceState";
        public const string SetRoomState = "SetRoomState";
        public const string WaitSecs = "WaitSecs";
        public const string SetInvisible = "SetInvisible";
        public const string Fullscreen = "Fullscreen";
        public const string Alert = "Alert";
        public const string RendererVisility = "RendererVisibility";
        public const string Trigger = "Trigger";
	}
    
	[Serializable]
	public class GameActionEntry : GameProperty
	{
		/// <summary>
		/// One instance per type serves every entry, so an action keeping state in its own fields
		/// would share it across all entries.
		/// </summary>
		static readonly Dictionary<string, GameAction> actions = new Dictionary<string, GameAction>();

		static GameActionEntry()
		{
            actions[GameActionType.GiveItem] = new GiveItemAction();
            actions[GameActionType.GoToRoom] = new GoToRoomAction();
            actions[GameActionType.Message] = new ShowMessageAction();
            actions[GameActionType.QueueMessage] = new QueueMessageAction();
            actions[GameActionType.WaitForMessage] = new WaitForMessageAction();
            actions[GameActionType.Reset] = new ResetAction();
            actions[GameActionType.PlaySpine] = new PlaySpineAction();
            actions[GameActionType.QueueSpine] = new QueueSpineAction();
            actions[GameActionType.WaitForSpine] = new WaitForSpineAction();
            actions[GameActionType.Log] = new LogAction();
            actions[GameActionType.PlaySound] = new PlaySoundAction();
            actions[GameActionType.WaitForSound] = new WaitSoundAction();
            actions[GameActionType.EnableCollider] = new EnableColliderAction();
            actions[GameActionType.PlayTrack] = new PlayTrackAction();
            actions[GameActionType.AdvanceItemState] = new AdvanceItemStateAction();
            actions[GameActionType.AdvanceRoomState] = new AdvanceRoomStateAction();
            actions[GameActionType.WaitSecs] = new WaitSecsAction();
            actions[GameActionType.SetInvisible] = new SetInvisibleAction();
            actions[GameActionType.Fullscreen] = new FullscreenAction();
            actions[GameActionType.Alert] = new ShowAlertAction();
            actions[GameActionType.RendererVisility] = new RenderVisibilityAction();
            actions[GameActionType.Trigger] = new TriggerAction();
		}

        public GameActionEntry(string type) {
            SetTypeName(type);
        }

        /// <summary>
        /// First() takes whichever key the dictionary enumerates first, an order Dictionary does
        /// not document.
        /// </summary>
        public GameActionEntry() {
            if (actions.Count > 0) {
                var first = actions.First();
                SetTypeName(first.Key);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered type and returns null for actions that
        /// declare no args.
        /// </summary>
        public static GamePropertyArg[] GetGamePropertyArgs(string type) {
            return actions[type].GetArgs();
        }

		/// <summary>
		/// The action's Run is an iterator, so none of its body runs until the caller steps the
		/// returned enumerator, for example as a coroutine.
		/// </summary>
		public IEnumerator Run(GameObject target = null)
		{
		    return actions[type].Run(this, target);
		}
		
		public void Cleanup(GameObject target = null)
		{
            actions[type].Cleanup(this, target);
		}

        public void Undo(GameObject target = null) {
            actions[type].Undo(this, target);
        }

        public void Exit(GameObject target = null)
		{
            actions[type].Exit(this, target);
		}

        public override void ResetArgs()
        {
            var oldArgs = args;
            args = GetGamePropertyArgs(type);

            // With no old args the fresh defaults stay; with none declared, args becomes null and
            // nothing is copied.
            if (oldArgs == null || args == null) {
                return;
            }

            // Copying stops at the shorter array; a value is kept where the new arg has no
            // className or the same one. Switching GoToRoom to GiveItem copies the old roomName
            // value into itemName, whose className is null, and leaves itemState at "0".
            for (int i = 0; i < oldArgs.Length; i++){
                if (i >= args.Length) {
                    break;
                }
                if (String.IsNullOrEmpty(args[i].className) || args[i].className == oldArgs[i].className) {
                    args[i].value = oldArgs[i].value;
                }
            }
        }

		public override string[] GetClassTypes()
		{
			return actions.Keys.ToArray();
		}
	}
}
