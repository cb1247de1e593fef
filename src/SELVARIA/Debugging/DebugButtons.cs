/*
 * Public debug methods that log a given string, add all items through PlayerManager, or reset the
 * game.
 */
using UnityEngine;

namespace SELVARIA.Debugging
{
public class DebugButtons : MonoBehaviour {

	public void PrintSomething (string something) 
	{
		Logger.Log(something);
	}

	public void GetAllItems()
	{
		PlayerManager.AddAllItems();
	}
	public void ResetGame()
	{
		GameManager.ResetGame();
	}
}
}
