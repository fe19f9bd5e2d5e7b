using UnityEngine;

public class MessageGUI : MonoBehaviour {
	public UILabel label;

	public void Message(string text) {
		label.text = text;
	}
}
