/*
 * Extends the event messenger with collectable behaviour. Tapping a collectable adds its item to
 * the player, then either shows a room of that name or hides the object; taps on anything else go
 * to the listeners. On reset, visibility follows whether the item is already held. Uses of other
 * items are broadcast through the static itemUsedWith event before normal dispatch.
 */
using UnityEngine;
using System.Collections;
using SELVARIA;

namespace SELVARIA.Toolkit
{
	public class Interactable : InteractionEventMessenger
	{
		public delegate void TempHandler(string item);

		public static event TempHandler itemUsedWith;

		public enum InteractableState
		{
			Free,
			Busy
		}
		public bool collectable;
		public bool stopTapWhenCollected = true;
		public bool hideWhenCollected = true;
		public bool unshakeable = false;
		public bool goToRoom = false;
		public InteractableState interactableState;

		protected override void Awake()
		{
			Logger.LogAwake(this);
			interactableState = InteractableState.Free;

			// Collecting, room changes and the talk trigger all key on itemName, so an empty name
			// throws at Awake.
			if(string.IsNullOrEmpty(itemName))
			{
				throw new UnityException(string.Format("No item name defined for {0}!", gameObject.name));
			}
			base.Awake();
		}

		protected virtual void OnCollectItem()
		{
			PlayerManager.AddItem(itemName);
			if (goToRoom)
			{
				RoomManager.Instance.showRoom(itemName);
			}
			else if (hideWhenCollected)
			{
				SetVisibility(false);
			}
		}

		IEnumerator Shake()
		{
			float start = Time.time;
			float duration = 0.5f;
			float t = 0;
			Vector3 startPos = this.gameObject.transform.position;

			//calculate shake amount based on the tap animation
			float distance = Vector3.Distance(Camera.main.transform.position, this.gameObject.transform.position);
			// This is the world distance spanned by 2% of the viewport height at the object's
			// depth, so the shake has a similar on-screen size at any distance.
			float shakeAmt = Vector3.Distance(Camera.main.ViewportToWorldPoint(new Vector3(0, 0.1f, distance)),
				Camera.main.ViewportToWorldPoint(new Vector3(0, 0.12f, distance)));

			while (t <= 1)
			{
				t = (Time.time - start) / duration;
				// t runs from 0 to 1 over 0.5 s, and sin(4πt) gives two full up-and-down cycles.
				this.gameObject.transform.position = startPos + new Vector3(0, Mathf.Sin(t * Mathf.PI * 4) * shakeAmt, 0);
				yield return null;
			}
			this.gameObject.transform.position = startPos;
		}

		// 2 sec pause
		IEnumerator FreezeDelay()
		{
			interactableState = InteractableState.Busy;
			float start = Time.time;
			while ((Time.time - start) < 2)
			{
				yield return null;
			}
			interactableState = InteractableState.Free;
		}

		private void SetVisibility(bool visible)
		{
			SpriteRenderer sr = GetComponent<SpriteRenderer>();
			if (sr != null)
			{
				sr.enabled = visible;
			}
			Collider c = GetComponent<Collider>();
			if (c != null)
			{
				c.enabled = visible;
			}

			// Children are activated or deactivated whole, not just their renderers.
			SetChildrenEnabled(visible);
		}

		public override void ResetContent()
		{
			Logger.LogResetContent(this);
			// Only collectables that hide on collect start hidden once the player holds the item;
			// everything else is made visible.
			if (hideWhenCollected && collectable && PlayerManager.HasItem(itemName))
			{
				SetVisibility(false);
			}
			else
			{
				SetVisibility(true);
			}
			// Our talk trigger is inside our reset content because
			// this may Reset AFTER the initial COLLECT event, and
			// we want to demote the bubble to ambient if so.
			if(GameManager.TalkTrigger != null)
			{
				GameManager.TalkTrigger.Invoke(itemName);
			}

			// Run up the chain
			base.ResetContent();

		}

		#region ITappable implementation

		public override void OnHover(string itemName)
		{
		}

		public override void OnTapped()
		{
			Logger.LogRoom("Player tapped object {0}", gameObject.name);
			if (collectable)
			{
				OnCollectItem();
				// With stopTapWhenCollected the item-collected message is skipped. A collectable
				// never reaches the base listener dispatch either way.
				if (stopTapWhenCollected)
				{
					return;
				}
				MessageGenerator.OnItemCollected(itemName);

			}
			else
			{
				base.OnTapped();
			}
		}

		public override bool OnUsed(string usedWith)
		{
			// Empty names end the use without firing itemUsedWith, any listener or the default
			// message.
			if (string.IsNullOrEmpty(itemName) || string.IsNullOrEmpty(usedWith))
			{
				return false;
			}

			if(itemUsedWith != null)
			{
				itemUsedWith.Invoke(usedWith);
			}
			return base.OnUsed(usedWith);
		}

		#endregion

		private void SetChildrenEnabled(bool enabled)
		{
			foreach (Transform child in this.transform)
			{
				child.gameObject.SetActive(enabled);
			}
		}
	}
}
