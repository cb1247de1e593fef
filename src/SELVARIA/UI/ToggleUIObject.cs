/*
 * Shows or hides a UI object through its CanvasGroup, switching alpha, interactability and raycast
 * blocking together. Each public method fetches the CanvasGroup itself if Awake has not yet done
 * so.
 */
using UnityEngine;

namespace SELVARIA.UI
{
	[RequireComponent(typeof(CanvasGroup))]
	public class ToggleUIObject : MonoBehaviour
	{
		private CanvasGroup canvasGroup;

		private void Awake()
		{
			GetCanvasGroup();
		}

		public void EnableUI()
		{
			if (canvasGroup == null)
			{
				GetCanvasGroup();
			}

			canvasGroup.alpha = 1;
			canvasGroup.interactable = true;
			canvasGroup.blocksRaycasts = true;
		}

		public void DisableUI()
		{
			if (canvasGroup == null)
			{
				GetCanvasGroup();
			}

			canvasGroup.alpha = 0;
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		}

		public void ToggleUI()
		{
			if (canvasGroup == null)
			{
				GetCanvasGroup();
			}

			// An alpha of 0.5 or more counts as visible, so ToggleUI hides it; below that it shows
			// it.
			if (canvasGroup.alpha >= 0.5f)
			{
				DisableUI();
			}
			else
			{
				EnableUI();
			}
		}

		private void GetCanvasGroup()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			if (canvasGroup == null)
			{
				throw new UnityException("No CanvasGroup available for UI toggler!");
			}
		}
	}
}
