using UnityEngine;

// While enabled, scales its sprite so that the current frame fits a box of `size` pixels,
// keeping the frame's proportions and the sprite's direction.
[RequireComponent(typeof(PPSprite))]
public class UnitSpriteScaler : MonoBehaviour
{
	public Vector2 size = new Vector2(100f, 100f);

	void LateUpdate()
	{
		var sprite = GetComponent<PPSprite>();
		var animation = sprite ? sprite.currentAnimation : null;
		if (animation == null || animation.area.width <= 0f || animation.area.height <= 0f)
			return;
		float k = Mathf.Min(size.x / animation.area.width, size.y / animation.area.height);
		var s = sprite.scale;
		sprite.scale = new Vector2(s.x < 0f ? -k : k, s.y < 0f ? -k : k);
	}
}
