using UnityEngine;

public class RandomizeColor : MonoBehaviour {
	
	private GUITexture me;
	private float count = 0;
	// Use this for initialization
	void Start () {
		me = this.gameObject.GetComponent<GUITexture>();
	}
	
	// Update is called once per frame
	void Update () {
		if (me != null)
		{
			count += Time.deltaTime;
			// Recolours about every 0.1 seconds; channels in 0.1 to 0.9 never give pure black or
			// white.
			if (count > 0.1f)
			{
				count = 0f;
				me.color = new Color(Random.Range(0.1f, 0.9f), Random.Range(0.1f, 0.9f), Random.Range(0.1f, 0.9f));	
			}
		}
	}
}
