/*
 * Looks up a bundle's sprite animations by exact name and passes preload and unload requests on to
 * the texture atlases they draw from. Preload and RequireUnload call the atlas of each animation
 * that has one, once per animation, so a shared atlas is called more than once, while
 * PreloadAnimation reaches a single atlas. The flag read by IsPreloadRequested is set only by
 * Preload and cleared by RequireUnload.
 */
using System;
using PPTech;
using UnityEngine;

// A set of named sprite animations drawn from texture atlases (Resources "SpriteBundles/<name>").
public class PPSpriteBundle : ScriptableObject
{
	public PPSpriteAnimation[] animations;

	bool _preloadRequested;

	public static PPSpriteBundle Load(string name)
	{
		return Resources.Load<PPSpriteBundle>("SpriteBundles/" + name);
	}

	public bool FindAnimation(string name, out PPSpriteAnimation animation)
	{
		if (animations != null)
		{
			for (int i = 0; i < animations.Length; i++)
			{
				if (animations[i] != null && animations[i].name == name)
				{
					animation = animations[i];
					return true;
				}
			}
		}
		animation = null;
		return false;
	}

	public void Preload()
	{
		_preloadRequested = true;
		ForEachAtlas(atlas => atlas.Preload());
	}

	public void PreloadAnimation(string name)
	{
		PPSpriteAnimation animation;
		if (FindAnimation(name, out animation) && animation.atlas)
			animation.atlas.Preload();
	}

	public bool IsPreloadRequested()
	{
		return _preloadRequested;
	}

	public void RequireUnload()
	{
		_preloadRequested = false;
		ForEachAtlas(atlas => atlas.RequireUnload());
	}

	void ForEachAtlas(Action<PPTextureBundle> action)
	{
		if (animations == null)
			return;
		for (int i = 0; i < animations.Length; i++)
		{
			if (animations[i] != null && animations[i].atlas)
				action(animations[i].atlas);
		}
	}
}
