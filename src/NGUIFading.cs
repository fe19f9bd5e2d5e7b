/*
 * FadeOut raises the sprite's alpha from 0 to 1 over half a second, one step per frame, ending
 * exactly at 1.
 */
using System.Collections;
using UnityEngine;

public class NGUIFading : MonoBehaviour {
	public const float FLOAT_FadeTime = 0.5f;

	public UISprite sprite;

	public void FadeOut() {
		StartCoroutine(Fade());
	}

	IEnumerator Fade() {
		Color c = sprite.color;
		for(float t = 0f; t < FLOAT_FadeTime; t += Time.deltaTime) {
			c.a = t / FLOAT_FadeTime;
			sprite.color = c;
			yield return null;
		}
		c.a = 1f;
		sprite.color = c;
	}
}
