using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Extension of Menu3D that takes a certain shape and arranges the items
/// from that shape in a fan layout.
/// </summary>
public class Menu3DFan : Menu3D {
	
	/// <summary>
	/// How many slices the items of the menu should be spread across.
	/// </summary>
	public int sliceCount = 4;
	
	/// <summary>
	/// How many sub-divisions (triangles) per slice.
	/// </summary>
	public int sliceDivisions = 8;
	
	/// <summary>
	/// The thickness of the menu. 0=Flat
	/// </summary>
	public float thickness;

	/// <summary>
	/// The material displayed around the thickness.
	/// </summary>
	public Material thickMaterial;

	/// <summary>
	/// If true, rotate slices between them while open.
	/// </summary>
	public bool rotateWhenOpen = true;

	/// <summary>
	/// Rotation amount to apply.
	/// </summary>
	public Vector3 rotationDelta = new Vector3(0,10,0);
	
	/// <summary>
	/// Rotation speed.
	/// </summary>
	public float rotationSpeed = 1.0f;

	/// <summary>
	/// Internal value.
	/// </summary>
	private int _sliceCount = 4;

	/// <summary>
	/// Internal value.
	/// </summary>
	private int _sliceDivisions = 8;

	/// <summary>
	/// Internal value.
	/// </summary>
	private float _thickness;

	/// <summary>
	/// Internal value.
	/// </summary>
	private Material _thickMaterial;

	/// <summary>
	/// Rotation cycle.
	/// </summary>
	private Vector3 rotationFrom;
	private Vector3 rotationTo;
	private float rotationTime;
	private float rotationDistance;

	/// <summary>
	/// Start this instance.
	/// </summary>
	protected void Start (){
		
		//Backup values.
		_sliceCount = sliceCount;
		// These are copied before base.Start so that any override it calls, such as GetItemCount,
		// reads the inspector values instead of the field defaults.
		_sliceDivisions = sliceDivisions;
		_thickness = thickness;
		_thickMaterial = thickMaterial;
		
		//Init base.
		base.Start ();

		//Init rotation
		if(rotateWhenOpen){
			// The sway runs between -rotationDelta and +rotationDelta, so the default (0,10,0)
			// covers a distance of 20.
			rotationFrom = rotationDelta * -1;
			rotationTo = rotationDelta;
			rotationDistance = Vector3.Distance(rotationFrom,rotationTo);
		}
	}
	
	/// <summary>
	/// Executed each frame.
	/// </summary>
	protected void Update () {

		//Clamp values.
		if(thickness<0) thickness = 0;
		// Slices are kept within 1..24 and divisions within 1..32.
		if(sliceCount<1) sliceCount = 1;
		if(sliceCount>24) sliceCount = 24;
		if(sliceDivisions<1) sliceDivisions = 1;
		if(sliceDivisions>32) sliceDivisions = 32;
		// One slice spans 360°. With fewer than 3 divisions, each triangle covers 360° or 180°,
		// which gives degenerate triangles. Three divisions gives 120° each.
		if(sliceCount==1 && sliceDivisions<3) sliceDivisions = 3;
		// Two slices span 180° each, so one division would give a flat 180° triangle. Two
		// divisions gives 90° each.
		if(sliceCount==2 && sliceDivisions<2) sliceDivisions = 2;
		// Any change marks menuDirty once and refreshes the copies, so the geometry is rebuilt
		// from the new values.
		if(sliceDivisions!=_sliceDivisions || sliceCount!=_sliceCount || thickness!=_thickness || _thickMaterial!=thickMaterial){
			menuDirty = true;
			_sliceCount = sliceCount;
			_sliceDivisions = sliceDivisions;
			_thickness = thickness;
			_thickMaterial = thickMaterial;
		}

		//Base Update
		base.Update ();

		//Rotation
		if(items[0].gameObject.active && rotateWhenOpen){
			// The offset is taken before the time is advanced. rotationSpeed is the time for one
			// swing, so a larger value gives a slower sway. With speed 1 and delta (0,10,0), the
			// offset is (0,0,0) after 0.5s.
			Vector3 o = Vector3.MoveTowards(rotationFrom, rotationTo, rotationDistance * rotationTime / rotationSpeed);
			rotationTime+=Time.deltaTime;
			// At the end of each swing the endpoints swap, so the menu swings back.
			if(rotationTime>=rotationSpeed){
				rotationTime = 0;
				Vector3 t = rotationFrom;
				rotationFrom = rotationTo;
				rotationTo = t;
			}
			// The offset is applied to baseRotation each frame rather than added to the current
			// rotation, so it never accumulates.
			Vector3 r = baseRotation.eulerAngles;
			gameObject.transform.rotation = Quaternion.Euler(r.x + o.x,r.y + o.y,r.z + o.z);
		}
	}

