using System;
using PPTech;
using UnityEngine;

// One named sprite of a bundle: its frames (all of one area, in pixels around the sprite's
// origin), their rate, whether it loops, and the events raised at given frames.
[Serializable]
public class PPSpriteAnimation
{
	public string name;
	public PPTextureBundle atlas;
	public Rect area;
	public int frameCount = 1;
	public float fps;
	public bool loop;
	public PPSpriteAnimationEvent[] events;
}

[Serializable]
public class PPSpriteAnimationEvent
{
	public int frame;
	public string name;
}
