using UnityEngine;

namespace SELVARIA.UI
{
	public class RestartGameButton : MonoBehaviour 
	{
		void Awake()
		{
			//only ever one of these per scene.
			if (Object.FindObjectOfType(typeof(RestartGameButton)) != this)
				Object.Destroy(gameObject);
		}

		public void RestartGame()
		{
			GameManager.ResetGame();
		}
	}
}
