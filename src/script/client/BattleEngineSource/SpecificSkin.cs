/*
 * Serializable skin reference with scale and offset adjustments for each axis.
 */
using System;

[Serializable]
public struct SpecificSkin
{
	public SkinMetadata skin;
	public float scaleX;
	public float scaleY;
	public float offsetX;
	public float offsetY;
}
