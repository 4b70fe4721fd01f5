// Plays Unity's part: builds a scene, runs frames over it and prints what the components did.
using System;
using UnityEngine;

public static class Program
{
	private static GameObject MakeQuad(string name, Transform parent, Vector3 position, string materialName)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent;
		child.transform.localPosition = position;
		Mesh quad = new Mesh();
		quad.vertices = new Vector3[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) };
		quad.SetTriangles(new int[] { 0, 1, 2, 0, 2, 3 }, 0);
		child.AddComponent<MeshFilter>().sharedMesh = quad;
		child.AddComponent<MeshRenderer>().sharedMaterials = new Material[] { new Material(materialName) };
		return child;
	}

	public static void Main()
	{
		GameObject parent = new GameObject("Combined");
		CombineChildren combiner = parent.AddComponent<CombineChildren>();
		MakeQuad("Ground", parent.transform, new Vector3(0, 0, 0), "Grass");
		MakeQuad("Water", parent.transform, new Vector3(5, 0, 0), "Water").AddComponent<MaterialSortPush>().sortValue = 3100;

		GameObject gridObject = new GameObject("Grid");
		UIGridCentering grid = gridObject.AddComponent<UIGridCentering>();
		grid.maxPerLine = 3;
		grid.cellWidth = 100;
		grid.cellHeight = 50;
		for (int i = 0; i < 5; i++)
		{
			new GameObject("Item" + i).transform.parent = gridObject.transform;
		}

		PlayerLoop.RunFrame();
		combiner.Combine();
		PlayerLoop.RunFrame();

		Mesh mesh = parent.GetComponent<MeshFilter>().sharedMesh;
		Console.WriteLine("Combined mesh '" + mesh.name + "': " + mesh.vertexCount + " vertices, " + mesh.subMeshCount + " submeshes");
		foreach (Material material in parent.GetComponent<Renderer>().sharedMaterials)
		{
			Console.WriteLine("  material " + material.name + " queue " + material.renderQueue);
		}
		for (int i = 0; i < gridObject.transform.childCount; i++)
		{
			Transform item = gridObject.transform.GetChild(i);
			Console.WriteLine("Grid " + item.name + " at " + item.localPosition);
		}
	}
}
