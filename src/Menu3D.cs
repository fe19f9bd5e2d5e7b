/*
 * Builds a 3D menu as one child GameObject per item, with each item's mesh taken from virtual
 * hooks that subclasses override, and drives it each frame while running both in the editor and in
 * play mode. Update rebuilds items when flagged dirty, moves an open/close progress value between
 * 0 and 100 and hands it to Animate, and in play mode raycasts the pointer for hover, selection
 * and starter colliders. Registered starters decide where the menu is placed and open it, and a
 * starter hit while a menu is open is queued until that menu finishes closing. Events go to C#
 * delegates and, by reflection, to an optional script component, with a lowercase handler name
 * tried before the capitalized one. The static activeMenu and isActive fields are shared by every
 * instance.
 */
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;

[ExecuteInEditMode]

public class Menu3D : MonoBehaviour {

	// PUBLIC FIELDS

	public delegate void OnMenu3DHandler(Menu3D menu);
	public delegate void OnMenu3DItemHandler(Menu3D menu, Menu3DItem item);
	public delegate void OnMenu3DStarterHandler(Menu3D menu, Menu3DStarter starter);

	public Material normalMaterial;
	public Material hoverMaterial;
	public Material activeMaterial;
	public Material disabledMaterial;
	/// <summary>
	/// Progress value set from outside, 0 to 100. HandleMenuAnimation clamps it, and whenever it
	/// changes it overwrites progress.
	/// </summary>
	public int animationProgress = 0;
	public OnMenu3DHandler onBeforeOpen;
	public OnMenu3DHandler onAfterClose;
	public OnMenu3DHandler onAfterCreate;
	public OnMenu3DItemHandler onSelectItem;
	public OnMenu3DItemHandler onItemOver;
	public OnMenu3DItemHandler onItemOut;
	/// <summary>
	/// Seconds for a full open or close. Each frame adds delta*(dt/speed)*100, so speed 0.5 at dt
	/// 0.02 adds 4 per frame and takes 25 frames.
	/// </summary>
	public float animationSpeed = 1f;
	/// <summary>
	/// Maximum length of the raycasts against item and starter colliders.
	/// </summary>
	public int rayCastDistance = 10000;
	public bool closeOnSelect = true;
	public bool hideOnStart = true;
	/// <summary>
	/// Seconds between a selection and the Close it triggers when closeOnSelect is set.
	/// </summary>
	public float waitBeforeClosing = 0.25f;

	// CLASS PROPERTIES

	public List<Menu3DItem> items {
		get {
			return _items;
		}
	}

	// CLASS FIELDS

	protected bool menuDirty = false;
	/// <summary>
	/// When true, the next Update reassigns each item's UVs from GetUV without rebuilding the
	/// geometry.
	/// </summary>
	protected bool UVDirty = false;
	/// <summary>
	/// Menu rotation stored by StartSetTransform after a starter has placed it.
	/// </summary>
	protected Quaternion baseRotation;
	/// <summary>
	/// Set to the new mesh before SetSubMeshes runs, so an override can reach the mesh that is
	/// being built.
	/// </summary>
	protected Mesh currentMesh;
	/// <summary>
	/// Sign gives the direction: +1 while opening and -1 while closing. The
	/// opening/open/closing/closed properties read it together with progress.
	/// </summary>
	protected float animationDelta = 1f;
	protected bool isAnimating = false;
	/// <summary>
	/// Current progress from 0 to 100. _progress holds the last value passed to Animate, so Animate
	/// runs only when the value changes.
	/// </summary>
	protected float progress = 0f;
	protected float _progress = 0f;
	protected int _animationProgress = 0;
	/// <summary>
	/// Index of the item shown as hovered, or -1 when none is.
	/// </summary>
	protected int currentHoverItem = -1;

	// PUBLIC STATIC FIELDS

	public static Menu3D activeMenu;
	/// <summary>
	/// Shared by every Menu3D. It is true from Open until _Close and gates whether a starter opens
	/// directly or is queued.
	/// </summary>
	public static bool isActive = false;

	// PRIVATE FIELDS

