/*
 * Registers itself with its Menu3D at Start; StartMenu then opens that menu either at a fixed
 * place when startLocation is Absolute, or along ray and hit otherwise. Neither ray nor hit is
 * assigned in this class, so they must be set before StartMenu is called.
 */
using UnityEngine;

/// <summary>
/// Opens its menu when the collider of its object is clicked or tapped, placed by startLocation.
/// </summary>
public class Menu3DStarter : MonoBehaviour {
	public enum StartMouse {
		None, LeftButtonClick, RightButtonClick, MiddleButtonClick
	}

	public enum StartTouch {
		None, Tap, DoubleTap
	}

	public enum StartLocation {
		CameraToObjectPercentage, CameraToObjectAbsolute, ObjectToCameraAbsolute, Absolute
	}

	public Menu3D menu;
	public StartMouse startMouse = StartMouse.LeftButtonClick;
	public StartTouch startTouch = StartTouch.Tap;
	public StartLocation startLocation = StartLocation.CameraToObjectPercentage;
	public float distanceOnRay = 50f;
	public Vector3 addRotation;
	public Vector3 addPosition;
	public float scaleFactor = 1f;
	public Vector3 absolutePosition;

	[HideInInspector]
	public Ray ray;
	[HideInInspector]
	public RaycastHit hit;

	void Start() {
		menu.RegisterStarter(this);
	}

	public void StartMenu() {
		if(startLocation == StartLocation.Absolute) {
			menu.StartAbsolute(this);
		}
		else {
			menu.StartOnRay(ray, hit, this);
		}
	}
}
