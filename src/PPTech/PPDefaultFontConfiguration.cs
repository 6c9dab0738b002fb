using UnityEngine;

// The fallback font for texts the main font can't show (Resources "Configuration/PPDefaultFontConfiguration").
public class PPDefaultFontConfiguration : ScriptableObject
{
	public string fontName;
	public int fontSize;
	public FontStyle fontStyle;
	public float lineSpacing = 1f;
}
