using RalteNex;
using UnityEngine;

// Sets up the game's 2D cameras for the screen: orthographic, showing at least the design area
// (1364 x 768 units, originalCameraSize the half height) whatever the screen's proportions, and then
// lets the IPPGraphicsCoreConfigurable components of each camera adjust it.
public class PPGraphicsCore : AutoSingletonBehaviour<PPGraphicsCore>
{
	const float DesignWidth = 1364f;
	const float DesignHeight = 768f;

	public float originalCameraSize { get { return DesignHeight / 2f; } }

	// Whether the screen has pixels enough for the double-size assets.
	public bool isRetina { get { return Screen.height >= 1.5f * DesignHeight; } }

	protected override void DoAwake()
	{
		// Made where the scene had none: its own camera follows the main one and shows no layer.
		if (!GetComponent<Camera>())
		{
			var main = Camera.main;
			gameObject.AddComponent<Camera>().cullingMask = 0;
			if (main)
				transform.position = main.transform.position;
		}
		var cameras = Camera.allCameras;
		for (int i = 0; i < cameras.Length; i++)
		{
			var camera = cameras[i];
			camera.orthographicSize = Mathf.Max(originalCameraSize, DesignWidth / 2f / camera.aspect);
			foreach (var configurable in camera.GetComponents<IPPGraphicsCoreConfigurable>())
				configurable.OnCoreConfigured(this);
		}
	}

	// The camera that shows the object's layer (the main camera when none does).
	public static Camera FindCameraFor(GameObject obj)
	{
		var cameras = Camera.allCameras;
		for (int i = 0; i < cameras.Length; i++)
		{
			if ((cameras[i].cullingMask & (1 << obj.layer)) != 0)
				return cameras[i];
		}
		return Camera.main;
	}
}