	private List<Menu3DItem> _items = new List<Menu3DItem> ();
	private List<Menu3DStarter> starters = new List<Menu3DStarter> ();
	private float waitTime = 0f;
	private bool waitToClose = false;
	private Menu3DStarter _starter = null;
	/// <summary>
	/// Starter queued while this menu was open. _Close starts it after the menu has fully closed.
	/// </summary>
	private Menu3DStarter nextStarter = null;
	/// <summary>
	/// Copies of the public materials, compared every Update so that a change made in the inspector
	/// reapplies the materials to all items.
	/// </summary>
	private Material _normalMaterial;
	private Material _hoverMaterial;
	private Material _activeMaterial;
	private Material _disabledMaterial;
	private int _selectedItemIndex = -1;
	private Menu3DItem _selectedItem = null;
	private Vector2 _screenPos;
	private Touch touch;
	private bool forceOpen = false;
	private Component JSScript;
	/// <summary>
	/// Indexed by the StartMouse and StartTouch enum values. RegisterStarter sets a flag so that
	/// HandleStarters raycasts only for inputs that some starter actually uses.
	/// </summary>
	private bool[] gotStarterMouse = new bool[6] { false, false, false, false, false, false };
	private bool[] gotStarterTouch = new bool[3] { false, false, false };

	// GETTERS / SETTERS

	public Menu3DStarter starter
	{
		get {
			return _starter;
		}
	}

	public int selectedItemIndex
	{
		get {
			return _selectedItemIndex;	
		}
		set {
			SetSelectedItemIndex (value);
		}
	}

	public Menu3DItem selectedItem
	{
		get {
			return _selectedItem;
		}
	}

	/// <summary>
	/// With the initial values (delta 1, progress 0), opening reports true before Open is ever
	/// called. open and closed need progress to be exactly 100 or 0, which HandleMenuAnimation and
	/// _Close produce.
	/// </summary>
	public bool opening {
		get {
			return (animationDelta > 0 && progress < 100f);
		}
	}

	public bool open {
		get {
			return (animationDelta > 0 && progress == 100f);
		}
	}

	public bool closing {
		get {
			return (animationDelta < 0 && progress > 0);
		}
	}

	public bool closed {
		get {
			return (animationDelta < 0 && progress == 0);
		}
	}

	public Vector2 screenPos {
		get {
			return _screenPos;	
		}
	}

	// PUBLIC CLASS INHERITED METHODS

	protected virtual void InitItem(GameObject g, int idx) {

	}

	/// <summary>
	/// Receives progress from 0 to 100 whenever it changes. Subclasses move the item objects here.
	/// </summary>
	protected virtual void Animate(float progress) {

	}

	/// <summary>
	/// The item count drives CreateMenu and CheckItems. A result of 0 makes CreateMenu return
	/// without building anything.
	/// </summary>
	protected virtual int GetItemCount() {
		return 0;
	}

	protected virtual Vector3[] GetVertices(int idx) {
		return null;
	}

	protected virtual int[] GetTriangles(int idx) {
		return null;
	}

	protected virtual Vector2[] GetUV(int idx) {
		return null;
	}

	public virtual void SetTexture(Menu3DItem item) {

	}

	protected virtual void SetSubMeshes() {

	}

	// PUBLIC CLASS METHODS

	public void RegisterStarter(Menu3DStarter starter) {
		// The starter's enum values index the flag arrays, so a value beyond their lengths (6 and
		// 3) would throw.
		starters.Add (starter);
		gotStarterMouse [(int)starter.startMouse] = true;
		gotStarterTouch [(int)starter.startTouch] = true;
	}

	public void JSInit(Component JSScript) {
		this.JSScript = JSScript;	
	}

	// PRIVATE CLASS METHODS

	private Menu3DItem ItemByName(string name) {
		// Linear search of the direct children by name. It attaches a Menu3DItem to a matching
		// child that has none, and returns null when no child matches.
		for (int i = 0;i < transform.GetChildCount ();i++) {
			GameObject g = transform.GetChild (i).gameObject;
			if (g.name == name) {
				Menu3DItem itm = g.GetComponent<Menu3DItem> ();
				if (itm == null) {
					itm = g.AddComponent<Menu3DItem> ();
				}
				return itm;
			}
		}
		return null;
	}

