// Stand-in for the Unity engine (UnityEngine): the frame loop, coroutines, time, input, application and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Time {
		internal static double clock;
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// Every frame lasts a fixed 0.02 seconds here, while Unity's deltaTime is the measured
		/// time of the last frame.
		/// </summary>
		public static float deltaTime { get { return 0.02f * timeScale; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static int frameCount { get; internal set; }
		public static float time { get { return (float)clock; } }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public Vector2 position;
		public TouchPhase phase;
		public int tapCount;
	}

	// The host sets the input between frames; buttons down, touches and acceleration last one frame.
	public static class Input {
		static readonly bool[] down = new bool[3];
		static Touch[] t = new Touch[0];
		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; } = new Vector3(0, 0, -1);
		public static Touch[] touches { get { return t; } set { t = value ?? new Touch[0]; } }
		public static int touchCount { get { return t.Length; } }
		public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && down[button]; }
		public static void SetMouseButtonDown(int button) { down[button] = true; }
		internal static void Clear() {
			Array.Clear(down);
			t = new Touch[0];
			acceleration = new Vector3(0, 0, -1);
		}
	}

	public static class Application {
		public static bool isPlaying { get { return true; } }
		public static string loadedLevelName { get; internal set; }
		public static void LoadLevel(string name) { Engine.pending = name; }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public class WaitForSeconds {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForEndOfFrame { }

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		public RequireComponent(Type type) { }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute {
		public AddComponentMenu(string menu) { }
	}
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	// The host's handle on the stand-in engine: scenes, frames, quitting, resetting.
	public static class Engine {
		class Routine {
			public MonoBehaviour owner;
			public IEnumerator it;
			public float until;
			public int frame;
			public bool done;
		}

		internal const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		internal static string pending;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> doomed = new List<Object>();
		internal static readonly List<Camera> cameras = new List<Camera>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly List<MonoBehaviour> toAwake = new List<MonoBehaviour>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static bool building, inFrame;

		public static IReadOnlyList<GameObject> Roots { get { return objects.FindAll(g => g.transform.parent is null); } }

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		public static void Frame() {
			inFrame = true;
			if (pending != null) Load();
			MonoBehaviour[] all = behaviours.ToArray();
			foreach (MonoBehaviour b in all) {
				if (!b.destroyed && !b.started && b.gameObject.active && b.enabled) {
					b.started = true;
					Call(b, "Start");
				}
			}
			// Exactly one FixedUpdate and one physics step run per frame here, while Unity runs as
			// many as the elapsed time calls for, possibly none.
			if (Time.timeScale != 0) {
				Each("FixedUpdate");
				foreach (Rigidbody r in bodies.ToArray()) if (!r.destroyed) r.Step(Time.fixedDeltaTime);
			}
			Each("Update");
			Resume(false);
			Each("LateUpdate");
			Resume(true);
			foreach (Object o in doomed.ToArray()) DestroyNow(o);
			doomed.Clear();
			behaviours.RemoveAll(b => b.destroyed);
			bodies.RemoveAll(r => r.destroyed);
			cameras.RemoveAll(c => c.destroyed);
			Input.Clear();
			Time.frameCount++;
			Time.clock += Time.deltaTime;
			inFrame = false;
		}

		public static void Run(float seconds) {
			for (int i = (int)Math.Round(seconds / 0.02); i > 0; i--) Frame();
		}

		public static void Quit() {
			foreach (MonoBehaviour b in behaviours.ToArray()) if (!b.destroyed) Call(b, "OnApplicationQuit");
		}

		public static void Reset() {
			foreach (GameObject g in objects.ToArray()) DestroyNow(g);
			objects.Clear(); doomed.Clear(); cameras.Clear(); scenes.Clear(); behaviours.Clear();
			bodies.Clear(); toAwake.Clear(); routines.Clear();
			pending = null;
			building = inFrame = false;
			Application.loadedLevelName = null;
			Input.Clear();
			Input.mousePosition = Vector3.zero;
			Time.frameCount = 0;
			Time.clock = 0;
			Time.timeScale = 1f;
		}

		static void Load() {
			string name = pending;
			pending = null;
			foreach (GameObject g in objects.ToArray()) if (!g.destroyed && g.transform.parent is null && !g.keep) DestroyNow(g);
			Application.loadedLevelName = name;
			building = true;
			try {
				if (scenes.TryGetValue(name, out Action build)) build();
				else Console.WriteLine("scene " + name + " is not part of this build: empty scene");
			} finally {
				building = false;
				MonoBehaviour[] awake = toAwake.ToArray();
				toAwake.Clear();
				foreach (MonoBehaviour b in awake) if (!b.destroyed) Call(b, "Awake");
			}
			Console.WriteLine("scene " + name);
		}

		// Awake of a component added while a scene is built waits for the end of the build.
		internal static void Added(Component c) {
			if (c is Rigidbody r) bodies.Add(r);
			if (c is Camera cam) cameras.Add(cam);
			if (!(c is MonoBehaviour b)) return;
			behaviours.Add(b);
			// Awake runs here even when the object is inactive, while Unity waits until the object
			// is first activated.
			if (building) toAwake.Add(b);
			else Call(b, "Awake");
		}

		internal static void DestroyNow(Object o) {
			// A Transform on its own is silently left alone here; Unity also refuses to destroy
			// it, but logs an error.
			if (o is null || o.destroyed || o is Transform) return;
			if (o is GameObject g) {
				foreach (Transform k in g.transform.kids.ToArray()) DestroyNow(k.gameObject);
				g.transform.parent?.kids.Remove(g.transform);
				foreach (Component c in g.components) c.destroyed = true;
				objects.Remove(g);
			} else if (o is Component c) {
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
		}

		static void Each(string method) {
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (!b.destroyed && b.started && b.enabled && b.gameObject.active) Call(b, method);
			}
		}

		static void Call(MonoBehaviour b, string name) {
			MethodInfo m = Find(b.GetType(), name, false, true);
			if (m != null && Invoke(b, m, null) is IEnumerator e) b.StartCoroutine(e);
		}

		// Lifecycle methods take no parameter; message receivers take none or one (the one-parameter form preferred when there is an argument).
		static MethodInfo Find(Type type, string name, bool arg, bool life) {
			var key = (type, life ? "\n" + name : name, arg);
			if (methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(Any)) {
					int n = m.GetParameters().Length;
					if (m.Name == name && (n == 0 || (n == 1 && !life)) && (found == null || (n == 1) == arg)) found = m;
				}
			}
			return methods[key] = found;
		}

		internal static MethodInfo Receiver(Type type, string name, bool arg) { return Find(type, name, arg, false); }

		// An exception in a script is printed on one line and the frame goes on, as Unity logs it.
		internal static object Invoke(MonoBehaviour b, MethodInfo m, object[] args) {
			try {
				return m.Invoke(b, args);
			} catch (Exception ex) {
				Report(ex is TargetInvocationException t && t.InnerException != null ? t.InnerException : ex);
				return null;
			}
		}

		static void Report(Exception ex) { Console.WriteLine(ex.GetType().Name + ": " + ex.Message); }

		internal static void StartRoutine(MonoBehaviour owner, IEnumerator it) {
			var r = new Routine { owner = owner, it = it };
			if (Step(r)) routines.Add(r);
		}

		static bool Step(Routine r) {
			try {
				if (!r.it.MoveNext()) return false;
			} catch (Exception ex) {
				Report(ex);
				return false;
			}
			r.frame = inFrame ? Time.frameCount : Time.frameCount - 1;
			if (r.it.Current is WaitForSeconds w) r.until = Time.time + w.seconds;
			return true;
		}

		// After Update, resumes what waits a frame or for seconds (from the next frame on); after LateUpdate, what waits for the end of the frame.
		static void Resume(bool endOfFrame) {
			foreach (Routine r in routines.ToArray()) {
				if (r.done) continue;
				if (r.owner.destroyed) { r.done = true; continue; }
				object w = r.it.Current;
				// A routine on an inactive object is only paused here and resumes when the object
				// is active again, while Unity stops coroutines when their object is deactivated.
				if (!r.owner.gameObject.active || (w is WaitForEndOfFrame) != endOfFrame) continue;
				if (!endOfFrame && (Time.frameCount <= r.frame || (w is WaitForSeconds && Time.time + 1e-4f < r.until))) continue;
				if (!Step(r)) r.done = true;
			}
			routines.RemoveAll(r => r.done);
		}
	}
}
