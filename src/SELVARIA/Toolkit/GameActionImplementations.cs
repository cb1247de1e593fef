/*
 * Implements the actions the entry table dispatches to. The base class supplies no arguments and
 * do-nothing hooks; each subclass declares its arguments in GetArgs by name and default value,
 * then reads them back in Run by the same names through the entry. Run is a coroutine: most
 * actions do their work and end at once, while WaitForMessageAction keeps yielding frames until
 * the message display is inactive.
 */
using SELVARIA;
using SELVARIA.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELVARIA.Toolkit
{
	// Base class
	abstract class GameAction
	{
		protected GameAction()
		{
		}

        /// <summary>
        /// A null result leaves the entry's args null after ResetArgs.
        /// </summary>
        public virtual GamePropertyArg[] GetArgs() {
            return null;
        }

		public virtual IEnumerator Run(GameActionEntry entry, GameObject target)
		{

            yield break;
		}

		public virtual void Cleanup(GameActionEntry entry, GameObject target)
		{
		}

        public virtual void Undo(GameActionEntry entry, GameObject target) {
        }

		public virtual void Exit(GameActionEntry entry, GameObject target)
		{
		}
	}

    class GoToRoomAction : GameAction {

		public GoToRoomAction()
		{
		}

        public override GamePropertyArg[] GetArgs() {
            // The name roomName must match the key read with GetArgValue in Run.
            return new GamePropertyArg[] {
                new GamePropertyArg("roomName", string.Empty, "itemName"),
            };
        }

		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
            var roomName = entry.GetArgValue("roomName");
            Logger.Log(string.Format("Action: Going To room {0}", roomName));
            RoomManager.Instance.showRoom(roomName);
            yield break;
        }
    }

	class GiveItemAction : GameAction
	{
		public GiveItemAction()
		{
		}

        public override GamePropertyArg[] GetArgs() {
            return new GamePropertyArg[] {
                new GamePropertyArg("itemName", string.Empty, null),
                new GamePropertyArg("itemState", "0", "int"),
            };
        }

		public override IEnumerator Run(GameActionEntry entry, GameObject target = null)
		{
    		// The item is added in Exit, so running the entry and exiting it both add it.
    		Exit(entry, target);
            yield break;
		}

		public override void Exit(GameActionEntry entry, GameObject target = null)
		{
			var itemName = entry.GetArgValue("itemName");
			// Reads itemState as an int; its declared default is "0".
			var state = entry.GetIntValue("itemState");

		    Logger.Log(string.Format("Action: Adding item {0} with state {1}", itemName, state));
            PlayerManager.AddItem(itemName, state, false);
		}
	}

	class ShowMessageAction : GameAction
	{
		public ShowMessageAction()
		{
		}

        public override GamePropertyArg[] GetArgs() {
            return new GamePropertyArg[] {
                new GamePropertyArg("messageId", null, null),
            };
        }

		public override IEnumerator Run(GameActionEntry entry, GameObject target = null)
		{
			String messageId = entry.GetArgValue("messageId");

            Logger.LogRoom("Invoking message by action: {0}", messageId);

            // Differs from QueueMessageAction only in passing true as the second argument.
            MessageManager.InvokeMessage(messageId, true);
            yield break;
		}
	}

	class QueueMessageAction : GameAction
	{
		public QueueMessageAction()
		{
		}

        public override GamePropertyArg[] GetArgs() {
            return new GamePropertyArg[] {
                new GamePropertyArg("messageId", null, null),
            };
        }

		public override IEnumerator Run(GameActionEntry entry, GameObject target = null)
		{
            String messageId = entry.GetArgValue("messageId");

            Logger.LogRoom("Queueing message by action: {0}", messageId);

            MessageManager.InvokeMessage(messageId, false);
            yield break;
		}

	}

	class WaitForMessageAction : GameAction
	{
		public WaitForMessageAction()
		{
		}

        public override GamePropertyArg[] GetArgs() {
            return null;
        }

		public override IEnumerator Run(GameActionEntry entry = null, GameObject target = null)
		{
		    // Yields one frame before the first isActive check, so the check never runs on the
		    // frame the action starts.
		    yield return null;
			// Polls once per frame and ends on the first frame the display reports inactive.
			while (MessageDisplayManager.Instance.isActive) {
				yield return null;
			}
		}
	}

	class ResetAction : GameAction
	{
		public ResetAction()
		{
		}

        public override GamePropertyArg[] GetArgs() {
            return null;
        }

		public override IEnumerator Run(GameActionEntry entry, GameObject target = null)
		{
            // Works on the target passed to Run rather than on any args, since this action
            // declares none.
            target.ResetRecurse();
            yield break;
		}
	}
}