	/// <summary>
	/// Gets the amount of items based on sliceCount.
	/// </summary>
	/// <returns>The item count.</returns>
	protected override int GetItemCount(){
		// There is one item per slice, and the copied value keeps the count in step with the built
		// geometry.
		return _sliceCount;
	}

	/// <summary>
	/// Animate the menu.
	/// </summary>
	/// <param name="progress">Animation progress (in %).</param>
	protected override void Animate(float progress){
		// A single slice has nothing to fan open.
		if(_sliceCount>1){
			//Reset menu to hide slices
			if(progress==0){
				for(int i=1; i<_sliceCount; i++){
					GameObject o = items[i].gameObject;
					o.active = false;
				}
			}else{
			
				//Calculate data needed to position the slices
				float sliceTotalAngle = 360 / _sliceCount;
				// Progress is split into one window per slice after the first, using integer
				// division. With 4 slices each window is 33, and progress 50 gives currentSlice 2.
				float sliceAnimationWindow = 100 / (_sliceCount-1);
				int currentSlice = 1 + (int) Mathf.Floor(progress / sliceAnimationWindow);
				
				//First show every sliced already released.
				if(currentSlice < _sliceCount){
					// Slices already released rest at identity, because each mesh is already built
					// at its own angle.
					for(int i=0; i<currentSlice; i++){
						GameObject o = items[i].gameObject;
						o.active = true;
						o.transform.localPosition = new Vector3(0,0,0);
						o.transform.localRotation = Quaternion.identity;
					}
					
					//Second show the current slice animated into position.
					if(currentSlice<(items.Count)){
						// progressSlice is the fraction through the current window. Progress 50 in
						// a 33 window gives about 0.52, so with 4 slices the rotation is 90 - 46.4
						// = 43.6°.
						float progressSlice = (progress - (currentSlice-1)*sliceAnimationWindow) / sliceAnimationWindow;
						GameObject o2 = items[currentSlice].gameObject;
						o2.active = true;
						// The moving slice is kept 0.01 along z, the same offset InitItem uses for
						// unreleased slices.
						o2.transform.localPosition = new Vector3(0,0,0.01f);
						o2.transform.localRotation = Quaternion.Euler(0,0,sliceTotalAngle - sliceTotalAngle * progressSlice);
					}
					
					//Third hide every slice still remaining.
					for(int i=currentSlice+1; i<sliceCount; i++){
						// Slices not yet reached are hidden and preset at i times the slice angle.
						GameObject o = items[i].gameObject;
						o.active = false;
						o.transform.localPosition = new Vector3(0,0,0.01f);
						o.transform.localRotation = Quaternion.Euler(0,0,i * sliceTotalAngle);
					}
				}else{
					// Once every window has passed (for example progress 99 with window 33), all
					// slices are put at rest without changing their visibility.
					for(int i=0; i<_sliceCount; i++){
						GameObject o = items[i].gameObject;
						o.transform.localPosition = new Vector3(0,0,0);
						o.transform.localRotation = Quaternion.Euler(0,0,0);
					}
				}
				
				//finally, show every slice.
				if(progress==100){
					// Only at exactly 100 are all slices made visible.
					for(int i=1; i<_sliceCount; i++){
						GameObject o = items[i].gameObject;
						o.active = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Gets the vertex array for a given item.
	/// </summary>
	/// <returns>The vertices array.</returns>
	/// <param name="idx">Item index.</param>
	protected override Vector3[] GetVertices (int idx){

		// Index 0 is the center and indices 1..d+1 lie on the arc, giving d+2 face vertices. With
		// thickness, two more copies follow, for 3(d+2) in all. For example, d=8 gives 30.
		List<Vector3> rv = new List<Vector3>();

		//First Vertex is the center.
		rv.Add(new Vector3(0,0,0));

		//Calculate outter radius.
		Vector3 radius = new Vector3(0.5f, 0, 0);

		//Angle of each slice.
		float sliceTotal = 360f/_sliceCount;
		float sliceAngle = sliceTotal/_sliceDivisions;
		// Slice 0 is centred on +Y and later slices step clockwise. With 4 slices, slice 0 spans
		// 45° to 135°. A radius of 0.5 gives a disc of diameter 1.
		float sliceRotation = 90-(sliceTotal/2)-(idx*sliceTotal);

		//Rotation matrix
		Matrix4x4 m = new Matrix4x4();
		m.SetTRS(Vector3.zero, Quaternion.Euler( new Vector3(0,0,sliceRotation)), Vector3.one);
		radius = m.MultiplyPoint3x4(radius);
		rv.Add (radius);

		//Rotate around the start radius to reach target.
		for(int i=0; i<_sliceDivisions; i++){
			// Each step rotates the previous point by sliceAngle, so the last point lands at start
			// + sliceTotal.
			m.SetTRS(Vector3.zero, Quaternion.Euler( new Vector3(0,0,sliceAngle)), Vector3.one);
			rv.Add (radius = m.MultiplyPoint3x4(radius));
		}

		//Add thickness points.
		if(thickness>0){
			// The first copy sits at the face and the second at depth thickness. GetTriangles
			// addresses them at offsets d+2 and 2(d+2).
			List<Vector3> trv = new List<Vector3>();
			for(int i=0; i<rv.Count; i++){
				trv.Add (rv[i] + (new Vector3(0,0,0)));
			}
			for(int i=0; i<rv.Count; i++){
				trv.Add (rv[i] + (new Vector3(0,0,thickness)));
			}
			rv.AddRange(trv);
		}
		return rv.ToArray();
	}
	
	/// <summary>
	/// Inits a give slice object.
	/// </summary>
	/// <param name="g">Slice gameobject.</param>
	/// <param name="idx">Slice index.</param>
	protected override void InitItem(GameObject g, int idx){
		
		//Angle of each slice.
		float sliceTotal = 360f/_sliceCount;

		//Move all except Index 0 back to hide them.
		if(idx>0){
			// Every item except 0 starts stacked at its closed angle, pushed 0.01 along z and
			// inactive. Animate reveals them.
			g.transform.rotation = Quaternion.Euler(0,0,sliceTotal*idx);
			g.transform.position += new Vector3(0,0,0.01f);
			g.active = false;
		}
		
		//All items always have the same scale.
		g.transform.localScale = new Vector3(1,1,1);
		
		//Add a collider
		g.AddComponent<MeshCollider>();
		
		//Apply thickness material.
		if(thickness>0){
			// This order matches the sub-meshes: 0 is the face and 1 is the edge.
			Material[] m = {normalMaterial, thickMaterial};
			// Per-renderer copies from materials are used only in play mode. The editor sets
			// sharedMaterials.
			if(Application.isPlaying){
				g.renderer.materials = m;
			}else{
				g.renderer.sharedMaterials = m;
			}
		}
	}

		
	/// <summary>
	/// Gets the Triangles array for a given item.
	/// </summary>
	/// <returns>The triangles array.</returns>
	/// <param name="idx">Item index.</param>
	protected override int[] GetTriangles(int idx){

		//Number of vertices that build the arch.
		int archTriangleCount = _sliceDivisions * 3;

		//Number of vertices that build the back side.
		int edgeTriangleCount = _sliceDivisions * 3;
		
		//Number of vertices that build the start and end edges.
		int sideTriangleCount = 12;
		
		//Number of vertices that build the outter edge.
		int sidesTriangleCount = _sliceDivisions * 2 * 3;

		//Create the triangle array.
		int[] rv;
		// For d=8 this is 24 + 24 + 48 + 12 = 108 indices.
		if(thickness>0){
			rv = new int[archTriangleCount + edgeTriangleCount + sidesTriangleCount + sideTriangleCount];
		}else{
			rv = new int[archTriangleCount];
		}
		
		//Loop each side.
		for(int i=1; i<=_sliceDivisions; i++){
			// The fan is built around the center. Order 0, i+1, i sets the face winding.
			rv[(i-1)*3] = 0;
			rv[(i-1)*3+1] = i+1;
			rv[(i-1)*3+2] = i;
		}
		
		
		//Build edges
		if(thickness>0){
			
			//Amount of side vertices per individual arch.
			int archSideCount = (_sliceDivisions)+2;
			
			// The depth copy starts at 2(d+2) and is wound center, i, i+1, the reverse of the
			// face, so it faces the opposite way.
			for(int i=1; i<=_sliceDivisions; i++){
				//One triangle for the back side
				rv[archTriangleCount + (i-1)*3] = archSideCount*2;
				rv[archTriangleCount + (i-1)*3+1] = archSideCount * 2 + i;
				rv[archTriangleCount + (i-1)*3+2] = archSideCount * 2 + i + 1;
				
				//One square for the outter edge
				rv[archTriangleCount + edgeTriangleCount + (i-1)*6] = archSideCount * 1 + i;
				rv[archTriangleCount + edgeTriangleCount + (i-1)*6+1] = archSideCount * 2 + i + 1;
				rv[archTriangleCount + edgeTriangleCount + (i-1)*6+2] = archSideCount * 2 + i;
				
				rv[archTriangleCount + edgeTriangleCount + (i-1)*6+3] = archSideCount * 1 + i;
				rv[archTriangleCount + edgeTriangleCount + (i-1)*6+4] = archSideCount * 1 + i+1;
				rv[archTriangleCount + edgeTriangleCount + (i-1)*6+5] = archSideCount * 2 + i + 1;
			}
			
			//Build start edge
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount] = archSideCount * 1;
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+1] = archSideCount * 2 + 1;
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+2] = archSideCount * 2;
			
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+3] = archSideCount * 1;
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+3+1] = archSideCount * 1 + 1;
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+3+2] = archSideCount * 2 + 1;
			
			//Build end edge
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+3+3] = archSideCount * 1;
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+3+3+1] = archSideCount * 2 + _sliceDivisions + 1;
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+3+3+2] = archSideCount * 1 + _sliceDivisions + 1;
			
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+3+3+3] = archSideCount * 1;
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+3+3+3+1] = archSideCount * 2;
			rv[archTriangleCount + edgeTriangleCount + sidesTriangleCount+3+3+3+2] = archSideCount * 2 + 1 + _sliceDivisions;
		}
		
		return rv;
	}

	/// <summary>
	/// Sets the sub meshes for each triangle section.
	/// This is used to apply different materials to different sections.
	/// </summary>
	protected override void SetSubMeshes(){
		//When thickness is bigger than zero, we need to split the triangles we defined in the
		//GetTriangles() method into to different sub-meshes.
		if(thickness>0){
			// These counts must match the layout used by GetTriangles.
			int archTriangleCount = _sliceDivisions * 3;
			int edgeTriangleCount = _sliceDivisions * 3;
			int sideTriangleCount = 12;
			int sidesTriangleCount = _sliceDivisions * 2 * 3;
			
			// Sub-mesh 1 is filled first because sub-mesh 0 still holds the full list that
			// triangles reads. Setting 0 first would leave nothing past the arch to take.
			currentMesh.subMeshCount = 2;


			//Assing second sub-mesh containing edge triangles.
			currentMesh.SetTriangles(currentMesh.triangles.Skip(archTriangleCount).Take(edgeTriangleCount + sidesTriangleCount + sideTriangleCount).ToArray(), 1);

			//Assing first sub-mesh containing arch triangles.
			currentMesh.SetTriangles(currentMesh.triangles.Take(archTriangleCount).ToArray(), 0);
		}
	}

	/// <summary>
	/// Gets the UV array for a given item.
	/// </summary>
	/// <returns>The UV array.</returns>
	/// <param name="idx">Item index.</param>
	protected override Vector2[] GetUV(int idx){
		
		//First get vertices
		List<Vector3> rv = new List<Vector3>();
		// This repeats the face geometry of GetVertices, so UVs line up with those vertices one to
		// one.
		rv.Add(new Vector3(0,0,0));
		Vector3 radius = new Vector3(0.5f, 0, 0);
		float sliceTotal = 360f/_sliceCount;
		float sliceAngle = sliceTotal/_sliceDivisions;
		float sliceRotation = 90-(sliceTotal/2)-(idx*sliceTotal);
		Matrix4x4 m = new Matrix4x4();
		m.SetTRS(Vector3.zero, Quaternion.Euler( new Vector3(0,0,sliceRotation)), Vector3.one);
		radius = m.MultiplyPoint3x4(radius);
		rv.Add (radius);
		for(int i=0; i<_sliceDivisions; i++){
			m.SetTRS(Vector3.zero, Quaternion.Euler( new Vector3(0,0,sliceAngle)), Vector3.one);
			rv.Add ( radius = m.MultiplyPoint3x4(radius) );
		}

		//Build array
		int uvCount = rv.Count;
		// This matches the 3(d+2) vertex count when thickness is used.
		if(thickness>0){
			uvCount += rv.Count * 2;
		}
		Vector2[] rv2 = new Vector2[uvCount];
		for(int i=0; i<rv.Count; i++){
			// It maps the radius-0.5 disc onto the 0..1 square. The center maps to (0.5,0.5) and
			// (0,0.5) maps to (0.5,1).
			rv2[i] = new Vector2(0.5f + rv[i].x, 0.5f + rv[i].y);
		}

		if(thickness>0){
			// All edge vertices share UV (0,0).
			for(int i=0; i<rv.Count*2; i++){
				rv2[rv.Count+i] = Vector2.zero;
			}
		}

		return rv2;
	}
}
