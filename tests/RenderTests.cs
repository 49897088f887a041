/*
 * Checks the mesh and camera components by reading the meshes they build, and the rects and sizes
 * they give cameras, after a refresh or a frame. The Scenes helpers supply each configured object,
 * and the expected figures assume the 1280 by 720 screen that the orthographic width check spells
 * out.
 */
using System.Linq;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

// the components that build meshes or set up cameras: GCurveRenderer, GImage, GOrthographic, GCameraClipping
public class RenderTests : World
{
	[Fact]
	public void TheRibbonMeshFollowsItsNodesAndTheWaveMovesTheFreeNodes()
	{
		GCurveRenderer curve = Scenes.Curve(null);
		// Three nodes 50 apart give a 10-wide ribbon of two quads. The v of each UV is the height
		// over the total of 100. The vertex pairs alternate their left-right order, and the
		// triangle indices follow that order.
		curve.updateMesh();
		Mesh mesh = curve.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new[] { new Vector3(-5, 0, 0), new Vector3(5, 0, 0), new Vector3(5, 50, 0), new Vector3(-5, 50, 0), new Vector3(-5, 100, 0), new Vector3(5, 100, 0) }, mesh.vertices);
		Assert.Equal(new[] { 2, 1, 0, 3, 2, 0, 5, 2, 3, 4, 5, 3 }, mesh.triangles);
		Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(1, 1) }, mesh.uv);
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), mesh.colors[2]);

		// After 75 frames of the wave the first node stays at the origin while the second has
		// swung to about x -20.
		for (int frame = 0; frame < 75; frame++) Engine.Frame();
		Assert.Equal(new Vector2(0, 0), curve.nodes[0].position);
		Assert.Equal(-20, curve.nodes[1].position.x, 0);
		Assert.Equal(11.3, curve.nodes[1].lineAngle, 1);
	}

	[Fact]
	public void AnImageIsAQuadTheSizeOfItsTextureOrItsCustomSizeAtItsPivot()
	{
		// The quad takes the 64 by 32 texture size with its corner at the origin.
		GImage image = Scenes.Image(null);
		Engine.Frame();
		Mesh mesh = image.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new[] { new Vector3(0, 32, 0), new Vector3(0, 0, 0), new Vector3(64, 0, 0), new Vector3(64, 32, 0) }, mesh.vertices);
		Assert.Equal(new[] { 0, 3, 1, 3, 2, 1 }, mesh.triangles);

		// setImage with the image it already has rebuilds the quad in the same Mesh read above.
		// RightTop puts the pivot at the top-right corner, so the 10 by 20 quad spans x -10..0 and
		// y -20..0.
		image.customSize = true;
		image.customWidth = 10;
		image.customHeight = 20;
		image.adjust = GImage.Adjust.RightTop;
		image.setImage(image.getImage());
		Assert.Equal(new[] { new Vector3(-10, 0, 0), new Vector3(-10, -20, 0), new Vector3(0, -20, 0), new Vector3(0, 0, 0) }, mesh.vertices);
	}

	[Fact]
	public void TheOrthographicSizeFollowsTheFillTypeAndAnchorsGoToTheEdges()
	{
		GOrthographic ortho = Scenes.Orthographic(null);
		// Ortho size 270 is half of a 540-high view. Filling height switches it to 320, and the
		// width then follows the screen's aspect, 1280 times 320 over 360.
		ortho.refreshOrtho();
		Assert.Equal(270, ortho.GetComponent<Camera>().orthographicSize, 2);
		Assert.Equal(new Vector3(480, 270, 0), ortho.anchorSettings[0].anchorTarget.transform.position);
		ortho.fillType = GOrthographic.FillType.FillHeightWhenLargerThanAspect;
		ortho.refreshOrtho();
		Assert.Equal(320, ortho.GetComponent<Camera>().orthographicSize, 2);
		Assert.Equal(1280f * 320 / 360, ortho.getWidth(), 2);
	}

	[Fact]
	public void TheClippingCameraShowsItsWindowInsideTheTargetsRectAndItsParentsClip()
	{
		Camera target = Host.MainCamera();
		// The target draws in the right half of the screen, centred at x 960 of 1280.
		target.rect = new Rect(0.5f, 0, 0.5f, 1);
		GCameraClipping parent = Scenes.Clipping(null, target);
		GCameraClipping child = Scenes.Clipping(parent.transform, target);
		child.transform.localPosition = new Vector3(80, 0, 0);
		GCameraClipping wide = Scenes.Clipping(parent.transform, target);
		wide.clippingSize = new Vector2(320, 360);
		Engine.Frame();
		// The parent's window is 160 by 180 pixels centred there, with x from 880 (0.6875) and y
		// from 270 (0.375), so its ortho size of 90 is half its height.
		Rect r = parent.clippingCamera.rect;
		Assert.Equal(new[] { 0.6875f, 0.375f, 0.125f, 0.25f }, new[] { r.x, r.y, r.width, r.height }.Select(v => (float)System.Math.Round(v, 4)));
		Assert.Equal(90, parent.clippingCamera.orthographicSize, 2);
		// The child is shifted 80 right, so its own 160-wide window would run 960..1120. Cut to
		// the parent's 880..1040, it keeps 960..1040, a width of 0.0625.
		r = child.clippingCamera.rect;
		Assert.Equal(new[] { 0.75f, 0.375f, 0.0625f, 0.25f }, new[] { r.x, r.y, r.width, r.height }.Select(v => (float)System.Math.Round(v, 4)));
		// The wider 320 by 360 window is cut to exactly the parent's rect.
		r = wide.clippingCamera.rect;
		Assert.Equal(new[] { 0.6875f, 0.375f, 0.125f, 0.25f }, new[] { r.x, r.y, r.width, r.height }.Select(v => (float)System.Math.Round(v, 4)));
	}
}
