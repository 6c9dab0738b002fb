using System;
using UnityEngine;

// The managers' hold on the frame loop: a hidden object kept across scenes whose Update runs
// their per-frame work.
sealed class PPFrameHook : MonoBehaviour
{
	static PPFrameHook _current;

	Action _update;

	public static void Add(Action update)
	{
		if (!_current)
		{
			var go = new GameObject("PPTech");
			DontDestroyOnLoad(go);
			_current = go.AddComponent<PPFrameHook>();
		}
		_current._update -= update;
		_current._update += update;
	}

	void Update()
	{
		if (_update != null)
			_update();
	}
}
