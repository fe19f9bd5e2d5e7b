using UnityEngine;

// Sends the die's pose to the room while it rolls (online only), and its final pose once when it stops.
public class NetworkTransformSender : MonoBehaviour {
	const float FLOAT_SendPeriod = 0.1f;

	private bool sending;
	private float timeSinceSend;

	public void StartSendTransform() {
		if(!StaticUtils.IsLocalGame) {
			sending = true;
			timeSinceSend = FLOAT_SendPeriod;
		}
	}

	public void StopSendTransform() {
		if(!sending) {
			return;
		}
		sending = false;
		NetworkManager.Instance.SendFinalTransform(NetworkTransform.FromTransform(transform));
	}

	void FixedUpdate() {
		if(!sending) {
			return;
		}
		timeSinceSend += Time.deltaTime;
		if(timeSinceSend >= FLOAT_SendPeriod) {
			timeSinceSend = 0f;
			NetworkManager.Instance.SendTransform(NetworkTransform.FromTransform(transform));
		}
	}
}
