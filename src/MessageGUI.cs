/*
 * Shows text on its label and blanks it three seconds after the latest Message call.
 */
using UnityEngine;

public class MessageGUI : MonoBehaviour {
	public UILabel label;
	float shownAt;

	public void Message(string text) {
		label.text = text;
		shownAt = Time.time;
	}

	void Update() {
		if(label.text != "" && Time.time - shownAt >= 3f) {
			label.text = "";
		}
	}
}
