/*
 * Builds one Mesh from many instances, optionally ordered by render queue first. Each instance's
 * vertices are moved into the shared space by its matrix and appended to common arrays. Its
 * triangles from one source submesh are shifted by the vertex count already gathered and added to
 * the list of its target submesh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Merges mesh instances into one mesh, a submesh for each target submesh index.
/// </summary>
public class MeshCombineUtility
{
	public class MeshInstance
	{
		public Mesh      mesh;
		public Matrix4x4 transform;
		public int       subMeshIndex;
		public int       targetSubMeshIndex;
		public int       renderQueue;
	}

	public static Mesh Combine(List<MeshInstance> instances, bool sortInstances)
	{
		// OrderBy is stable, so instances with equal render queues keep their list order.
		IEnumerable<MeshInstance> ordered = sortInstances ? instances.OrderBy(i => i.renderQueue) : (IEnumerable<MeshInstance>)instances;

		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<Vector2> uv2 = new List<Vector2>();
		List<List<int>> triangles = new List<List<int>>();

		foreach (MeshInstance instance in ordered)
		{
			Mesh mesh = instance.mesh;
			// Indices are shifted by this offset. If the first mesh has 4 vertices, the second
			// mesh's index 0 becomes 4.
			int offset = vertices.Count;
			// The inverse transpose keeps normals perpendicular to their surfaces under
			// non-uniform scale.
			Matrix4x4 normalTransform = instance.transform.inverse.transpose;
			for (int v = 0; v < mesh.vertexCount; v++)
			{
				vertices.Add(instance.transform.MultiplyPoint3x4(mesh.vertices[v]));
				// Missing normals and uvs are filled with zeros so every array keeps one entry per
				// vertex.
				normals.Add(v < mesh.normals.Length ? normalTransform.MultiplyVector(mesh.normals[v]).normalized : Vector3.zero);
				uv.Add(v < mesh.uv.Length ? mesh.uv[v] : new Vector2());
				uv2.Add(v < mesh.uv2.Length ? mesh.uv2[v] : new Vector2());
			}

			// Gaps are padded with empty lists. A first target index of 2 creates empty submeshes
			// 0 and 1.
			while (triangles.Count <= instance.targetSubMeshIndex)
			{
				triangles.Add(new List<int>());
			}
			foreach (int index in mesh.GetTriangles(instance.subMeshIndex))
			{
				triangles[instance.targetSubMeshIndex].Add(index + offset);
			}
		}

		Mesh combined = new Mesh();
		combined.vertices = vertices.ToArray();
		combined.normals = normals.ToArray();
		combined.uv = uv.ToArray();
		combined.uv2 = uv2.ToArray();
		// The submesh count has to be set before SetTriangles can fill each index.
		combined.subMeshCount = triangles.Count;
		for (int s = 0; s < triangles.Count; s++)
		{
			combined.SetTriangles(triangles[s].ToArray(), s);
		}
		return combined;
	}
}
