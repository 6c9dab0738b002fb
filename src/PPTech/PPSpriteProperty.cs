using System;

// Marks a string field as a sprite name; "@field" names the field whose sprite bundle it is from.
[AttributeUsage(AttributeTargets.Field)]
public class PPSpritePropertyAttribute : Attribute
{
	public readonly string bundleSource;

	public PPSpritePropertyAttribute(string bundleSource = null)
	{
		this.bundleSource = bundleSource;
	}
}
