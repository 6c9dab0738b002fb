using UnityEngine;

// Dims the button's sprite to `disabledOpacity` while the button is disabled.
[RequireComponent(typeof(PPSpriteButton))]
public class PPSpriteButtonDisabledOpacity : MonoBehaviour
{
	public float disabledOpacity = 0.5f;

	float? _applied;

	void LateUpdate()
	{
		var button = GetComponent<PPSpriteButton>();
		float target = button && !button.IsEnabled ? disabledOpacity : 1f;
		if (!button || _applied == target)
			return;
		_applied = target;
		button.visual.opacity = target;
	}
}
