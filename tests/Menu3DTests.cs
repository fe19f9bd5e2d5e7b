using System.Linq;
using UnityEngine;
using Xunit;

public class Menu3DTests : SceneTest {
	Menu3DFan Fan() {
		Load("extras");
		Engine.Frame();
		return Engine.Roots.Select(g => g.GetComponent<Menu3DFan>()).First(f => f != null);
	}

	[Fact]
	public void FanBuildsOneSliceMeshPerItemWithAndWithoutThickness() {
		Menu3DFan fan = Fan();
		Assert.Equal(4, fan.items.Count);
		Mesh flat = fan.items[0].GetComponent<MeshFilter>().mesh;
		Assert.Equal(10, flat.vertices.Length);
		Assert.Equal(24, flat.triangles.Length);
		fan.thickness = 0.1f;
		Engine.Frame();
		Mesh thick = fan.items[0].GetComponent<MeshFilter>().mesh;
		Assert.Equal(30, thick.vertices.Length);
		Assert.Equal(108, thick.triangles.Length);
		Assert.Equal(2, thick.subMeshCount);
		Assert.Equal(new[] { "normal", "edge" }, fan.items[0].renderer.materials.Select(m => m.name));
	}
}
