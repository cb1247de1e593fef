using UnityEngine;

/// <summary>
/// Both Start and Update are empty, so attaching this component does nothing.
/// </summary>
public class TextDataLoader : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
