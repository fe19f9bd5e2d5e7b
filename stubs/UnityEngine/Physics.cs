// Stand-in for the Unity engine (UnityEngine): meshes, renderers, colliders, cameras and rigid bodies.
using System;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine {
	public class Mesh : Object {
		Vector3[] verts, norms;
		Vector2[] uvs;
		Vector4[] tans;
		readonly List<int[]> subs = new List<int[]> { new int[0] };
		// Arrays are copied in and out, as in Unity.
		static T[] C<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
		public Vector3[] vertices { get { return C(verts); } set { verts = C(value); } }
		public Vector2[] uv { get { return C(uvs); } set { uvs = C(value); } }
		public Vector3[] normals { get { return C(norms); } set { norms = C(value); } }
		public Vector4[] tangents { get { return C(tans); } set { tans = C(value); } }
		public int[] triangles {
			get { return subs.SelectMany(s => s).ToArray(); }
			set { subs.Clear(); subs.Add(C(value)); }
		}
		public int subMeshCount {
			get { return subs.Count; }
			set {
				while (subs.Count < value) subs.Add(new int[0]);
				if (subs.Count > value) subs.RemoveRange(value, subs.Count - value);
			}
		}
		public void SetTriangles(int[] tris, int submesh) { subs[submesh] = C(tris); }
		/// <summary>
		/// Does nothing here, because this stub keeps no bounds; Unity recomputes the mesh's
		/// bounding box from its vertices.
		/// </summary>
		public void RecalculateBounds() { }
		public void RecalculateNormals() {
			Vector3[] v = C(verts), n = new Vector3[v.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3) {
				Vector3 f = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
				n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
	}

	public class MeshFilter : Component {
		/// <summary>
		/// Reading mesh returns the same object that sharedMesh holds, while in Unity the first
		/// read of mesh gives the filter its own copy.
		/// </summary>
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Material : Object {
		public Material(string name) { this.name = name; }
	}

	public class Renderer : Component {
		public Material[] materials { get; set; } = new Material[0];
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
		/// <summary>
		/// Reading material returns the shared first entry, while in Unity the first read gives the
		/// renderer its own copy.
		/// </summary>
		public Material material {
			get { return materials.Length > 0 ? materials[0] : null; }
			set { if (materials.Length == 0) materials = new Material[1]; materials[0] = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class Collider : Component {
		public bool enabled = true;
		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) {
			hit = new RaycastHit();
			return enabled && gameObject.active && Hit(ray, ref hit) && hit.distance <= maxDistance;
		}
		internal virtual bool Hit(Ray ray, ref RaycastHit hit) { return false; }
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		// Slab test in the box's local space; the ray parameter stays world distance since the ray direction is unit length.
		internal override bool Hit(Ray ray, ref RaycastHit hit) {
			N.Matrix4x4 inv = M.Inv(transform.World);
			Vector3 o = M.Point(inv, ray.origin), d = M.Dir(inv, ray.direction), lo = center - size * 0.5f, hi = center + size * 0.5f;
			float[] O = { o.x, o.y, o.z }, D = { d.x, d.y, d.z }, L = { lo.x, lo.y, lo.z }, H = { hi.x, hi.y, hi.z };
			float tin = float.NegativeInfinity, tout = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(D[i]) < 1e-9f) {
					if (O[i] < L[i] || O[i] > H[i]) return false;
					continue;
				}
				float a = (L[i] - O[i]) / D[i], b = (H[i] - O[i]) / D[i];
				if (a > b) (a, b) = (b, a);
				tin = Math.Max(tin, a);
				tout = Math.Min(tout, b);
				if (tin > tout) return false;
			}
			if (tin < 0) return false;
			hit.distance = tin;
			hit.point = ray.GetPoint(tin);
			return true;
		}
	}

	public class MeshCollider : Collider {
		// Both faces count; the nearest triangle in front of the ray wins.
		internal override bool Hit(Ray ray, ref RaycastHit hit) {
			Mesh mesh = gameObject.GetComponent<MeshFilter>()?.mesh;
			if (mesh == null) return false;
			N.Matrix4x4 w = transform.World;
			Vector3[] v = mesh.vertices.Select(p => M.Point(w, p)).ToArray();
			int[] t = mesh.triangles;
			Vector3 dir = ray.direction;
			bool got = false;
			for (int i = 0; i + 2 < t.Length; i += 3) {
				Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a, p = Vector3.Cross(dir, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-9f) continue;
				Vector3 s = ray.origin - a, q = Vector3.Cross(s, e1);
				float u = Vector3.Dot(s, p) / det, vv = Vector3.Dot(dir, q) / det, d = Vector3.Dot(e2, q) / det;
				if (u < 0 || vv < 0 || u + vv > 1 || d < 0 || (got && d >= hit.distance)) continue;
				got = true;
				hit.distance = d;
				hit.point = ray.GetPoint(d);
			}
			return got;
		}
	}

	public static class Screen {
		/// <summary>
		/// The screen is fixed at 800 by 600 pixels here, while Unity reports the real display
		/// size.
		/// </summary>
		public static int width { get { return 800; } }
		public static int height { get { return 600; } }
	}

	// Perspective only; looks along its transform's +Z with +Y up, in its own pixel rect.
	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public float orthographicSize = 5f;
		/// <summary>
		/// The first live camera counts as main here, while Unity picks the first enabled camera
		/// tagged MainCamera.
		/// </summary>
		public static Camera main { get { return Engine.cameras.FirstOrDefault(c => !c.destroyed); } }
		Rect Pixels { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		float TanHalf { get { return MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Rect r = Pixels;
			float th = TanHalf, a = r.width / r.height;
			Vector3 l = transform.rotation.inv * (p - transform.position);
			return new Vector3(r.x + (l.x / (l.z * th * a) + 1) * 0.5f * r.width, r.y + (l.y / (l.z * th) + 1) * 0.5f * r.height, l.z);
		}
		public Ray ScreenPointToRay(Vector3 s) {
			Rect r = Pixels;
			float th = TanHalf, a = r.width / r.height;
			Vector3 d = new Vector3(((s.x - r.x) / r.width * 2 - 1) * th * a, ((s.y - r.y) / r.height * 2 - 1) * th, 1);
			return new Ray(transform.position, transform.rotation * d);
		}
	}

	public enum ForceMode { Impulse }

	// No gravity and no collisions: the engine's physics step moves, turns, damps and puts bodies to sleep.
	public class Rigidbody : Component {
		Vector3 v, w;
		bool kin, asleep;
		public bool isKinematic { get { return kin; } set { if (kin && !value) asleep = false; kin = value; } }
		public Vector3 velocity { get { return v; } set { v = value; if (value != Vector3.zero) asleep = false; } }
		public Vector3 angularVelocity { get { return w; } set { w = value; if (value != Vector3.zero) asleep = false; } }
		public bool IsSleeping() { return asleep; }
		// Impulses on mass 1; a kinematic body ignores them.
		public void AddForce(Vector3 f, ForceMode mode) { if (!kin) { v += f; asleep = false; } }
		public void AddTorque(Vector3 t, ForceMode mode) { if (!kin) { w += t; asleep = false; } }
		internal void Step(float dt) {
			if (kin || asleep || !gameObject.active) return;
			transform.position += v * dt;
			float ang = w.magnitude * dt * Mathf.Rad2Deg;
			if (ang > 0) transform.rotation = Quaternion.AngleAxis(ang, w) * transform.rotation;
			v *= 0.95f;
			w *= 0.95f;
			if (v.sqrMagnitude < 0.005f && w.sqrMagnitude < 0.005f) { v = w = Vector3.zero; asleep = true; }
		}
	}

	public class GUITexture : Behaviour {
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}
}
