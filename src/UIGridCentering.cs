using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Add this to the same Game Object that has the UIGrid component, and it will center the grid's children whenever they are repositioned.
/// </summary>

[AddComponentMenu("NGUI/Interaction/GridCentering")]
[ExecuteInEditMode]
public class UIGridCentering : UIGrid
{
    public bool centerOnGridOrigin = false;
    public bool centerVertical = false;
    public bool centerHorizontal = true;

	/// <summary>
	/// Reposition the objects.
	/// </summary>

	override public void Reposition ()
	{
		// Before init, only flag a later reposition.
		if (!mInitDone) { repositionNow = true; return; }
		Transform myTrans = transform;
		int cell = 0;
		int x = 0;
		int y = 0;

        //Find out how many enabled children ther are
		for (int i2 = 0; i2 < myTrans.childCount;i2++)
		{
			Transform t2 = myTrans.GetChild(i2);
			if (!NGUITools.GetActive(t2.gameObject) && hideInactive)
                continue;
            // y counts the visible children here and is reused below as the items remaining.
            y++;
		}

        //Find out how far to shift the whole list for it to be centered
        float vertical_center = 0f;
        
        //Move the list up half of its height
        if (centerVertical)
		{
			// Example: 7 visible items, maxPerLine 3, gives 3 lines, so the list shifts up by
			// cellHeight. With maxPerLine 0 every item is on one line.
			float lines = maxPerLine > 0 ? Mathf.Ceil((float)y / (float)maxPerLine) : 1f;
			float lines_above_center = Mathf.Max(0f, lines - 1f);
			vertical_center += lines_above_center * cellHeight * 0.5f;
        }
                
        //Re-position the children so that they are in the right places
		if (sorting != Sorting.None)
		{
			List<Transform> list = new List<Transform>(0);

			for (int i = 0; i < myTrans.childCount; ++i)
			{
				Transform t = myTrans.GetChild(i);
				if (t == null) continue;
				if (hideInactive && !NGUITools.GetActive(t.gameObject)) continue;
				list.Add(t);
			}
			list.Sort(UIGrid.SortByName);

			for (int i = 0, imax = list.Count; i < imax; ++i)
			{
				Transform t = list[i];
                if (!NGUITools.GetActive(t.gameObject) && hideInactive)
                    continue;

				// y now holds the count of items from the current line onward, so centering
				// applies only once the rest fit on one line. Example: maxPerLine 4, 2 left,
				// cellWidth 100 gives an offset of 100. With centerOnGridOrigin, 3 items give
				// -100, so they sit at -100, 0 and 100. The offset is only used in Horizontal
				// arrangement.
				float othagonal_center = 0f;
                //Move this column right/down by half the width/height of the grid
                if (centerHorizontal && y <= maxPerLine)
                    if (centerOnGridOrigin)
                        othagonal_center -= cellWidth / 2f * (y - 1);
                    else
                        othagonal_center = (cellWidth * (maxPerLine - y) / 2f);
                
				Vector3 pos = t.localPosition;

				float z = pos.z;
                t.localPosition = (arrangement != Arrangement.Horizontal) ? 
                    new Vector3(cellWidth * x       , -cellHeight * cell, z) : 
                    new Vector3( othagonal_center + cellWidth * cell  , vertical_center - cellHeight * x, z);
                
                // With maxPerLine 0 no line ever wraps. Taking maxPerLine off y after each full
                // line keeps it equal to the items not yet placed.
                if (++cell >= maxPerLine && maxPerLine > 0)
				{
					cell = 0;
					++x;

                    //We are in the next row
                    y = y - maxPerLine;
                }
            }
		}
		else
		{
			for (int i = 0; i < myTrans.childCount; ++i)
			{
                Transform t = myTrans.GetChild(i);
                if (!NGUITools.GetActive(t.gameObject) && hideInactive)
                    continue;
                
                float othagonal_center = 0f;
                //Move this column right/down by half the width/height of the grid
                if (centerHorizontal && y <= maxPerLine)
                    if (centerOnGridOrigin)
                        othagonal_center -= cellWidth/2f * (y - 1);
                    else
                        othagonal_center = (cellWidth * (maxPerLine - y) / 2f);
                
                float z = t.localPosition.z;
                t.localPosition = (arrangement != Arrangement.Horizontal) ?
                    new Vector3(cellWidth * x  , -cellHeight * cell, z) :
                    new Vector3(othagonal_center + cellWidth * cell , vertical_center - cellHeight * x, z);
                
                if (++cell >= maxPerLine && maxPerLine > 0)
				{
					cell = 0;
					++x;

                    //We are in the next row
                    y = y - maxPerLine;
                }
            }
		}

		// Update the scroll bars of the parent scroll view
		UIScrollView drag = NGUITools.FindInParents<UIScrollView>(gameObject);
        // The scroll bars are refreshed because the content bounds may have changed.
        if (drag != null)
            drag.UpdateScrollbars(true);
	}
}
