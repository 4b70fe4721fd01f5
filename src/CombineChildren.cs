/*
 * Merges the meshes of child objects into one multi-submesh mesh on this object, with one submesh
 * per distinct material. Combine walks the child MeshFilters and builds a
 * MeshCombineUtility.MeshInstance for each material slot. It groups these instances by material in
 * a dictionary and gives each group a target submesh index. It then hands the flattened list to
 * MeshCombineUtility.Combine and assigns the materials in that same dictionary order. Each
 * consumed child renderer is disabled, and Uncombine destroys this object's filter and renderer
 * and re-enables the child renderers.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[AddComponentMenu("Wellezo/Combine Meshes")]

public class CombineChildren : MonoBehaviour {
	
	public string _combinedMeshName = "Combined Mesh";
	public bool   _sortInstances = true;
	
	private Renderer _renderer;
	
	/// <summary>
	/// Fetches the renderer on demand, because Combine can run from the context menu before Start
	/// has cached it, or after adding a MeshRenderer below.
	/// </summary>
	private Renderer cachedRenderer
	{
		get
		{
			if(_renderer == null)
			{
				_renderer = GetComponent<Renderer>();
			}
			
			return _renderer;
		}
	}

	void Start () 
	{	
		_renderer = GetComponent<Renderer>();
	}
		
	
	[ContextMenu("Combine Now")]
	public void Combine ()
	{
		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
		// Each instance transform is the child's local-to-world matrix followed by this matrix, so
		// combined vertices end up in this object's local space.
		Matrix4x4 myTransform = transform.worldToLocalMatrix;

		Dictionary<Material, List<MeshCombineUtility.MeshInstance>> combines = new Dictionary<Material, List<MeshCombineUtility.MeshInstance>>();
		Dictionary<string, Material> materials = new Dictionary<string, Material>();
		
		foreach (MeshFilter filter in filters)
		{
			Renderer curRenderer = filter.GetComponent<Renderer>();

			// ignore if this mesh has no renderer
			if(curRenderer == null)
			{
				continue;
			}
			
			// ignore if this mesh has no mesh
			if(filter.sharedMesh == null)
			{
				continue;
			}
			
			// ignore if the filter attached to this combiner object
			if(filter.gameObject == gameObject)
			{
				continue;
			}

			MaterialSortPush push = filter.GetComponent<MaterialSortPush>();
			WaterAnimation anim = filter.GetComponent<WaterAnimation>();
			Material[] filterMaterials = curRenderer.sharedMaterials;

			for (int materialIndex=0; materialIndex<filterMaterials.Length; materialIndex++)
			{
				MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance ();
				instance.mesh = filter.sharedMesh;
				instance.transform = myTransform * filter.transform.localToWorldMatrix;

				// Clamps the index when a renderer has more materials than submeshes, e.g. 3
				// materials on a 2-submesh mesh read submeshes 0, 1, 1.
				instance.subMeshIndex = Math.Min(materialIndex, instance.mesh.subMeshCount - 1);

				if (push != null)
				{
					instance.renderQueue = push.sortValue;
					if(!push.affectAll)
					{
						Material newMaterial = null;
						
						// Clones are cached under the material name plus the sort value (e.g.
						// "Water" with 3000 gives "Water3000"), so children sharing both reuse one
						// clone and thus one group.
						if(!materials.TryGetValue(filterMaterials[materialIndex].name + WellezoConvert.ToStringInvariant(push.sortValue), out newMaterial))
						{
							newMaterial = new Material(filterMaterials[materialIndex]);
							newMaterial.renderQueue = push.sortValue;
							newMaterial.name += WellezoConvert.ToStringInvariant(push.sortValue);
							materials[newMaterial.name] = newMaterial;
						}
						
						// The clone replaces the slot so the grouping below keys on the clone
						// rather than the original material.
						filterMaterials[materialIndex] = newMaterial;
					}
					else
					{
						// With affectAll the original material's queue is changed in place,
						// affecting every object that uses it.
						filterMaterials[materialIndex].renderQueue = push.sortValue;
					}
				}
				else
				{
					instance.renderQueue = filterMaterials[materialIndex].renderQueue;
				}

				if (anim != null) {
					// Writes the animation rate into uv2 for every vertex of the shared mesh, then
					// disables the WaterAnimation component.
					var uvs = new Vector2[instance.mesh.vertexCount];
					for (var ii = 0; ii < instance.mesh.vertexCount; ii++)
						uvs[ii] = anim.UVAnimationRate;
					instance.mesh.uv2 = uvs;
					anim.enabled = false;
				}
				
				List<MeshCombineUtility.MeshInstance> combineList;
				if(!combines.TryGetValue(filterMaterials[materialIndex], out combineList))
				{
					combineList = new List<MeshCombineUtility.MeshInstance>(0);
					combines.Add(filterMaterials[materialIndex], combineList);
				}

				combineList.Add(instance);
			}

			curRenderer.enabled = false;
		}

		// assign material indexes and total meshes in materials
		int targetIndex = 0;
		int meshCounts = 0;
		
		// Both this loop and the material loop below enumerate the same unmodified dictionary, so
		// submesh i lines up with material i.
		foreach(KeyValuePair<Material, List<MeshCombineUtility.MeshInstance>> pair in combines)
		{
			meshCounts += pair.Value.Count;
			
			foreach(MeshCombineUtility.MeshInstance instance in pair.Value)
			{
				instance.targetSubMeshIndex = targetIndex;
			}
			
			targetIndex++;
		}
		
		// create mesh
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
		
		// cannot add twice
		if(null == meshFilter)
		{
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}

		MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
		
		// cannot add twice
		if(null == meshRenderer)
		{
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
		}
		
		List<MeshCombineUtility.MeshInstance> instances = new List<MeshCombineUtility.MeshInstance>(0);
		instances.Capacity = meshCounts;
		
		foreach(var pair in combines)
		{
			instances.AddRange(pair.Value);
		}
		
		Mesh mesh = MeshCombineUtility.Combine(instances, _sortInstances);
		mesh.name = _combinedMeshName;

		// combine meshes
		if (Application.isPlaying)
			meshFilter.mesh = mesh;
		else
			meshFilter.sharedMesh = mesh;

		int numberOfMaterials = combines.Keys.Count;
		Material[] materialList = new Material[numberOfMaterials];
		
		int materialCounter = 0;
		
		// extract material in order of materialIndex
		foreach(var pair in combines)
		{
			materialList[materialCounter++] = pair.Key;
		}
		
		cachedRenderer.materials = materialList;
		cachedRenderer.enabled = true;

		this.gameObject.isStatic = true;
	}

	[ContextMenu("Uncombine")]
	public void Uncombine()
	{
		// DestroyImmediate is used because this runs from the context menu in edit mode, where
		// Destroy is not allowed.
		DestroyImmediate (gameObject.GetComponent<MeshFilter>());
		DestroyImmediate (gameObject.GetComponent<MeshRenderer>());
		
		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
		foreach (MeshFilter filter in filters)
		{
			Renderer curRenderer = filter.GetComponent<Renderer>();
			if(curRenderer != null)
			{
				curRenderer.enabled = true;
			}
		}
		
	}
}
