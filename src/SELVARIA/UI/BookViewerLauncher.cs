/*
 * Keeps one scene instance that opens the book viewer held on its first child. Launch configures
 * BookViewer with a directory, pages and texture size, claims the back button and watches game
 * state transitions. Closing through the back button runs the caller's backAction, while a
 * transition to the main menu closes the viewer without running it.
 */
using UnityEngine;
using SELVARIA.UI;
using System;
using SELVARIA;

namespace SELVARIA.UI
{
	public class BookViewerLauncher : MonoBehaviour
	{
		private static BookViewerLauncher _instance;
		public static BookViewerLauncher Instance { get { return _instance; } }

		GameObject bookViewObj;
		BookViewer bookView;
		Action backAction;

		private void Awake()
		{
			if (_instance != null && _instance != this)
			{
				// Only this duplicate component is destroyed; its GameObject and the existing
				// instance stay.
				Destroy(this);
				return;
			}
			_instance = this;

			// Requires at least one child, and the first is taken as the viewer object.
			bookViewObj = transform.GetChild(0).gameObject;
		}

		private void OnDisable()
		{
			GameManager.onStateTransition -= GameManager_OnStateTransition;
		}

		private void GameManager_OnStateTransition()
		{
			if (GameManager.nextState == GameState.MainMenu)
			{
				if (bookViewObj.activeSelf)
				{
					bookViewObj.SetActive(false);
					BackButton.Instance.UnsetAction("BookViewer");
					GameManager.onStateTransition -= GameManager_OnStateTransition;
				}
			}
		}

		public void Launch(string baseDir, string[] pages, Action backAction, int texX, int texY)
		{
			bookViewObj.SetActive(true);

			bookView = bookViewObj.GetComponent<BookViewer>();
			bookView.baseDir = baseDir;
			bookView.pages = pages;
			bookView.SetTextureSize(texX, texY);

			this.backAction = backAction;

			BackButton.Instance.SetAction("BookViewer", OnBackButton);
			GameManager.onStateTransition += GameManager_OnStateTransition;
		}

		public void OnBackButton()
		{
			bookViewObj.SetActive(false);
			BackButton.Instance.UnsetAction("BookViewer");
			backAction.Invoke();

			GameManager.onStateTransition -= GameManager_OnStateTransition;
		}
	}
}
