/*
 * Abstract base for components that handle a trigger named by a string.
 */
using UnityEngine;

public abstract class ATriggerHandler : MonoBehaviour
{
	public abstract void TriggerEvent(string name);
}