	private void CheckItems() {
		// Rebuilds the list when either the list size or the child count differs from
		// GetItemCount. It reuses children named with a 1-based index and creates the missing
		// ones. For example, with a count of 3 and children Item-1 and Item-2, two are reused and
		// Item-3 is created.
		if (items.Count != GetItemCount () || transform.childCount != GetItemCount ()) {
			items.Clear ();
			int i = 0;
			for (i=0;i<GetItemCount ();i++) {
				Menu3DItem itm = ItemByName("Menu3D-Item-" + (i + 1));
				if (itm == null) {
					CreateItem (i);
				} else {
					itm.Init (i, this);
					items.Add (itm);
				}
			}
		}
		menuDirty = false;
	}

	/// <summary>
	/// Returns false only when a script is attached but lacks the method. With no script it returns
	/// true, so callers skip the capitalized fallback name.
	/// </summary>
	private bool JSCall(string handler, object[] param) {
		if (JSScript != null) {
			MethodInfo m = JSScript.GetType().GetMethod (handler);
			if (m != null) {
				m.Invoke (JSScript, param);
			} else {
				return false;
			}
		} else {
			return true;	
		}
		return true;
	}

	// RAISE METHODS

	protected void Start() {
		// The list is cleared first so CheckItems repopulates it from children already in the
		// scene. In play mode hideOnStart deactivates every child; otherwise Open is deferred to
		// the first Update.
		items.Clear ();
		CheckItems ();
		if (Application.isPlaying) {
			if (hideOnStart) {
				animationProgress = 0;
				_animationProgress = 0;
				for (int i = 0;i < transform.GetChildCount ();i++) {
					GameObject g = transform.GetChild (i).gameObject;
					g.active = false;
				}
			} else {
				forceOpen = true;
			}
		}
	}

	private void SetMaterials() {
		_normalMaterial = normalMaterial;
		_activeMaterial = activeMaterial;
		_hoverMaterial = hoverMaterial;
		_disabledMaterial = disabledMaterial;
		for (int i=0;i<items.Count;i++) {
			items[i].SetMaterial();
		}
	}

	private void CheckMaterials() {
		if (normalMaterial != _normalMaterial || activeMaterial != _activeMaterial || hoverMaterial != _hoverMaterial || disabledMaterial != _disabledMaterial) {
			SetMaterials();
		}
	}

	/// <summary>
	/// Vertices are assigned before triangles because Unity checks triangle indices against the
	/// vertex count. UVs and normals are set before SolveTangents because it reads both. The object
	/// is parented after Init.
	/// </summary>
	private void CreateItem(int idx) {
		GameObject go = new GameObject ("Menu3D-Item-" + (idx + 1));
		MeshFilter meshFilter = null;
		if ((meshFilter = go.GetComponent<MeshFilter> ()) == null) {
			meshFilter = go.AddComponent<MeshFilter> ();
		}
		if (go.GetComponent<MeshRenderer> () == null) {
			go.AddComponent<MeshRenderer> ();
		}
		Mesh mesh = new Mesh ();
		currentMesh = mesh;
		meshFilter.mesh = mesh;
		mesh.vertices = GetVertices (idx);
		mesh.RecalculateBounds ();
		mesh.triangles = GetTriangles (idx);
		SetSubMeshes ();
		mesh.uv = GetUV (idx);
		mesh.RecalculateNormals ();
		SolveTangents (mesh);
		Menu3DItem itm = go.AddComponent<Menu3DItem> ();
		items.Add (itm);
		itm.state = Menu3DItem.ItemState.normal;
		itm.Init (idx, this);
		go.transform.parent = gameObject.transform;
		go.renderer.material = normalMaterial;
		InitItem (go, idx);
	}

	/// <summary>
	/// Old item objects and meshes are destroyed and progress returns to 0 before items are
	/// rebuilt, then the onAfterCreate handlers run.
	/// </summary>
	protected virtual void CreateMenu() {
		ReleaseMeshes ();
		progress = 0f;
		if (GetItemCount () == 0)
			return;
		for (int i = 0; i<GetItemCount(); i++) {
			CreateItem (i);
		}
		menuDirty = false;
		UVDirty = false;
		if (onAfterCreate != null) {
			onAfterCreate(this);
		}
		object[] param = { this };
		if (!JSCall ("onAfterCreate", param)) {
			JSCall ("OnAfterCreate", param);
		}
	}
	
