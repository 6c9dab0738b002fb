using System;
using UnityEngine;

namespace PPTech.Gui
{
	// Moves its object back and forth between origin and origin + offset (local positions).
	public class PositionPulse : MonoBehaviour
	{
		public Vector3 origin;
		public Vector3 offset;
		public float period = 1f;

		float _time;

		public void Refresh()
		{
			_time = 0f;
			Apply();
		}

		void Update()
		{
			_time += Time.deltaTime;
			Apply();
		}

		void Apply()
		{
			float t = period > 0f ? 0.5f - 0.5f * (float)Math.Cos(2.0 * Math.PI * _time / period) : 0f;
			transform.localPosition = origin + offset * t;
		}
	}
}
