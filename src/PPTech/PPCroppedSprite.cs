using System;
using UnityEngine;

// A sprite of which only a part is shown: the frame less `crop` pixels from each side.
public class PPCroppedSprite : PPSprite
{
	public PPCrop crop = new PPCrop();

	// The frame's size in pixels, before scale and crop.
	public float width { get { var a = currentAnimation; return a != null ? a.area.width : 0f; } }
	public float height { get { var a = currentAnimation; return a != null ? a.area.height : 0f; } }

	// The part of GetSpriteArea() shown after the last UpdateCrop().
	public Rect croppedArea { get; private set; }

	public void UpdateCrop()
	{
		crop.left = Mathf.Clamp(crop.left, 0, Mathf.FloorToInt(width));
		crop.right = Mathf.Clamp(crop.right, 0, Mathf.FloorToInt(width) - crop.left);
		crop.bottom = Mathf.Clamp(crop.bottom, 0, Mathf.FloorToInt(height));
		crop.top = Mathf.Clamp(crop.top, 0, Mathf.FloorToInt(height) - crop.bottom);
		var area = GetSpriteArea();
		var s = new Vector2(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
		croppedArea = new Rect(area.xMin + crop.left * s.x, area.yMin + crop.bottom * s.y,
			area.width - (crop.left + crop.right) * s.x, area.height - (crop.bottom + crop.top) * s.y);
	}
}

[Serializable]
public class PPCrop
{
	public int left;
	public int right;
	public int top;
	public int bottom;
}
