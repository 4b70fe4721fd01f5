// Replacement for NGUI's grid, tools and scroll view: lays a grid's children out in cells.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public bool repositionNow = false;

	protected bool mInitDone = false;

	protected virtual void Start()
	{
		mInitDone = true;
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public static int SortByName(Transform a, Transform b)
	{
		return string.Compare(a.name, b.name);
	}

	/// <summary>
	/// Ignores sorting and keeps hierarchy order; NGUI's grid sorts children by name when sorting
	/// is Alphabetic.
	/// </summary>
	public virtual void Reposition()
	{
		Transform myTrans = transform;
		int x = 0;
		int y = 0;

		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (hideInactive && !NGUITools.GetActive(t.gameObject)) continue;

			float z = t.localPosition.z;
			t.localPosition = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, z) :
				new Vector3(cellWidth * y, -cellHeight * x, z);

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public static class NGUITools
{
	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}
}

public class UIScrollView : MonoBehaviour
{
	/// <summary>
	/// Empty in this stub; NGUI's scroll view updates its scrollbars here.
	/// </summary>
	public void UpdateScrollbars(bool recalculateBounds)
	{
	}
}
