/*
 * Drives the extras scene: a fan menu that a click or tap on its starter opens, plus a viewport
 * camera, a flasher and a demo view model. Fan loads the scene and stores the first root's
 * Menu3DFan in the fan field, which Open, Mat, Shown and At all read afterwards. Tests aim input
 * with At, which projects a slice's mesh centre to the screen, and read a slice's state from the
 * name of its current material. Menu3D.isActive and activeMenu show which menu, if any, is open.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.UI.ViewModels;
using Assets.Scripts.UI.Views;
using EZMVVM;
using UnityEngine;
using Xunit;
using Loc = Menu3DStarter.StartLocation;

public class Menu3DTests : SceneTest {
	// A script given to the menu through JSInit.
	public class JS : MonoBehaviour {
		public Menu3DItem got;
		public void OnSelectItem(Menu3D m, Menu3DItem i) { got = i; }
	}

	Menu3DFan fan;

	Menu3DFan Fan() {
		Load("extras");
		Engine.Frame();
		// First throws if no root carries a Menu3DFan.
		return fan = Engine.Roots.Select(g => g.GetComponent<Menu3DFan>()).First(f => f != null);
	}

	// Opens the menu with a click in the middle of the starter and lets the animation end.
	void Open() {
		Fan();
		Do("mouse 400 300 0", "wait 1.2");
		Assert.True(fan.open);
	}

	string Mat(int i) {
		// The material name (normal, hover, active or disabled) is how these tests read a slice's
		// state.
		return fan.items[i].renderer.material.name;
	}

	int Shown() {
		// Counts the slices whose game objects are active, which is how far the fan has opened.
		return fan.items.Count(i => i.gameObject.active);
	}

	// The host command CMD at the screen point of slice I's middle.
	string At(string cmd, int i) {
		Transform t = fan.items[i].transform;
		// Averages the local mesh vertices, rotates the average and adds the position. Scale is
		// not applied, and the screen point is cut down to whole pixels.
		Vector3[] v = t.GetComponent<MeshFilter>().mesh.vertices;
		Vector3 s = Camera.main.WorldToScreenPoint(t.position + t.rotation * (v.Aggregate((a, b) => a + b) / v.Length));
		return cmd + " " + (int)s.x + " " + (int)s.y;
	}

	[Fact]
	public void FanBuildsOneSliceMeshPerItemWithAndWithoutThickness() {
		Menu3DFan fan = Fan();
		Assert.Equal(4, fan.items.Count);
		Mesh flat = fan.items[0].GetComponent<MeshFilter>().mesh;
		// Without thickness a slice has 10 vertices and 24 triangle indices, which is 8 triangles.
		Assert.Equal(10, flat.vertices.Length);
		Assert.Equal(24, flat.triangles.Length);
		fan.thickness = 0.1f;
		// The new thickness takes effect after a frame: 30 vertices, 36 triangles and a second
		// submesh for the edge material.
		Engine.Frame();
		Mesh thick = fan.items[0].GetComponent<MeshFilter>().mesh;
		Assert.Equal(30, thick.vertices.Length);
		Assert.Equal(108, thick.triangles.Length);
		Assert.Equal(2, thick.subMeshCount);
		Assert.Equal(new[] { "normal", "edge" }, fan.items[0].renderer.materials.Select(m => m.name));
	}

	[Fact]
	public void AClickOnTheStarterFansTheMenuOutAndAClickOnASliceSelectsItThenCloses() {
		Fan();
		Menu3DItem picked = null;
		fan.onSelectItem = (m, i) => picked = i;
		JS js = fan.gameObject.AddComponent<JS>();
		// The delegate and the JSInit script both receive the pick.
		fan.JSInit(js);
		Do("mouse 400 300 0", "wait 0.5");
		// Halfway through opening, only one to three of the four slices show.
		Assert.InRange(Shown(), 1, 3);
		Do("wait 0.7");
		Assert.Equal(4, Shown());
		float y = fan.transform.eulerAngles.y;
		Do(At("mouse", 0));
		// Hovering a slice turns the fan around its y axis.
		Assert.NotEqual(y, fan.transform.eulerAngles.y);
		Assert.Equal("hover", Mat(0));
		Do(At("mouse", 1));
		Assert.Equal(new[] { "normal", "hover" }, new[] { Mat(0), Mat(1) });
		Do(At("mouse", 1) + " 0");
		Assert.Equal("active", Mat(1));
		Assert.Equal(1, fan.selectedItemIndex);
		Assert.Same(fan.items[1], picked);
		Assert.Same(picked, js.got);
		// Selecting keeps the fan open for about 0.2 seconds, after which it closes and leaves no
		// menu active.
		Do("wait 0.2");
		Assert.True(fan.open);
		Do("wait 0.1");
		Assert.True(fan.closing);
		Do("wait 1");
		Assert.Equal(0, Shown());
		Assert.False(Menu3D.isActive);
	}

	[Fact]
	public void AClickOnTheStarterWhileOpenClosesTheMenuAndReopensItThere() {
		Open();
		// The click lands 80 pixels right of the first one, still on the starter; the menu closes
		// and reopens centred on the new point.
		Do("mouse 480 300 0", "wait 0.5");
		Assert.True(fan.closing);
		Do("wait 0.6");
		Assert.True(fan.opening);
		Assert.InRange(Camera.main.WorldToScreenPoint(fan.transform.position).x, 479.9f, 480.1f);
	}

	[Fact]
	public void AClickOnAnotherMenusStarterClosesTheOpenMenuThenOpensTheOther() {
		Open();
		Menu3DFan other = new GameObject("Other").AddComponent<Menu3DFan>();
		other.normalMaterial = fan.normalMaterial;
		Menu3DStarter st = new GameObject("OtherStarter").AddComponent<Menu3DStarter>();
		st.transform.position = new Vector3(5.5f, 0f, 0f);
		// The collider puts the second starter under screen point 700, 300; it opens a fan that
		// reuses the first fan's normal material.
		st.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
		st.menu = other;
		Do("wait 0.1", "mouse 700 300 0", "wait 0.5");
		Assert.True(fan.closing);
		Do("wait 2");
		Assert.Same(other, Menu3D.activeMenu);
		Assert.True(other.open);
	}

	[Fact]
	public void ATapOnTheStarterOpensTheMenuAndATapOnASliceSelectsIt() {
		Fan();
		// A tap ending in 2 leaves no menu active, while a tap ending in 1 opens the menu.
		Do("tap 400 300 2", "wait 0.1");
		Assert.False(Menu3D.isActive);
		Do("tap 400 300 1", "wait 1.2");
		Assert.True(fan.open);
		Do(At("tap", 2) + " 1");
		Assert.Equal(2, fan.selectedItemIndex);
		Assert.Equal("active", Mat(2));
	}

	[Fact]
	public void TheViewportCameraFollowsItsCornersAsTheSourceCameraSeesThem() {
		Load("extras");
		UIViewport vp = Get<UIViewport>("ViewportCamera");
		vp.topLeft.position = new Vector3(-4f, 3f, 0f);
		vp.fullSize = 2f;
		Engine.Frame();
		Rect r = vp.camera.rect;
		// Values are rounded to three places so that float noise does not fail the comparison.
		Assert.Equal(new[] { 0.240f, 0.370f, 0.390f, 0.390f, 0.779f }, new[] { r.x, r.y, r.width, r.height, vp.camera.orthographicSize }.Select(f => (float)System.Math.Round(f, 3)));
	}

	[Fact]
	public void TheFlasherTakesANewColourAboutEveryTenthOfASecond() {
		Load("extras");
		GUITexture g = Get<GUITexture>("Flasher");
		List<Color> seen = new List<Color> { g.color };
		// Counts colour changes over 50 frames; 8 to 10 changes are expected, each channel within
		// 0.1-0.9.
		for(int i = 0; i < 50; i++) {
			Engine.Frame();
			if(seen.Last() != g.color) {
				seen.Add(g.color);
			}
		}
		Assert.InRange(seen.Count - 1, 8, 10);
		Assert.All(seen.Skip(1).SelectMany(c => new[] { c.r, c.g, c.b }), f => Assert.InRange(f, 0.1f, 0.9f));
	}

	[Fact]
	public void TheDemoViewModelGivesItsViewARootBuiltFromItsModel() {
		Load("extras");
		Root root = Assert.IsType<Root>(Get<NguiRootContext>("View").Context);
		Assert.Same(Get<DemoViewModel>("DemoViewModel").Root, root);
		Assert.Same(Get<GameLogic>("Model"), root.Model);
	}

	[Theory]
	[InlineData(true, true, "hover", "active")]
	[InlineData(false, true, "normal", "active")]
	[InlineData(true, false, "hover", "hover")]
	[InlineData(false, false, "normal", "normal")]
	public void HoverFallsBackToNormalAndActiveToHoverThenNormal(bool hover, bool active, string hovered, string selected) {
		Open();
		if(!hover) {
			// A null hover material falls back to normal; a null active material falls back to
			// hover, or to normal when both are null. The item state still becomes active.
			fan.hoverMaterial = null;
		}
		if(!active) {
			fan.activeMaterial = null;
		}
		Do(At("mouse", 0));
		Assert.Equal(hovered, Mat(0));
		Do(At("mouse", 0) + " 0");
		Assert.Equal(selected, Mat(0));
		Assert.Equal(Menu3DItem.ItemState.active, fan.items[0].state);
	}

	[Theory]
	[InlineData(Loc.CameraToObjectPercentage, -9.715f)]
	[InlineData(Loc.CameraToObjectAbsolute, -7f)]
	[InlineData(Loc.ObjectToCameraAbsolute, -3.5f)]
	[InlineData(Loc.Absolute, 4f)]
	public void TheStarterPlacesTheMenuOnTheRayOrAtItsAbsolutePosition(Loc loc, float z) {
		Fan();
		Menu3DStarter st = Get<Menu3DStarter>("Starter");
		st.startLocation = loc;
		st.distanceOnRay = 3f;
		st.absolutePosition = new Vector3(0f, 0f, 4f);
		// addPosition lifts the menu to y 1, and scaleFactor doubles its scale whatever the start
		// location.
		st.addPosition = Vector3.up;
		st.scaleFactor = 2f;
		Do("mouse 400 300 0");
		Vector3 p = fan.transform.position;
		Assert.Equal(new[] { 0f, 1f, z }, new[] { p.x, p.y, p.z }.Select(f => (float)System.Math.Round(f, 3)));
		Assert.Equal(2f, fan.transform.localScale.x);
	}

	[Theory]
	[InlineData("mouse 700 300 0", true, true)]
	[InlineData("mouse 700 300 0", false, false)]
	[InlineData("tap 700 300 1", true, false)]
	public void AClickElsewhereClosesTheOpenMenuWhenItClosesOnSelect(string cmd, bool closeOnSelect, bool closes) {
		Open();
		fan.closeOnSelect = closeOnSelect;
		Do(cmd, "wait 1.1");
		Assert.Equal(closes, !Menu3D.isActive);
	}

	[Fact]
	public void ADisabledSliceCannotBeHoveredOrSelected() {
		Open();
		// Disabling takes effect without a frame, and so does re-enabling, which goes straight
		// back to normal.
		fan.items[1].disabled = true;
		Do(At("mouse", 1));
		Assert.Equal("disabled", Mat(1));
		Do(At("mouse", 1) + " 0");
		Assert.Equal(-1, fan.selectedItemIndex);
		Assert.Equal("disabled", Mat(1));
		fan.items[1].disabled = false;
		Assert.Equal("normal", Mat(1));
	}

	[Fact]
	public void AChangedSliceCountRebuildsTheSlicesAndTheNewOnesWork() {
		Fan();
		fan.sliceCount = 6;
		// After a frame there are six children, each mesh with 6 vertices, and the new slices open
		// and select.
		fan.sliceDivisions = 4;
		Engine.Frame();
		Assert.Equal(6, fan.transform.childCount);
		Assert.Equal(6, fan.items[5].GetComponent<MeshFilter>().mesh.vertices.Length);
		Do("mouse 400 300 0", "wait 1.2");
		Assert.Equal(6, Shown());
		Do(At("mouse", 4) + " 0");
		Assert.Equal(4, fan.selectedItemIndex);
		Assert.Equal("active", Mat(4));
	}
}
