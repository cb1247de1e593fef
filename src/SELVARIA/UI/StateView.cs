using UnityEngine;

namespace SELVARIA.UI
{
	/// <summary>
	/// Keeps a view active only in the given states. The view follows the state being entered as
	/// soon as a transition starts, so what it holds is awake before the new state arrives. This
	/// sits on an object that stays active, so it keeps hearing state changes while its view is
	/// hidden.
	/// </summary>
	public class StateView : MonoBehaviour
	{
		public GameObject view;
		public GameState[] states;

		private void OnEnable()
		{
			GameManager.onStateTransition += Refresh;
			GameManager.onStateChanged += Refresh;
			Refresh();
		}

		private void OnDisable()
		{
			GameManager.onStateTransition -= Refresh;
			GameManager.onStateChanged -= Refresh;
		}

		private void Refresh()
		{
			GameState state = GameManager.state == GameState.Transition ? GameManager.nextState : GameManager.state;
			view.SetActive(System.Array.IndexOf(states, state) >= 0);
		}
	}
}
