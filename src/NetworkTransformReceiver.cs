using UnityEngine;

// Shows a die of another player at the pose that came through the server.
public class NetworkTransformReceiver : MonoBehaviour {
	[HideInInspector]
	public bool gotFinal;

	public void ReceiveTransform(NetworkTransform ntransform) {
		gameObject.active = true;
		transform.position = new Vector3((float)ntransform.GetX(), (float)ntransform.GetY(), (float)ntransform.GetZ());
		transform.eulerAngles = new Vector3((float)ntransform.GetXR(), (float)ntransform.GetYR(), (float)ntransform.GetZR());
	}

	public void ReceiveFinalTransform(NetworkTransform ntransform) {
		ReceiveTransform(ntransform);
		gotFinal = true;
	}
}
