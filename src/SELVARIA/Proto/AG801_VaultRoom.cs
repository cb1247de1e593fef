/*
 * Shows or hides the vault puzzle and sets the room camera from the state of the player's vault
 * item, creating that item at state 0 if it is absent. While subscribed, it re-syncs whenever that
 * item changes.
 */
using SELVARIA.Toolkit;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.Proto
{
    public class AG801_VaultRoom : MonoBehaviour, IResetable
    {
        // Room Components
        public GameObject puzzleStage;

        public RoomCameraConfig configOpen;
        public RoomCameraConfig configClosed;

		public void ResetContent()
		{
			// Removing the handler before adding it keeps a single subscription when ResetContent
			// runs more than once.
			PlayerManager.onItemChanged -= PlayerManager_OnItemChanged;
			PlayerManager.onItemChanged += PlayerManager_OnItemChanged;

			if (!PlayerManager.HasItem("vault"))
			{
				PlayerManager.AddItem("vault", 0, false);
			}

			Logger.Log("Resetting vault room");
			SyncState();
		}

		void SyncState()
		{
			PlayerDatum item = PlayerManager.GetItem("vault");

			if (item == null)
			{
				Logger.LogError("Couldn't sync state. Player does not have vault item.");
				return;
			}
			
			// Any state above 0 counts as opened: the puzzle is hidden and the open camera setup
			// is used.
			if (item.state > 0)
			{
				if (puzzleStage)
					puzzleStage.SetActive(false);

				AdvancedRoomCameraController.Instance.Configure(configOpen);
			}
			else // State 0 - Puzzle unlocked
			{
				if (puzzleStage)
					puzzleStage.SetActive(true);

				AdvancedRoomCameraController.Instance.Configure(configClosed);
			}
		}

		void OnDisable()
		{
			OnDeactivated();
		}

		public void OnDeactivated()
		{
			PlayerManager.onItemChanged -= PlayerManager_OnItemChanged;
		}

		void PlayerManager_OnItemChanged(string itemName, int itemState)
		{
			if (itemName == "vault")
			{
				SyncState();
			}
		}
    }
}
