// Stand-in for the Unity engine's meshes, renderers and materials.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		private readonly List<int[]> mTriangles = new List<int[]>();

		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];

		public int vertexCount { get { return vertices.Length; } }

		public int subMeshCount
		{
			get { return mTriangles.Count; }
			set
			{
				while (mTriangles.Count < value)
				{
					mTriangles.Add(new int[0]);
				}
				mTriangles.RemoveRange(value, mTriangles.Count - value);
			}
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])mTriangles[submesh].Clone();
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh >= subMeshCount)
			{
				subMeshCount = submesh + 1;
			}
			mTriangles[submesh] = (int[])triangles.Clone();
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			// Returns the shared mesh itself; Unity's mesh getter first gives this filter its own
			// copy.
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public class Renderer : Component
	{
		private Material[] mMaterials = new Material[0];

		public bool enabled = true;

		public Material[] sharedMaterials
		{
			get { return (Material[])mMaterials.Clone(); }
			set { mMaterials = (Material[])value.Clone(); }
		}

		public Material[] materials
		{
			// Gives the same materials as sharedMaterials here; Unity's getter gives this renderer
			// its own copies.
			get { return sharedMaterials; }
			set { sharedMaterials = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Material : Object
	{
		public int renderQueue = 2000;

		public Material(string name)
		{
			this.name = name;
		}

		public Material(Material source)
		{
			name = source.name;
			renderQueue = source.renderQueue;
		}
	}
}
