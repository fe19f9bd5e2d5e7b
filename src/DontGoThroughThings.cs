/*
 * Stores the object's position at each FixedUpdate, before that physics step moves it.
 */
using UnityEngine;

public class DontGoThroughThings : MonoBehaviour {
	[HideInInspector]
	public Vector3 previousPosition;

	void FixedUpdate() {
		previousPosition = transform.position;
	}
}
