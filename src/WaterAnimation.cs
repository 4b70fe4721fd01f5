using UnityEngine;

/// <summary>
/// Scrolls this object's uvs at a steady rate; the combiner carries the rate into the merged mesh's uv2.
/// </summary>
public class WaterAnimation : MonoBehaviour
{
	public Vector2 UVAnimationRate = new Vector2(1.0f, 0.0f);
}
