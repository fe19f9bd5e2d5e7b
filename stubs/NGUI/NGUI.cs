// Stand-in for the NGUI toolkit: the widgets, grid and tweens that the scripts use, kept as plain state (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public Color color = Color.white;
}

public class UILabel : UIWidget {
	public string text = "";
}

public class UISprite : UIWidget {
	public string spriteName = "";

	// With no atlas to give the sprite's size, pixel-perfect snaps position and scale to whole pixels.
	public void MakePixelPerfect() {
		Vector3 p = transform.localPosition;
		Vector3 s = transform.localScale;
		transform.localPosition = new Vector3(MathF.Round(p.x), MathF.Round(p.y), MathF.Round(p.z));
		transform.localScale = new Vector3(MathF.Max(1f, MathF.Round(s.x)), MathF.Max(1f, MathF.Round(s.y)), s.z);
	}
}

public class UIInput : MonoBehaviour {
	public string text = "";
}

public class UIGrid : MonoBehaviour {
	public bool sorted;
	public float cellWidth = 200f;

	// Lays the children out in a row, ordered by name when sorted.
	public void Reposition() {
		List<Transform> list = new List<Transform>();
		for(int i = 0; i < transform.childCount; i++) {
			list.Add(transform.GetChild(i));
		}
		if(sorted) {
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}
		for(int i = 0; i < list.Count; i++) {
			list[i].localPosition = new Vector3(cellWidth * i, 0f, 0f);
		}
	}
}

// A tween here jumps to its end pose at once and remembers whether it was played forward (shown).
public abstract class UITweener : MonoBehaviour {
	public bool shown;

	public void Play(bool forward) {
		shown = forward;
		Apply(forward);
	}

	protected abstract void Apply(bool forward);
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void Apply(bool forward) {
		transform.localPosition = forward ? to : from;
	}
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Apply(bool forward) {
		transform.localScale = forward ? to : from;
	}
}

public class TweenTransform : UITweener {
	public Transform from;
	public Transform to;

	protected override void Apply(bool forward) {
		Transform t = forward ? to : from;
		if(t != null) {
			transform.position = t.position;
			transform.rotation = t.rotation;
			transform.localScale = t.localScale;
		}
	}
}
