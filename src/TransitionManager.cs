/*
 * Singleton created on first use on its own object kept across scene loads; LoadScene loads at
 * once, or first waits NGUIFading's fade time of 0.5 seconds, the coroutine running on that
 * lasting object.
 */
using System.Collections;
using UnityEngine;

public class TransitionManager : MonoBehaviour {
	private static TransitionManager instance;

	public static TransitionManager Instance {
		get {
			if(instance == null) {
				GameObject go = new GameObject("TransitionManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<TransitionManager>();
			}
			return instance;
		}
	}

	public void LoadScene(string scene, bool afterFade) {
		if(afterFade) {
			StartCoroutine(LoadAfterFade(scene));
		}
		else {
			Application.LoadLevel(scene);
		}
	}

	IEnumerator LoadAfterFade(string scene) {
		yield return new WaitForSeconds(NGUIFading.FLOAT_FadeTime);
		Application.LoadLevel(scene);
	}
}
