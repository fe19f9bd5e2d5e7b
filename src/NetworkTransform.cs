/*
 * Holds a die's active flag, position and Euler rotation as doubles and copies them between a
 * Unity Transform and an SFS object. FromTransform reads world position and eulerAngles;
 * ToSFSObject writes the keys id, a, x, y, z, rx, ry and rz, and FromSFSObject reads those same
 * keys back, so the two must stay in step.
 */
using com.brararel.eightgame;
using Sfs2X.Entities.Data;
using UnityEngine;

// A die's pose as it travels through the server; Id is the die object's name.
public class NetworkTransform : ITransformData {
	public string Id;
	private bool active;
	private double x, y, z, xr, yr, zr;

	public void SetActive(bool Active) { active = Active; }
	public bool GetActive() { return active; }
	public void SetX(double X) { x = X; }
	public double GetX() { return x; }
	public void SetY(double Y) { y = Y; }
	public double GetY() { return y; }
	public void SetZ(double Z) { z = Z; }
	public double GetZ() { return z; }
	public void SetXR(double XR) { xr = XR; }
	public double GetXR() { return xr; }
	public void SetYR(double YR) { yr = YR; }
	public double GetYR() { return yr; }
	public void SetZR(double ZR) { zr = ZR; }
	public double GetZR() { return zr; }

	public static NetworkTransform FromTransform(Transform t) {
		NetworkTransform nt = new NetworkTransform();
		nt.Id = t.gameObject.name;
		nt.SetActive(t.gameObject.active);
		nt.SetX(t.position.x);
		nt.SetY(t.position.y);
		nt.SetZ(t.position.z);
		// Euler angles in degrees, as Unity reports them.
		nt.SetXR(t.eulerAngles.x);
		nt.SetYR(t.eulerAngles.y);
		nt.SetZR(t.eulerAngles.z);
		return nt;
	}

	public static NetworkTransform FromSFSObject(ISFSObject data) {
		NetworkTransform nt = new NetworkTransform();
		nt.Id = data.GetUtfString("id");
		nt.SetActive(data.GetBool("a"));
		nt.SetX(data.GetDouble("x"));
		nt.SetY(data.GetDouble("y"));
		nt.SetZ(data.GetDouble("z"));
		nt.SetXR(data.GetDouble("rx"));
		nt.SetYR(data.GetDouble("ry"));
		nt.SetZR(data.GetDouble("rz"));
		return nt;
	}

	/// <summary>
	/// Writes into the object it is given rather than making one, so the caller can add its own
	/// keys alongside.
	/// </summary>
	public void ToSFSObject(ISFSObject data) {
		data.PutUtfString("id", Id);
		data.PutBool("a", active);
		data.PutDouble("x", x);
		data.PutDouble("y", y);
		data.PutDouble("z", z);
		data.PutDouble("rx", xr);
		data.PutDouble("ry", yr);
		data.PutDouble("rz", zr);
	}
}
