// Plays Unity's part: builds a scene, runs frames over it and prints what the components did.
using System;
using System.Collections.Generic;
using System.Threading;
using Legacy.Wellezo.Dravalin;
using Legacy.Wellezo.Dravalin.ZMiniJSON;
using UnityEngine;

/// <summary>
/// MakeQuad parents a new object under the given transform at a local position. It gives the object
/// a one-unit square mesh: four vertices and two triangles (0,1,2 and 0,2,3) in submesh 0. It also
/// gets one material with the given name. The object is returned so that the caller can add more
/// components to it.
/// </summary>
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
		// The render queue of each material is printed at the end, so the effect of this sortValue
		// of 3100 can be checked there.
		MakeQuad("Water", parent.transform, new Vector3(5, 0, 0), "Water").AddComponent<MaterialSortPush>().sortValue = 3100;

		GameObject gridObject = new GameObject("Grid");
		UIGridCentering grid = gridObject.AddComponent<UIGridCentering>();
		grid.maxPerLine = 3;
		grid.cellWidth = 100;
		grid.cellHeight = 50;
		// Five items with three per line and 100 by 50 cells; their local positions are printed
		// once the frames have run.
		for (int i = 0; i < 5; i++)
		{
			new GameObject("Item" + i).transform.parent = gridObject.transform;
		}

		// Combine is called between two frames, and the combined mesh is read afterwards from the
		// parent's own MeshFilter and Renderer.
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
	
		// The session is set on DapiClientV2.Singleton, so every DAPI request from here on carries
		// the header "Authorization: Token example-token".
		DRAVALINComponent.Initialize();
		WellezoUsersession session = new WellezoUsersession(ZDKSNID.Facebook, WellezoConstants.AppId);
		session.Zid = 1001;
		session.PlayerId = "p1001";
		session.SessionToken = "example-token";
		DapiClientV2.Singleton.SetToUserContext(session);

		// Null means "not answered yet". Each callback stores either its error or its data, which
		// ends the wait below.
		string joined = null;
		string experiment = null;
		WellezoConversationManager.Join("lobby", "1001", null, null, null, null, null, null, null, "20", null, null, null, (data, error) => {
			joined = error ?? Json.Serialize(data);
		});
		WellezoExperimentManager.Singleton.GetExperimentStatus("new_shop", callback: (data, error) => {
			experiment = error ?? data;
		});
		// Queued DAPI calls go out only when a frame's update runs, so frames are pumped every 10
		// ms until both answers arrive or 10 seconds pass.
		DateTime deadline = DateTime.UtcNow.AddSeconds(10);
		while ((joined == null || experiment == null) && DateTime.UtcNow < deadline)
		{
			PlayerLoop.RunFrame();
			Thread.Sleep(10);
		}
		// After the deadline, an unanswered call prints "(no answer)".
		Console.WriteLine("Conversation.join answered: " + (joined ?? "(no answer)"));
		Console.WriteLine("experiment.get answered: " + (experiment ?? "(no answer)"));
	}
}
