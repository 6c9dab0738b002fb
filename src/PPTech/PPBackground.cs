using PPTech;
using UnityEngine;

// A background drawn from a texture: `size` is the texture's own size (or the one set), and
// `backgroundSize` the area it covers, the texture's size until set.
public class PPBackground : PPOpaqueBehaviour
{
	[SerializeField]
	PPTextureBundle _textureBundle;
	Vector2? _size;
	Vector2? _backgroundSize;

	public PPTextureBundle textureBundle
	{
		get { return _textureBundle; }
		set
		{
			_textureBundle = value;
			if (value)
				value.Preload();
		}
	}

	public Vector2 size
	{
		get
		{
			if (_size.HasValue)
				return _size.Value;
			var texture = _textureBundle ? _textureBundle.texture : null;
			return texture ? new Vector2(texture.width, texture.height) : Vector2.zero;
		}
		set { _size = value; }
	}

	public Vector2 backgroundSize { get { return _backgroundSize ?? size; } set { _backgroundSize = value; } }

	public void RequireUnload()
	{
		if (_textureBundle)
			_textureBundle.RequireUnload();
	}
}
