/// <summary>
/// Signature for easing functions that map a progress value to a float between start and end.
/// </summary>
public delegate float EasingFunc( float start, float end, float value );
