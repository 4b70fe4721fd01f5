/*
 * Exercises the CombineChildren, UIGridCentering and in-memory blob components and checks their
 * results with worked numbers. Helpers build a parent that has already run one frame and attach
 * children that each have a mesh and materials. The combined result is then read back from the
 * parent's own MeshFilter and Renderer. Each test builds its own objects, calls the component
 * directly or runs a frame, and then checks positions, indices, materials and flags.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EngineComponentTests
{
	/// <summary>
	/// Builds four vertices of a unit square at z=0, all with +z normals. Submesh 0 holds only
	/// triangle 0,1,2, and a second submesh with triangle 0,2,3 is added only when more than one is
	/// asked for, which keeps index offsets in the combined mesh easy to trace.
	/// </summary>
	private static Mesh Quad(int subMeshes)
	{
		Mesh quad = new Mesh();
		quad.vertices = new Vector3[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) };
		quad.normals = Enumerable.Repeat(new Vector3(0, 0, 1), 4).ToArray();
		quad.SetTriangles(new int[] { 0, 1, 2 }, 0);
		if (subMeshes > 1)
		{
			quad.SetTriangles(new int[] { 0, 2, 3 }, 1);
		}
		return quad;
	}

	/// <summary>
	/// Parents the new object under the given one with a local offset, so positions checked later
	/// are relative to that parent. Materials are assigned in order, one per submesh slot.
	/// </summary>
	private static GameObject Child(GameObject parent, Vector3 position, Mesh mesh, params Material[] materials)
	{
		GameObject child = new GameObject("Child");
		child.transform.parent = parent.transform;
		child.transform.localPosition = position;
		child.AddComponent<MeshFilter>().sharedMesh = mesh;
		child.AddComponent<MeshRenderer>().sharedMaterials = materials;
		return child;
	}

	/// <summary>
	/// One frame is run right after adding the component and before any children exist, so the
	/// component's first-frame work sees an empty parent and the tests then call Combine
	/// explicitly.
	/// </summary>
	private static CombineChildren Combiner(Vector3 position)
	{
		GameObject parent = new GameObject("Parent");
		parent.transform.localPosition = position;
		CombineChildren combiner = parent.AddComponent<CombineChildren>();
		PlayerLoop.RunFrame();
		return combiner;
	}

	/// <summary>
	/// Reads the materials from the parent's own renderer, which is where the combined result ends
	/// up.
	/// </summary>
	private static Material[] CombinedMaterials(CombineChildren combiner)
	{
		return combiner.GetComponent<Renderer>().sharedMaterials;
	}

	[Fact]
	public void CombineMergesChildrenIntoParentSpaceWithASubmeshPerMaterial()
	{
		// The parent sits at x=10 so a world-space result would differ from a parent-space one.
		CombineChildren combiner = Combiner(new Vector3(10, 0, 0));
		Material rock = new Material("Rock");
		Material sand = new Material("Sand");
		GameObject a = Child(combiner.gameObject, new Vector3(0, 0, 0), Quad(1), rock);
		GameObject b = Child(combiner.gameObject, new Vector3(3, 0, 0), Quad(1), sand);
		// Stretching b along z checks that normals stay unit length after the transform is
		// applied.
		b.transform.localScale = new Vector3(1, 1, 2);
		GameObject hidden = Child(combiner.gameObject, Vector3.zero, Quad(1), new Material("Hidden"));
		hidden.SetActive(false);

		combiner.Combine();

		Mesh mesh = combiner.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal("Combined Mesh", mesh.name);
		// Eight vertices means four from each active quad; the inactive child adds none.
		Assert.Equal(8, mesh.vertexCount);
		// Vertex 5 is b's second vertex (1,0,0) shifted by b's local x of 3, giving 4. In world
		// space it would be 14.
		Assert.Equal(4f, mesh.vertices[5].x);
		Assert.Equal(1f, mesh.normals[5].z);
		// The inactive child is skipped rather than switched off, so its renderer keeps its
		// enabled state.
		Assert.True(hidden.GetComponent<Renderer>().enabled);
		Assert.Equal(2, mesh.subMeshCount);
		// Submesh 1 is b's triangle 0,1,2 moved past a's four vertices.
		Assert.Equal(new int[] { 4, 5, 6 }, mesh.GetTriangles(1));
		Assert.False(a.GetComponent<Renderer>().enabled);
		Assert.False(b.GetComponent<Renderer>().enabled);
		Assert.True(combiner.GetComponent<Renderer>().enabled);
		// Materials follow child order, one submesh each.
		Assert.Equal(new[] { rock, sand }, CombinedMaterials(combiner));
		Assert.True(combiner.gameObject.isStatic);
	}

	[Fact]
	public void UncombineRestoresChildRenderersAndRemovesCombinedMesh()
	{
		CombineChildren combiner = Combiner(Vector3.zero);
		GameObject a = Child(combiner.gameObject, Vector3.zero, Quad(1), new Material("Rock"));
		combiner.Combine();

		// Uncombine undoes both halves of Combine: child renderers come back on, and the parent
		// loses the MeshFilter and MeshRenderer that Combine gave it.
		combiner.Uncombine();

		Assert.True(a.GetComponent<Renderer>().enabled);
		Assert.Null(combiner.GetComponent<MeshFilter>());
		Assert.Null(combiner.GetComponent<MeshRenderer>());
	}

	[Fact]
	public void ExtraMaterialsReuseTheLastSubmesh()
	{
		CombineChildren combiner = Combiner(Vector3.zero);
		// Three materials meet two submeshes. Each material gets its own copy of the four
		// vertices, so B uses submesh 1 shifted by 4, and C, which has no submesh of its own,
		// reuses the last one shifted by 8.
		Child(combiner.gameObject, Vector3.zero, Quad(2), new Material("A"), new Material("B"), new Material("C"));

		combiner.Combine();

		Mesh mesh = combiner.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(3, mesh.subMeshCount);
		// Triangle 0,2,3 plus 4 gives 4,6,7, and plus 8 gives 8,10,11.
		Assert.Equal(new int[] { 4, 6, 7 }, mesh.GetTriangles(1));
		Assert.Equal(new int[] { 8, 10, 11 }, mesh.GetTriangles(2));
	}

	[Fact]
	public void MaterialSortPushCopiesOrChangesTheMaterial()
	{
		CombineChildren combiner = Combiner(Vector3.zero);
		Material shared = new Material("Shared");
		// Both children share one material and the same sort value.
		Child(combiner.gameObject, Vector3.zero, Quad(1), shared).AddComponent<MaterialSortPush>().sortValue = 3100;
		Child(combiner.gameObject, Vector3.zero, Quad(1), shared).AddComponent<MaterialSortPush>().sortValue = 3100;

		combiner.Combine();

		// Both pushes resolve to one copy named after the material plus the sort value. The shared
		// material keeps its default queue of 2000.
		Material copy = Assert.Single(CombinedMaterials(combiner));
		Assert.NotSame(shared, copy);
		Assert.Equal("Shared3100", copy.name);
		Assert.Equal(3100, copy.renderQueue);
		Assert.Equal(2000, shared.renderQueue);

		CombineChildren all = Combiner(Vector3.zero);
		MaterialSortPush push = Child(all.gameObject, Vector3.zero, Quad(1), shared).AddComponent<MaterialSortPush>();
		push.sortValue = 2500;
		// With affectAll set, the push changes the shared material itself instead of copying it.
		push.affectAll = true;

		all.Combine();

		Assert.Same(shared, Assert.Single(CombinedMaterials(all)));
		Assert.Equal(2500, shared.renderQueue);
	}

	[Fact]
	public void WaterAnimationRateGoesIntoEveryUv2AndTheAnimationStops()
	{
		CombineChildren combiner = Combiner(Vector3.zero);
		GameObject water = Child(combiner.gameObject, Vector3.zero, Quad(1), new Material("Water"));
		WaterAnimation anim = water.AddComponent<WaterAnimation>();
		anim.UVAnimationRate = new Vector2(0.5f, 0.25f);
		Child(combiner.gameObject, Vector3.zero, Quad(1), new Material("Rock"));

		combiner.Combine();

		Mesh mesh = combiner.GetComponent<MeshFilter>().sharedMesh;
		// Only the water child's four vertices carry the rate's x value of 0.5; the other child's
		// vertices get 0.
		Assert.All(mesh.uv2.Take(4), uv => Assert.Equal(0.5f, uv.x));
		Assert.All(mesh.uv2.Skip(4), uv => Assert.Equal(0f, uv.x));
		Assert.False(anim.enabled);
	}

	[Fact]
	public void SortInstancesOrdersVerticesByRenderQueue()
	{
		// Runs the same scene once with sorting on and once with it off.
		foreach (bool sort in new[] { true, false })
		{
			CombineChildren combiner = Combiner(Vector3.zero);
			combiner._sortInstances = sort;
			Material late = new Material("Late");
			late.renderQueue = 3000;
			// The late material (queue 3000) is added first and sits at x=7; the early one sits at
			// x=0.
			Child(combiner.gameObject, new Vector3(7, 0, 0), Quad(1), late);
			Child(combiner.gameObject, Vector3.zero, Quad(1), new Material("Early"));

			combiner.Combine();

			Mesh mesh = combiner.GetComponent<MeshFilter>().sharedMesh;
			// With sorting on, the early child's vertices come first, yet submesh 0 still belongs
			// to the first child's material and now points at vertices 4 to 6. Without sorting,
			// both follow child order.
			Assert.Equal(sort ? 0f : 7f, mesh.vertices[0].x);
			Assert.Equal(sort ? new int[] { 4, 5, 6 } : new int[] { 0, 1, 2 }, mesh.GetTriangles(0));
		}
	}

	/// <summary>
	/// Cells are 100 wide and 50 tall. Children are named Item0, Item1 and so on, so Positions can
	/// strip the first four characters.
	/// </summary>
	private static UIGridCentering Grid(int children, int maxPerLine)
	{
		GameObject go = new GameObject("Grid");
		UIGridCentering grid = go.AddComponent<UIGridCentering>();
		grid.maxPerLine = maxPerLine;
		grid.cellWidth = 100;
		grid.cellHeight = 50;
		for (int i = 0; i < children; i++)
		{
			new GameObject("Item" + i).transform.parent = go.transform;
		}
		return grid;
	}

	private static string Positions(UIGrid grid)
	{
		Transform t = grid.transform;
		// Adding 0f turns a negative zero into 0 so it does not print as -0.
		return string.Join(" ", Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name.Substring(4) + "=" + (t.GetChild(i).localPosition.x + 0f) + "," + (t.GetChild(i).localPosition.y + 0f)));
	}

	[Fact]
	public void GridCentresTheLastLine()
	{
		UIGridCentering grid = Grid(5, 3);
		// Reposition alone leaves every child at 0,0; the layout is applied only after a frame
		// runs.
		grid.Reposition();
		Assert.Equal("0=0,0 1=0,0 2=0,0 3=0,0 4=0,0", Positions(grid));

		PlayerLoop.RunFrame();

		// With five items at three per line, the first row fills x 0,100,200. The last row's two
		// items shift by half of its one empty cell, 50, giving 50 and 150, one cell height lower.
		Assert.Equal("0=0,0 1=100,0 2=200,0 3=50,-50 4=150,-50", Positions(grid));
	}

	[Fact]
	public void GridCentringOptions()
	{
		// The three cells 0,100,200 are shifted by -100 to centre them on the origin.
		UIGridCentering origin = Grid(3, 4);
		origin.centerOnGridOrigin = true;
		// Three rows at y 0,-50,-100 shift up by 50 to centre them. With horizontal centring off,
		// the lone last item stays at x=0.
		UIGridCentering vertical = Grid(7, 3);
		vertical.centerVertical = true;
		vertical.centerHorizontal = false;
		// The inactive child keeps 0,0, and the two active ones are centred in a row of three at
		// 50 and 150.
		UIGridCentering hidden = Grid(3, 3);
		hidden.transform.GetChild(1).gameObject.SetActive(false);
		// With hideInactive off, the inactive child takes a cell like the others.
		UIGridCentering shown = Grid(3, 3);
		shown.hideInactive = false;
		shown.transform.GetChild(1).gameObject.SetActive(false);
		// Alphabetic order is Item1, Item2, Item9, so the renamed child drops alone to the second
		// row and is centred at x=50. Positions still lists it first because it is child 0.
		UIGridCentering sorted = Grid(3, 2);
		sorted.sorting = UIGrid.Sorting.Alphabetic;
		sorted.transform.GetChild(0).name = "Item9";
		// Vertical arrangement fills columns of two: items 0 and 1 stack at x=0, and item 2 starts
		// a new column at x=100.
		UIGridCentering columns = Grid(3, 2);
		columns.arrangement = UIGrid.Arrangement.Vertical;
		// A maxPerLine of 0 puts all three items on one row, so vertical centring has nothing to
		// shift.
		UIGridCentering unlimited = Grid(3, 0);
		unlimited.centerVertical = true;

		PlayerLoop.RunFrame();

		Assert.Equal("0=-100,0 1=0,0 2=100,0", Positions(origin));
		Assert.Equal("0=0,50 1=100,50 2=200,50 3=0,0 4=100,0 5=200,0 6=0,-50", Positions(vertical));
		Assert.Equal("0=50,0 1=0,0 2=150,0", Positions(hidden));
		Assert.Equal("0=0,0 1=100,0 2=200,0", Positions(shown));
		Assert.Equal("9=50,-50 1=0,0 2=100,0", Positions(sorted));
		Assert.Equal("0=0,0 1=0,-50 2=100,0", Positions(columns));
		Assert.Equal("0=0,0 1=100,0 2=200,0", Positions(unlimited));
	}

	[Fact]
	public void BlobConvertsBetweenTextAndBytes()
	{
		SVBlobIO_InMemory blob = new SVBlobIO_InMemory();
		blob.Contents = "{\"coins\": 12}";
		// Setting Contents yields compressed bytes, and feeding those bytes to a second blob gives
		// the same text back.
		byte[] bytes = blob.CompressedContents;
		Assert.Equal(0x78, bytes[0]);

		SVBlobIO_InMemory other = new SVBlobIO_InMemory();
		other.CompressedContents = bytes;
		Assert.Equal("{\"coins\": 12}", other.Contents);
		Assert.True(other.IsValid());

		// Deleting from local storage empties the contents and makes the blob invalid.
		other.DeleteBlobFromLocalStorage();
		Assert.Null(other.Contents);
		Assert.False(other.IsValid());

		// Bytes that do not decompress give null contents rather than an exception.
		other.CompressedContents = new byte[] { 1, 2, 3 };
		Assert.Null(other.Contents);
		Assert.False(other.IsValid());
	}
}
