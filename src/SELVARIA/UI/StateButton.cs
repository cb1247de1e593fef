using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI
{
	/// <summary>
	/// A button that asks GameManager for a state (camera, achievements, room, main menu). Asking for
	/// the state the game is in, or asking mid-transition, does nothing.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class StateButton : MonoBehaviour
	{
		public GameState state;

		private void OnEnable()
		{
			GetComponent<Button>().onClick.AddListener(Ask);
		}

		private void OnDisable()
		{
			GetComponent<Button>().onClick.RemoveListener(Ask);
		}

		public void Ask()
		{
			if (GameManager.state == state || GameManager.state == GameState.Transition)
			{
				return;
			}
			Logger.LogUI("[StateButton] {0} asks for state {1}", gameObject.name, state);
			GameManager.changeState(state);
		}
	}
}
