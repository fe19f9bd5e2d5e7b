/*
 * Reads which face of an eight-sided die lies up once it settles. FixedUpdate does nothing while
 * value is set or the body is kinematic, so value must go back to 0 for another read; then it
 * waits for the body to sleep, or stops it at once when stopNow is set.
 */
using UnityEngine;

public class MyDie : MonoBehaviour {
	// Normals of the eight faces in the die's own space; face n is at index n-1 and opposite faces add up to 9.
	static readonly Vector3[] faceNormals = new Vector3[] {
		new Vector3( 1,  1,  1), new Vector3(-1,  1, -1), new Vector3( 1,  1, -1), new Vector3(-1,  1,  1),
		new Vector3( 1, -1, -1), new Vector3(-1, -1,  1), new Vector3( 1, -1,  1), new Vector3(-1, -1, -1)
	};

	public int dieIdx;
	public DieColor dieColor;
	[HideInInspector]
	public Vector3 basPos;
	[HideInInspector]
	public Vector3 basRot;
	[HideInInspector]
	public int value;
	[HideInInspector]
	public bool hitGround;
	[HideInInspector]
	public bool stopNow;

	void Awake() {
		basPos = transform.position;
		basRot = transform.eulerAngles;
	}

	void FixedUpdate() {
		if(value != 0 || rigidbody.isKinematic) {
			return;
		}
		if(stopNow) {
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
		}
		else if(!rigidbody.IsSleeping()) {
			return;
		}
		value = FaceUp();
		hitGround = true;
		stopNow = false;
	}

	int FaceUp() {
		int best = 0;
		// Picks the face whose rotated normal points most nearly up: unrotated, faces 1 to 4 tie
		// at 1 and the strict comparison keeps the first, giving 1.
		float bestDot = float.MinValue;
		for(int i = 0; i < faceNormals.Length; i++) {
			float d = Vector3.Dot(transform.rotation * faceNormals[i], Vector3.up);
			if(d > bestDot) {
				bestDot = d;
				best = i;
			}
		}
		return best + 1;
	}
}
