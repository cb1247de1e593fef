using UnityEngine;

/* 
 * Control the tadpole (sperm) movement using just basic Unity physics.
 */

public class TadpoleController : MonoBehaviour {

	private Rigidbody rigidbody;

	void Awake () 
	{
		// Link the Rigidbody component
		rigidbody = GetComponent<Rigidbody> ();
	}

	void FixedUpdate () 
	{
		rigidbody.AddRelativeForce (1, 0, 0);
		// New random yaw and pitch each step; never roll around forward X.
		rigidbody.AddRelativeTorque (0, Random.Range (-0.75f, 0.75f), Random.Range (-0.75f, 0.75f));
	}

}
