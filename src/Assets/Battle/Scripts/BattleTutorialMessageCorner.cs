/*
 * A tutorial bubble that can be placed at any corner. Setting down or right mirrors the sprite
 * offset on that axis and moves every listed child transform by twice the new offset.
 */
using UnityEngine;
using PPTech;

public class BattleTutorialMessageCorner : BattleTutorialMessage
{
	[SerializeField]
	protected Transform[] transforms;
	bool _down, _right;

	public virtual bool down {
		get { return _down; }
		set {
			if (_down == value)
				return;
			_down = value;
			var sprite = GetComponent<PPSprite>();
			var offset = sprite.offset;
			offset.y = -offset.y;
			sprite.offset = offset;
			for (int i = 0; i < transforms.Length; i++) {
				var t = transforms[i];
				var pos = t.localPosition;
				// Example: an offset y of 20 becomes -20, and each child moves by -40, which is
				// the gap between the old and new offset.
				pos.y += offset.y + offset.y;
				t.localPosition = pos;
			}
		}
	}

	public virtual bool right {
		get { return _right; }
		set {
			if (_right == value)
				return;
			_right = value;
			var sprite = GetComponent<PPSprite>();
			var offset = sprite.offset;
			offset.x = -offset.x;
			sprite.offset = offset;
			for (int i = 0; i < transforms.Length; i++) {
				var t = transforms[i];
				var pos = t.localPosition;
				pos.x += offset.x + offset.x;
				t.localPosition = pos;
			}
		}
	}
}
