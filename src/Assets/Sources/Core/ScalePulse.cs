/*
 * Pulses a target's scale between an origin and targetScale, taking period seconds each way and
 * shaped by the chosen easing curve.
 */
using UnityEngine;
using RalteNex;

public class ScalePulse : MonoBehaviour
{
	public Transform target;
	public Vector3 targetScale = Vector3.one;
	public float period;
	public EasingType easing;
	private float _elapsed;
	private bool _originSet;
	private Vector3 _origin;

	public Vector3 origin
	{
		get
		{
			return _originSet ? _origin : target.localScale;
		}
		set
		{
			_origin = value;
			_originSet = true;
		}
	}

	private EasingFunc _easing;

	public void Refresh ()
	{
		// PingPong maps elapsed time to 0..1..0; for example, period 2 and elapsed 3 give 1 / 2 =
		// 0.5, halfway back.
		var f = Mathf.PingPong (_elapsed, period) / period;
		if (_easing != null)
		{
			f = _easing (0, 1f, f);
		}

		target.localScale = Vector3.Lerp (_origin, targetScale, f);
	}

	void Start ()
	{
		// An origin assigned before Start is kept; otherwise the target's current scale becomes
		// the origin.
		_easing = Easings.easings[easing];
		if (!_originSet)
		{
			_origin = target.localScale;
			_originSet = true;
		}
	}

	void Update ()
	{
		_elapsed += Time.deltaTime;
		Refresh ();
	}
}
