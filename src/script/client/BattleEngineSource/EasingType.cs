/// <summary>
/// The easing curves an animation can be set to in the inspector (key of Easings.easings).
/// </summary>
public enum EasingType
{
	Linear,
	EaseInOutQuad,
	EaseInOutCubic,
	EaseOutCirc,
	EaseInOutBack,
}
