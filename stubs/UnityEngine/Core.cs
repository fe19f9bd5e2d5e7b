// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine {
	public class Object {
		string n;
		internal bool destroyed;
		public virtual string name { get { return n; } set { n = value; } }
		public static void Destroy(Object o) { if (!(o is null) && !o.destroyed) Engine.doomed.Add(o); }
		public static void DestroyImmediate(Object o) { Engine.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o) {
			GameObject g = o as GameObject ?? (o as Component)?.gameObject;
			if (!(g is null)) g.keep = true;
		}
		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object x ? this == x : o is null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool keep;
		bool act = true;
		public Transform transform { get; }
		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Engine.objects.Add(this);
		}
		// Unity 3: only this object's own flag; children keep theirs.
		public bool active { get { return act; } set { act = value; } }
		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }
		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			Engine.Added(c);
			return c;
		}
		/// <summary>
		/// Components on inactive child objects are included here, while Unity's parameterless form
		/// leaves out inactive objects.
		/// </summary>
		public T[] GetComponentsInChildren<T>() where T : Component {
			var l = new List<T>();
			Collect(l);
			return l.ToArray();
		}
		void Collect<T>(List<T> l) where T : Component {
			l.AddRange(components.OfType<T>());
			foreach (Transform k in transform.kids) k.gameObject.Collect(l);
		}
		public T GetComponentInChildren<T>() where T : Component { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object arg) { SendMessage(method, arg, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object arg, SendMessageOptions opt) {
			bool got = false;
			if (act && !destroyed) {
				foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray()) {
					var m = Engine.Receiver(b.GetType(), method, arg != null);
					if (m == null || b.destroyed) continue;
					got = true;
					Engine.Invoke(b, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
				}
			}
			if (!got && opt == SendMessageOptions.RequireReceiver) Console.WriteLine("SendMessage " + method + " has no receiver on " + name);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Collider collider { get { return gameObject.collider; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public Camera camera { get { return gameObject.camera; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component {
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		/// <summary>
		/// The routine starts even on an inactive object here, while Unity refuses it and logs an
		/// error.
		/// </summary>
		public void StartCoroutine(IEnumerator routine) { Engine.StartRoutine(this, routine); }
		public void StartCoroutine(string methodName) {
			for (Type t = GetType(); t != null; t = t.BaseType) {
				var m = t.GetMethod(methodName, Engine.Any, null, Type.EmptyTypes, null);
				if (m != null && typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
					var e = (IEnumerator)Engine.Invoke(this, m, null);
					if (e != null) StartCoroutine(e);
					return;
				}
			}
			Console.WriteLine("Coroutine '" + methodName + "' couldn't be started");
		}
	}

	public class Transform : Component {
		internal Transform up;
		internal readonly List<Transform> kids = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		internal N.Matrix4x4 World { get { var l = M.TRS(localPosition, localRotation, localScale); return up is null ? l : l * up.World; } }
		public Vector3 position {
			get { return up is null ? localPosition : M.Point(up.World, localPosition); }
			set { localPosition = up is null ? value : M.Point(M.Inv(up.World), value); }
		}
		public Quaternion rotation {
			get { return up is null ? localRotation : up.rotation * localRotation; }
			set { localRotation = up is null ? value : up.rotation.inv * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		Vector3 Lossy { get { Vector3 s = localScale, p = up is null ? Vector3.one : up.Lossy; return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z); } }
		// Setting the parent keeps the world pose (the scale approximately, as lossy scale).
		public Transform parent {
			get { return up; }
			set {
				if (ReferenceEquals(value, up)) return;
				Vector3 pos = position, s = Lossy;
				Quaternion rot = rotation;
				up?.kids.Remove(this);
				up = value;
				up?.kids.Add(this);
				Vector3 p = up is null ? Vector3.one : up.Lossy;
				localScale = new Vector3(p.x == 0 ? s.x : s.x / p.x, p.y == 0 ? s.y : s.y / p.y, p.z == 0 ? s.z : s.z / p.z);
				rotation = rot;
				position = pos;
			}
		}
		public int childCount { get { return kids.Count; } }
		public int GetChildCount() { return kids.Count; }
		public Transform GetChild(int i) { return kids[i]; }
	}
}
