/*
 * Serializable reference to one sprite inside a sprite bundle, used for preloading.
 */
using System;

[Serializable]
public struct PreloadAnimationSprite
{
	public PPSpriteBundle bundle;

	[PPSpriteProperty("@bundle")]
	public string sprite;
}
