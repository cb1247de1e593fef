/*
 * Popup component that forwards text display and animation state to an IDialogueHandler found in
 * its children and shows an optional icon on a descendant named Image. Awake looks up both: a
 * missing handler throws, while a missing Image only makes SetIcon log. Pointer presses on the box
 * are passed to MessageDisplayManager's tap handling, and disabling the box clears its icon
 * sprite.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SELVARIA.UI
{
	public class NotificationBox : MonoBehaviour, IPointerDownHandler
	{
		private System.Action callback;
		private Image img;
		private float panelAlpha;
		private IDialogueHandler handler;

		public bool animating
		{
			get { return handler.IsAnimating(); }
		}

		private void Awake()
		{
			Transform imgTran = transform.FindDeepChild("Image");
			if (imgTran != null)
			{
				img = imgTran.gameObject.GetComponent<Image>();
			}

			handler = GetComponentInChildren<IDialogueHandler>();

			if (handler == null)
			{
				throw new UnityException(string.Format("No handler attached to message popup prefab {0}", gameObject));
			}
		}
		
		/**
		 * Fast-forward the display animation to completion.
		 */
		public void FinishNow()
		{
			handler.FinishNow();
		}

		void OnDisable()
		{
			if (img != null && img.sprite !=null)
			{
				img.sprite = null;
			}
		}

		public void OnPointerDown(PointerEventData e)
		{
			MessageDisplayManager.Instance.OnTapped();
		}

		public void SetText(string text)
		{
			handler.Show(text);
		}

		public void SetIcon(Sprite sprite)
		{
			if (img != null)
			{
				img.sprite = sprite;
			}
			else
			{
				Logger.LogUI("Unable to set icon for notification box {0}", gameObject.name);
			}
		}

		public void SetCallback(System.Action action)
		{
			callback = action;
		}
	}
}
