using System.Text.RegularExpressions;
using RalteNex;
using UnityEngine;

// A text label over the engine's TextMesh: its text, and its colour with the nested opacity
// applied to the alpha the mesh shows.
public class PPTextMesh : PPOpaqueBehaviour
{
	// Advance of an average character, in units of the line height (a tenth of the font size).
	const float CharacterAdvance = 0.5f;
	const int DefaultFontSize = 13;

	TextMesh _textMesh;
	Color? _color;
	Vector3? _baseScale;

	public TextMesh textMesh
	{
		get
		{
			if (!_textMesh)
				_textMesh = GetComponent<TextMesh>();
			if (!_textMesh)
				_textMesh = gameObject.AddComponent<TextMesh>();
			return _textMesh;
		}
	}

	public string text { get { return textMesh.text; } set { textMesh.text = value; } }

	public Color color
	{
		get { return (_color ?? (_color = textMesh.color)).Value; }
		set { _color = value; Apply(); }
	}

	// The width the text takes at the label's own scale: its longest line, rich-text tags left out.
	public float width
	{
		get
		{
			int longest = 0;
			foreach (var line in Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty).Split('\n'))
				longest = Mathf.Max(longest, line.Length);
			int size = textMesh.fontSize > 0 ? textMesh.fontSize : DefaultFontSize;
			return longest * size / 10f * CharacterAdvance * textMesh.characterSize;
		}
	}

	void Start()
	{
		Apply();
	}

	// Shows the localized string of the key, wrapped at `wrap` characters when above zero.
	public void SetLocalizedText(string key, int wrap = 0, bool rich = true)
	{
		var message = Localization.GetMessage(key);
		text = wrap <= 0 ? message : rich ? message.WrapRich(wrap) : message.Wrap(wrap);
	}

	// Narrows the label (its x scale) so that the text is no wider than maxWidth.
	public void ScaleTextWidth(float maxWidth)
	{
		var scale = (_baseScale ?? (_baseScale = transform.localScale)).Value;
		float w = width * Mathf.Abs(scale.x);
		if (w > maxWidth && w > 0f)
			scale.x *= maxWidth / w;
		transform.localScale = scale;
	}

	protected override void OnOpacityChanged()
	{
		Apply();
	}

	void Apply()
	{
		var c = color;
		c.a *= effectiveOpacity;
		textMesh.color = c;
	}
}
