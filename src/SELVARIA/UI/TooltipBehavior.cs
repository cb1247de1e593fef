/*
 * Keeps one popup beside its target RectTransform, moving it every frame, and keeps an optional
 * highlight scaled to the target's height. Init must run first: until it does, Update leaves the
 * popup alone. The popup and target sizes are measured once in Init, after a forced layout pass.
 * With clearOnInteraction, the popup destroys itself when the matching inventory item is dragged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI
{
	public class TooltipBehavior : MonoBehaviour
	{
		private TooltipItem target;

		private RectTransform targetTransform;
		private CanvasGroup canvasGroup;

		private GameObject highlight;

		private float width;
		private float height;

		private float targetWidth;
		private float targetHeight;

		/// <summary>
		/// Y scale of the drawer canvas, or 1 without a drawer; offsets and the popup and highlight
		/// scale are all multiplied by it.
		/// </summary>
		private float canvasScale;


		public void Init(TooltipItem item, RectTransform itemTransform, GameObject highlightPrefab)
		{
			canvasGroup = GetComponent<CanvasGroup>();

			if(DrawerController.Instance != null)
			{
				canvasScale = DrawerController.Instance.GetCanvas().transform.localScale.y;
			} else
			{
				canvasScale = 1f;
			}


			target = item;
			targetTransform = itemTransform;

			var text = transform.FindChild("Wrapper/Text").GetComponent<Text>();
			// A literal backslash-n in the configured message becomes a real line break.
			text.text = target.message.Replace("\\n", "\n");

			transform.localScale = transform.localScale * canvasScale;

			// Forces layout so the Wrapper rect below reflects the new text before it is measured.
			Canvas.ForceUpdateCanvases();

			var rect = transform.FindChild("Wrapper").GetComponent<RectTransform>();
			width = rect.rect.width;
			height = rect.rect.height;

			targetWidth = targetTransform.rect.width;
			targetHeight = targetTransform.rect.height;

			if(target.reverse)
			{
				// Flip y axis by 180 degrees
				var rot = transform.localEulerAngles;
				rot.y = 180;
				transform.localEulerAngles = rot;

				var textRot = text.gameObject.transform.localEulerAngles;
				// Turning the text by 180 on top of the popup's own turn brings it back to
				// readable.
				textRot.y = 180;
				text.transform.localEulerAngles = textRot;
			}


			SetPopupPosition();

			if (target.highlight)
			{
				CreateHighlight(highlightPrefab);
			}

			if (target.clearOnInteraction)
			{
				GameManager.onItemDragged += OnInteraction;
			}
		}


		private void Update()
		{
			if(target == null || targetTransform == null)
			{
				return;
			}

			SetPopupPosition();

			if (highlight != null)
			{
				SetHighlightPosition();
			}
		}


		private void OnDisable()
		{
			GameManager.onItemDragged -= OnInteraction;
		}


		/// <summary>
		/// Worked example with width 200, height 40, offset (10,5) and scale 1: x gets +110 and y
		/// gets +65. With reverse and targetWidth 100, x becomes -110 - 50 = -160. With a highlight
		/// on a scene or inventory item of targetHeight 80, y gets another 20.
		/// </summary>
		private void SetPopupPosition()
		{
			var pos = targetTransform.position;
			float xOffset = (width / 2 + target.offset.x) * canvasScale;
			float yOffset = (height * 1.5f + target.offset.y) * canvasScale;

			if (target.reverse)
			{
				xOffset = -xOffset - ((targetWidth * canvasScale) / 2);
			}

			if (target.highlight)
			{
				if (!string.IsNullOrEmpty(target.sceneItem) || !string.IsNullOrEmpty(target.inventoryItem))
				{
					yOffset += ((targetHeight * canvasScale) / 4);
				}

			}

			transform.position = new Vector3(pos.x + xOffset, pos.y + yOffset, pos.z);
		}

		/// <summary>
		/// Centers the highlight on the target, shifted by the item offset only when
		/// offsetHighlight is set.
		/// </summary>
		private void SetHighlightPosition()
		{
			if (highlight == null)
			{
				return;
			}
			Vector2 offset = Vector2.zero;
			if (target.offsetHighlight)
			{
				offset = target.offset * canvasScale;
			}

			var pos = targetTransform.position;

			highlight.transform.position = new Vector3(pos.x + offset.x, pos.y + offset.y, pos.z);
		}

		/// <summary>
		/// Scales the prefab so its height matches the target's height times 1.3; a target of 80
		/// and a prefab of 40 give 2.6 times the canvas scale. It is parented to the popup, so it
		/// is destroyed with it.
		/// </summary>
		private void CreateHighlight(GameObject highlightPrefab)
		{
			highlight = Instantiate<GameObject>(highlightPrefab);

			var highlightRect = highlight.GetComponent<RectTransform>();
			var ratio = targetHeight / highlightRect.rect.height;
			highlight.transform.localScale = highlight.transform.localScale * canvasScale * ratio * 1.3f;

			SetHighlightPosition();

			highlight.transform.SetParent(transform);
		}


		/// <summary>
		/// Only a drag of this popup's own inventoryItem dismisses it; the handler unsubscribes
		/// before destroying the popup.
		/// </summary>
		private void OnInteraction(string itemName)
		{
			if (target == null)
			{
				return;
			}

			if (itemName != target.inventoryItem)
			{
				return;
			}

			GameManager.onItemDragged -= OnInteraction;

			Logger.LogUI("{0} dragged - dismissing tooltip", itemName);
			Destroy(gameObject);
		}
	}
}