	/// <summary>
	/// Computes per-vertex tangents from positions and UVs. For triangle positions
	/// (0,0,0),(1,0,0),(0,1,0) with matching UVs (0,0),(1,0),(0,1): s1=1, t2=1, s2=t1=0, r=1, so
	/// sdir=(1,0,0) and tdir=(0,1,0).
	/// </summary>
	private void SolveTangents(Mesh mesh)
	{
		int vertexLength = mesh.vertices.Length;
		int triangleLength = mesh.triangles.Length;
		
		Vector3[] tan1 = new Vector3[vertexLength];
		Vector3[] tan2 = new Vector3[vertexLength];
		Vector4[] tangents = new Vector4[vertexLength];
		
		for (long a = 0; a < triangleLength; a += 3)
		{
			long i1 = mesh.triangles[a + 0];
			long i2 = mesh.triangles[a + 1];
			long i3 = mesh.triangles[a + 2];
			
			Vector3 v1 = mesh.vertices[i1];
			Vector3 v2 = mesh.vertices[i2];
			Vector3 v3 = mesh.vertices[i3];
			
			Vector2 w1 = mesh.uv[i1];
			Vector2 w2 = mesh.uv[i2];
			Vector2 w3 = mesh.uv[i3];
			
			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;
			
			float s1 = w2.x - w1.x;
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y;
			float t2 = w3.y - w1.y;
			
			// r is the inverse determinant of the UV edge matrix, which maps the UV edge
			// differences back to position-space directions.
			float r = 1.0f / (s1 * t2 - s2 * t1);
			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
			
			// Each triangle's directions are summed onto all three of its vertices, so shared
			// vertices average their neighbouring faces.
			tan1[i1] += sdir;
			tan1[i2] += sdir;
			tan1[i3] += sdir;
			
			tan2[i1] += tdir;
			tan2[i2] += tdir;
			tan2[i3] += tdir;
		}
		
		for (long a = 0; a < vertexLength; a++)
		{
			Vector3 n = mesh.normals[a];
			Vector3 t1 = tan1[a];
			
			// Gram-Schmidt step: removes the normal component and normalizes. w is -1 when the UV
			// space is mirrored; in the example with n=(0,0,1), Cross gives (0,1,0), dot with tdir
			// is 1, and w is 1.
			Vector3 tmp = (t1 - n * Vector3.Dot(n, t1)).normalized;
			tangents[a] = new Vector4(tmp.x, tmp.y, tmp.z);
			tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t1), tan2[a]) < 0f) ? -1f : 1f;
		}
		mesh.tangents = tangents;
	}

	/// <summary>
	/// In edit mode sharedMesh is destroyed, because reading .mesh outside play mode makes Unity
	/// create an instance copy. The item objects are then destroyed and the list is emptied.
	/// </summary>
	private void ReleaseMeshes() {
		for (int i = 0; i < items.Count; i++) {
			try {
				if (items[i] != null && items[i].gameObject != null) {
					if (Application.isPlaying) {
						DestroyImmediate(items[i].gameObject.GetComponent<MeshFilter>().mesh);
					} else {
						DestroyImmediate(items[i].gameObject.GetComponent<MeshFilter>().sharedMesh);
					}
					DestroyImmediate(items[i].gameObject);
				}
			} finally {
			}
		}
		items.Clear ();
	}

	/// <summary>
	/// Order matters: a deferred Open, then the rebuild, then animation, and pointer input only in
	/// play mode, since ExecuteInEditMode also runs this in the editor.
	/// </summary>
	protected void Update() {
		if (forceOpen) {
			Open ();
			forceOpen = false;	
		}
		CheckDirtyMenu();
		HandleMenuAnimation();
		if (Application.isPlaying) {
			UpdatePlayingApplication();
		}
	}

	// PUBLIC METHODS

	public void Open() {
		// Requires at least one item. Only items[0] is switched on here, and HandleMenuAnimation
		// and _Close use its active flag as the menu's visibility.
		SetSelectedItemIndex (-1);
		if (onBeforeOpen != null) {
			onBeforeOpen(this);
		}
		object[] param = { this };
		if (!JSCall ("onBeforeOpen", param)) {
			JSCall ("OnBeforeOpen", param);
		}
		items [0].gameObject.active = true;
		isActive = true;
		activeMenu = this;
		animationDelta = 1f;
		if (!isAnimating) {
			isAnimating = true;
		}
	}

	public void Close() {
		// Progress counts down from its current value, so closing midway through opening reverses
		// from that point.
		animationDelta = -1f;
		if (!isAnimating) {
			isAnimating = true;
		}
	}

	// PRIVATE METHODS

	private void NormalItem(int idx) {
		GameObject g = gameObject.transform.GetChild(idx).gameObject;
		Menu3DItem itm = g.GetComponent<Menu3DItem> ();
		itm.state = Menu3DItem.ItemState.normal;
		itm.SetMaterial ();
	}

	/// <summary>
	/// A negative index is ignored. An item keeps the active look if it is the selected one, and
	/// otherwise returns to normal.
	/// </summary>
	private void ResetItem(int idx) {
		if (idx < 0) {
			return;	
		}
		GameObject g = gameObject.transform.GetChild(idx).gameObject;
		Menu3DItem itm = g.GetComponent<Menu3DItem> ();
		if (itm.isActive) {
			itm.state = Menu3DItem.ItemState.active;
		} else {
			itm.state = Menu3DItem.ItemState.normal;
		}
		itm.SetMaterial ();
	}

	/// <summary>
	/// Works only when fully open. Items are found by child index but events use items[idx], which
	/// relies on child order matching list order.
	/// </summary>
	private void HoverItem(int idx) {
		if (!open)
			return;
		GameObject g = gameObject.transform.GetChild (idx).gameObject;
		Menu3DItem itm = g.GetComponent<Menu3DItem> ();
		// A normal item that is not already hovered takes the hover and unhovers the previous one.
		// Otherwise any other hovered item is reset; for example, moving from hovered item 1 onto
		// active item 2 resets item 1, sets the index to -1, and leaves item 2 active.
		if (itm.state == Menu3DItem.ItemState.normal && idx != currentHoverItem) {
			if (currentHoverItem >= 0) {
				ResetItem (currentHoverItem);
				if (onItemOut != null) {
					onItemOut (this, items [currentHoverItem]);
				} 
				object[] param = { this, items[currentHoverItem] };
				if (!JSCall ("onItemOut", param)) {
					JSCall ("OnItemOut", param);	
				}
			}
			currentHoverItem = idx;
			itm.state = Menu3DItem.ItemState.hover;
			itm.SetMaterial ();
			if (onItemOver != null) {
				onItemOver (this, itm);
			}
			object[] param2 = { this, itm };
			if (!JSCall ("onItemOver", param2)) {
				JSCall ("OnItemOver", param2);	
			}
		} else {
			if (idx != currentHoverItem && currentHoverItem >= 0) {
				ResetItem (currentHoverItem);
				if (onItemOut != null) {
					onItemOut (this, items [currentHoverItem]);
				} 
				object[] param = { this, items[currentHoverItem] };
				if (!JSCall ("onItemOut", param)) {
					JSCall ("OnItemOut", param);	
				}
				currentHoverItem = -1;
			}
		}
	}

	private void DeActivateItem(int idx) {
		GameObject g = gameObject.transform.GetChild(idx).gameObject;
		Menu3DItem itm = g.GetComponent<Menu3DItem> ();
		itm.isActive = false;
		itm.state = Menu3DItem.ItemState.normal;
		itm.SetMaterial ();
	}

	private void ActivateItem(int idx) {
		GameObject g = gameObject.transform.GetChild(idx).gameObject;
		Menu3DItem itm = g.GetComponent<Menu3DItem> ();
		// Disabled items cannot become active.
		if (itm.state != Menu3DItem.ItemState.disabled) {
			itm.isActive = true;
			itm.state = Menu3DItem.ItemState.active;
			itm.SetMaterial ();
		}
	}

	private void DisableItem(int idx) {
		GameObject g = gameObject.transform.GetChild(idx).gameObject;
		Menu3DItem itm = g.GetComponent<Menu3DItem> ();
		itm.state = Menu3DItem.ItemState.disabled;
		itm.SetMaterial ();
	}

	/// <summary>
	/// Hidden and disabled items return false with no state change. Otherwise events fire, the
	/// previously active item is deactivated, this one is activated, and the close timer starts.
	/// </summary>
	private bool SelectItem(int idx) {
		Menu3DItem itm = items [idx];
		if (itm.state != Menu3DItem.ItemState.hidden && itm.state != Menu3DItem.ItemState.disabled) {
			_selectedItemIndex = idx;
			_selectedItem = itm;
			if (onSelectItem != null) {
				onSelectItem(this, itm);
			}
			object[] param = { this, itm };
			if (!JSCall ("onSelectItem", param)) {
				JSCall ("OnSelectItem", param);	
			}
			// Stops at the first other active item, which holds while at most one item is active
			// at a time.
			for (int i = 0; i < items.Count ; i++) {
				Menu3DItem itm2 = items[i];
				if (itm2.isActive && idx != i)  {
					DeActivateItem(i);
					break;
				}
			}
			ActivateItem(idx);
			if (closeOnSelect) {
				waitTime = 0f;
				waitToClose = true;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the index of the nearest hit among active items, or -1. A minZ of 0 means no hit
	/// yet, and every item needs a collider.
	/// </summary>
	private int ScreenPositionOnMenu(Vector2 pos) {
		float minZ = 0f;
		int idx = -1;
		for (int i = 0;i < items.Count;i++) {
			GameObject g = items[i].gameObject;
			if (g.active) {
				RaycastHit hit;
				if (g.collider.Raycast(Camera.main.ScreenPointToRay (pos), out hit, rayCastDistance)) {
					if (minZ == 0 || minZ > hit.distance) {
						idx = i;
						minZ = hit.distance;	
					}
				}
			}
		}
		return idx;
	}

	/// <summary>
	/// LookRotation(pos - origin) faces the menu away from the viewer. The starter's offsets are
	/// added as Euler angles, the position offset is applied in world space, and the scale is
	/// uniform.
	/// </summary>
	private void StartSetTransform(Vector3 pos, Vector3 origin) {
		gameObject.transform.position = pos;
		Vector3 e = Quaternion.LookRotation (pos - origin).eulerAngles;
		gameObject.transform.rotation = Quaternion.Euler (e.x + starter.addRotation.x, e.y + starter.addRotation.y, e.z + starter.addRotation.z);
		gameObject.transform.position += starter.addPosition;
		gameObject.transform.localScale = Vector3.one * starter.scaleFactor; 
		baseRotation = gameObject.transform.rotation;
		Open ();
	}

	/// <summary>
	/// Percentage example: a hit 20 units away with distanceOnRay 25 places the menu 5 units from
	/// the ray origin. MoveTowards never passes the target point, and any other startLocation
	/// leaves pos at zero.
	/// </summary>
	public void StartOnRay(Ray ray, RaycastHit hit, Menu3DStarter starter) {
		_starter = starter;
		Vector3 pos = Vector3.zero;
		switch (starter.startLocation) {
		case Menu3DStarter.StartLocation.CameraToObjectPercentage:
			pos = Vector3.MoveTowards (ray.origin, hit.point, (Vector3.Distance (ray.origin, hit.point) / 100f) * starter.distanceOnRay);
			break;
		case Menu3DStarter.StartLocation.CameraToObjectAbsolute:
			pos = Vector3.MoveTowards (ray.origin, hit.point, starter.distanceOnRay);
			break;
		case Menu3DStarter.StartLocation.ObjectToCameraAbsolute:
			pos = Vector3.MoveTowards (hit.point, ray.origin, starter.distanceOnRay);
			break;
		}
		StartSetTransform (pos, ray.origin);
	}

	public void StartAbsolute(Menu3DStarter starter) {
		_starter = starter;
		StartSetTransform (starter.absolutePosition, Camera.main.transform.position);
	}

	/// <summary>
	/// Unlike SelectItem, this fires no events and starts no close timer. Passing -1, or any index
	/// outside the list, deactivates every item while still storing that index.
	/// </summary>
	private void SetSelectedItemIndex(int index) {
		for (int i = 0; i < items.Count; i++) {
			Menu3DItem itm = items [i];
			if (i == index) {
				_selectedItem = itm;
				if (itm.state != Menu3DItem.ItemState.active && itm.state != Menu3DItem.ItemState.disabled) {
					itm.state = Menu3DItem.ItemState.active;
					itm.isActive = true;
				}
			} else {
				if (itm.state == Menu3DItem.ItemState.active) {
					itm.isActive = false;
					itm.state = Menu3DItem.ItemState.normal;
				}
			}
		}
		_selectedItemIndex = index;
		SetMaterials ();
	}

	// METHOD HANDLERS

	private void CheckDirtyMenu() {
		if (menuDirty && items.Count > 0) {
			bool active = items [0].gameObject.active;
			if (items [0].gameObject != null) {
				items [0].gameObject.active = false;
			}
			CreateMenu ();
			items [0].gameObject.active = active;
			if (items [0].gameObject.active) {
				Animate (100f);
				Animate (animationProgress);
			}
		}
		CheckItems ();
		if (UVDirty) {
			for (int i = 0; i < items.Count; i++) {
				MeshFilter mf = items[i].gameObject.GetComponent<MeshFilter>();
				if (mf != null) {
					Mesh mesh;
					if (Application.isPlaying) {
						mesh = mf.mesh;
					} else {
						mesh = mf.sharedMesh;
					}
					if (mesh != null) {
						mesh.uv = GetUV(i);
					}
				}
			}
			UVDirty = false;
		}
		CheckMaterials ();
	}

	/// <summary>
	/// The statics are cleared before the queued starter runs, so its StartMenu finds no active
	/// menu and opens directly.
	/// </summary>
	private void _Close() {
		progress = 0f;
		isAnimating = false;
		items [0].gameObject.active = false;
		isActive = false;
		activeMenu = null;
		if (onAfterClose != null) {
			onAfterClose(this);
		}
		object[] param = { this };
		if (!JSCall ("onAfterClose", param)) {
			JSCall ("OnAfterClose", param);	
		}

		if (nextStarter != null) {
			nextStarter.StartMenu();	
			nextStarter = null;
		}
	}

	/// <summary>
	/// Runs only while items[0] is visible. For example, progress 96 with speed 1 and dt 0.05
	/// reaches 101, is clamped to 100, and animation stops. Dropping below 0 calls _Close, which
	/// sets progress to 0 so Animate(0) still runs.
	/// </summary>
	private void HandleMenuAnimation() {
		if (items [0].gameObject.active) {
			if (animationProgress != _animationProgress) {
				if (animationProgress < 0) {
					animationProgress = 0;
				}
				if (animationProgress > 100) {
					animationProgress = 100;
				}
				_animationProgress = animationProgress;
				progress = animationProgress;
			}
			if (isAnimating) {
				progress += ((animationDelta * (Time.deltaTime / animationSpeed)) * 100f);
				if (animationDelta > 0 && progress > 100f) {
					progress = 100f;
					isAnimating = false;
				} else if (animationDelta < 0 && progress < 0f){
					_Close();
				}
			}
			if (progress != _progress) {
				_progress = progress;
				Animate(progress);	
			}
		}
	}

	/// <summary>
	/// Only the first touch is read. Mouse selection fires on press, and touch selection on
	/// release. Returns true after a selection, or when a touch ends off the menu while an item was
	/// hovered, so the caller skips the close timer and starters that frame.
	/// </summary>
	private bool CheckForSelection() {
		int n;
		if (Input.touchCount > 0) {
			touch = Input.touches[0];
			if ((n = ScreenPositionOnMenu(touch.position)) >= 0) {
				if (touch.phase == TouchPhase.Ended) {
					return SelectItem(n);					
				} else {
					HoverItem(n);
				}
			} else {
				if (currentHoverItem != -1) {
					ResetItem(currentHoverItem);
					if (onItemOut != null) {
						onItemOut(this, items[currentHoverItem]);
					} 
					object[] param = { this, items[currentHoverItem] };
					if (!JSCall ("onItemOut", param)) {
						JSCall ("OnItemOut", param);	
					}
					currentHoverItem = -1;
					if (touch.phase == TouchPhase.Ended) {
						return true;	
					}
				}
			}
		} else {
			if ((n = ScreenPositionOnMenu(Input.mousePosition)) >= 0) {
				if (Input.GetMouseButtonDown(0)) {
					return SelectItem(n);	
				} else {
					HoverItem(n);
				}
			} else {
				if (currentHoverItem != -1) {
					ResetItem(currentHoverItem);
					if (onItemOut != null) {
						onItemOut(this, items[currentHoverItem]);
					} 
					object[] param = { this, items[currentHoverItem] };
					if (!JSCall ("onItemOut", param)) {
						JSCall ("OnItemOut", param);	
					}
					currentHoverItem = -1;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Adds frame time until waitBeforeClosing has passed, then calls Close once and clears
	/// waitToClose.
	/// </summary>
	private void WaitToClose() {
		if (waitTime >= waitBeforeClosing) {
			waitToClose = false;
			Close();
		} else {
			waitTime += Time.deltaTime;
		}
	}

	/// <summary>
	/// The nearest hit among starters bound to this button wins. Returns true when no starter was
	/// hit or the hit was queued, and false after opening directly.
	/// </summary>
	private bool HandleStarters(Menu3DStarter.StartMouse startMouse) {
		float minZ = 0f;
		Menu3DStarter starter = null;
		Vector2 pos = Input.mousePosition;
		Ray ray = Camera.main.ScreenPointToRay (pos);
		for (int i = 0; i < starters.Count; i++) {
			if (starters[i].startMouse == startMouse) {
				RaycastHit hit;
				if (starters[i].collider.Raycast(ray, out hit, rayCastDistance)) {
					if (minZ == 0 || hit.distance < minZ) {
						starter = starters[i];
						starter.ray = ray;
						starter.hit = hit;
						minZ = hit.distance;	
						_screenPos = pos;
					}
				}
			}
		}
		if (starter != null) {
			// While a menu is open the new starter is queued on it and true is returned, so the open
			// menu closes first and its _Close starts the queued one.
			if (isActive) {
				activeMenu.nextStarter = starter;
				return true;
			} else {
				starter.StartMenu();
			}
		} else {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike the mouse variant, this returns false when no starter is hit, so a tap on empty space
	/// does not close the menu through HandleStarters.
	/// </summary>
	private bool HandleStarters(Touch touch, Menu3DStarter.StartTouch startTouch) {
		float minZ = 0f;
		Menu3DStarter starter = null;
		Vector2 pos = touch.position;
		Ray ray = Camera.main.ScreenPointToRay (pos);
		for (int i = 0; i < starters.Count; i++) {
			if (starters[i].startTouch == startTouch) {
				RaycastHit hit;
				if (starters[i].collider.Raycast(ray, out hit, rayCastDistance)) {
					if (minZ == 0 || hit.distance < minZ) {
						starter = starters[i];
						starter.ray = ray;
						starter.hit = hit;
						minZ = hit.distance;	
						_screenPos = pos;
					}
				}
			}
		}
		if (starter != null) {
			if (isActive) {
				activeMenu.nextStarter = starter;
				return true;
			} else {
				starter.StartMenu();
			}
		}
		return false;
	}

	/// <summary>
	/// Touch input takes precedence over the mouse. Only one mouse button is handled per frame, in
	/// left, right, middle priority. A true result closes the menu when closeOnSelect is set.
	/// </summary>
	private void HandleStarters() {
		bool closeMenu = false;
		if (Input.touchCount > 0) {
			Touch touch = Input.touches [0];
			if (touch.phase == TouchPhase.Ended) {
				if (touch.tapCount == 1 && gotStarterTouch[(int)Menu3DStarter.StartTouch.Tap]) {
					closeMenu = HandleStarters(touch, Menu3DStarter.StartTouch.Tap);
				} else if (touch.tapCount == 2 && gotStarterTouch[(int)Menu3DStarter.StartTouch.DoubleTap]) {
					closeMenu = HandleStarters(touch, Menu3DStarter.StartTouch.DoubleTap);
				}
			}
		} else {
			if (Input.GetMouseButtonDown (0) && gotStarterMouse[(int)Menu3DStarter.StartMouse.LeftButtonClick]) {
				closeMenu = HandleStarters (Menu3DStarter.StartMouse.LeftButtonClick);
			} else if (Input.GetMouseButtonDown (1) && gotStarterMouse[(int)Menu3DStarter.StartMouse.RightButtonClick]) {
				closeMenu = HandleStarters (Menu3DStarter.StartMouse.RightButtonClick);
			} else if (Input.GetMouseButtonDown (2) && gotStarterMouse[(int)Menu3DStarter.StartMouse.MiddleButtonClick]) {
				closeMenu = HandleStarters (Menu3DStarter.StartMouse.MiddleButtonClick);
			}
		}
		if (isActive && closeMenu && closeOnSelect) {
			Close ();	
		}
	}

	/// <summary>
	/// Only the active menu processes hover and selection, while every menu checks its own starters
	/// each frame.
	/// </summary>
	private void UpdatePlayingApplication() {
		if (activeMenu == this) {
			if (CheckForSelection ()) {
				return;	
			}
			if (waitToClose) {
				WaitToClose();
			}
		}
		HandleStarters ();
	}
}
