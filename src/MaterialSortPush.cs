using UnityEngine;

/// <summary>
/// Sets the render queue that the combiner gives this object's materials.
/// </summary>
public class MaterialSortPush : MonoBehaviour
{
	public int  sortValue = 3000;
	public bool affectAll = false;
}
