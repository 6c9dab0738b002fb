using System;
using System.Collections;
using UnityEngine;

// PPTech's hold on the frame loop: a hidden object kept across scenes that runs the managers'
// per-frame work in its Update and counts the frames (the count changes at the end of each frame,
// and when the object is made anew after the world was emptied).
sealed class PPFrameHook : MonoBehaviour
{
	static PPFrameHook _current;
	static int _frame;

	Action _update;

	public static int frame
	{
		get
		{
			Ensure();
			return _frame;
		}
	}

	public static void Add(Action update)
	{
		Ensure();
		_current._update -= update;
		_current._update += update;
	}

	static void Ensure()
	{
		if (_current)
			return;
		_frame++;
		var go = new GameObject("PPTech");
		DontDestroyOnLoad(go);
		_current = go.AddComponent<PPFrameHook>();
	}

	void Awake()
	{
		StartCoroutine(CountFrames());
	}

	IEnumerator CountFrames()
	{
		while (true)
		{
			yield return new WaitForEndOfFrame();
			_frame++;
		}
	}

	void Update()
	{
		if (_update != null)
			_update();
	}
}
