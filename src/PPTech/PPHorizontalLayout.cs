using System.Collections.Generic;
using UnityEngine;

// Lays the active children out in a row centred on the layout's origin, each child as wide as
// its sprite or text, with given gaps between neighbours.
public class PPHorizontalLayout : MonoBehaviour
{
	// The gaps between neighbouring children as they stand now.
	public float[] Snapshot()
	{
		var children = ActiveChildren();
		var gaps = new float[Mathf.Max(0, children.Count - 1)];
		for (int i = 1; i < children.Count; i++)
		{
			var left = Extent(children[i - 1]);
			var right = Extent(children[i]);
			gaps[i - 1] = children[i].localPosition.x + right.x - (children[i - 1].localPosition.x + left.y);
		}
		return gaps;
	}

	public void LayoutCenter(float[] gaps)
	{
		var children = ActiveChildren();
		var extents = new Vector2[children.Count];
		float total = 0f;
		for (int i = 0; i < children.Count; i++)
		{
			extents[i] = Extent(children[i]);
			total += extents[i].y - extents[i].x + Gap(gaps, i);
		}
		float x = -total / 2f;
		for (int i = 0; i < children.Count; i++)
		{
			var p = children[i].localPosition;
			p.x = x - extents[i].x;
			children[i].localPosition = p;
			x += extents[i].y - extents[i].x + Gap(gaps, i);
		}
	}

	static float Gap(float[] gaps, int i)
	{
		return gaps != null && i < gaps.Length ? gaps[i] : 0f;
	}

	List<Transform> ActiveChildren()
	{
		var children = new List<Transform>(transform.childCount);
		for (int i = 0; i < transform.childCount; i++)
		{
			var child = transform.GetChild(i);
			if (child.gameObject.activeSelf)
				children.Add(child);
		}
		return children;
	}

	// The child's horizontal extent (min, max) around its position, in the layout's units.
	static Vector2 Extent(Transform child)
	{
		float min = 0f, max = 0f;
		var sprite = child.GetComponent<PPSprite>();
		var text = child.GetComponent<PPTextMesh>();
		if (sprite)
		{
			var area = sprite.GetSpriteArea();
			min = area.xMin;
			max = area.xMax;
		}
		else if (text)
		{
			float w = text.width;
			var anchor = text.textMesh.anchor;
			min = anchor == TextAnchor.UpperLeft || anchor == TextAnchor.MiddleLeft || anchor == TextAnchor.LowerLeft ? 0f
				: anchor == TextAnchor.UpperRight || anchor == TextAnchor.MiddleRight || anchor == TextAnchor.LowerRight ? -w : -w / 2f;
			max = min + w;
		}
		float s = child.localScale.x;
		return new Vector2(Mathf.Min(min * s, max * s), Mathf.Max(min * s, max * s));
	}
}
