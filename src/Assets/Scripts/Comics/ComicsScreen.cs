/*
 * Base for comic cutscenes: builds full-screen picture frames sized to the camera, cross-fades
 * from one frame to the next in a coroutine, and spawns chat boxes from a prototype. Subclasses
 * call SwitchFrame and OpenChat from their own coroutines, and _currentFrame carries the shown
 * frame from one switch to the next.
 */
using System.Collections;
using PPTech;
using UnityEngine;
using RalteNex;

public class ComicsScreen : MonoBehaviour
{
	public ChatBase chatPrototype;

	protected PPBackgroundArea _currentFrame;

	protected PPBackgroundArea CreateFrame(PPTextureBundle tex, float z)
	{
		PPBackgroundArea area = CreateFrame(z);
		area.textureBundle = tex;
		return area;
	}

	/// <summary>
	/// Crops the texture to a centred UV rect: at aspect 4:3 the width is 1.333*768/1364 ≈ 0.75, so
	/// x runs from about 0.125 to 0.875; when the width comes out above 1 it is clamped to 1 and
	/// the height shrinks instead.
	/// </summary>
	protected PPBackgroundArea CreateFrame(float z)
	{
		var obj = new GameObject("Image");
		obj.transform.position = new Vector3(0, 0, z);
		obj.transform.parent = transform;
		var camera = PPGraphicsCore.current.GetComponent<Camera>();
		float height = 1;
		float width = camera.aspect * 768 / 1364;
		if (width > 1)
		{
			height /= width;
			width = 1;
		}
		var area = obj.AddComponent<PPBackgroundArea>();
		area.uvArea = new Rect(0.5f * (1 - width), 0.5f * (1 - height), width, height);
		area.size = new Vector2(2 * camera.orthographicSize * camera.aspect, 2 * camera.orthographicSize);
		area.RequireUnload();
		return area;
	}

	protected ChatBase OpenChat()
	{
		return OpenChat(chatPrototype);
	}

	protected ChatBase OpenChat(ChatBase prototype)
	{
		return Object.Instantiate(prototype, new Vector3(0, 0, 50), Quaternion.identity) as ChatBase;
	}

	protected YieldInstruction SwitchFrame(PPTextureBundle newFrameTex)
	{
		return StartCoroutine(SwitchFrameCoroutine(newFrameTex));
	}

	protected virtual void OnDestroy()
	{
		GlobalSingleton<PPTextureManager>.current.IncrementBatch();
	}

	const float _switchFrameDuration = 1;

	/// <summary>
	/// Waits until texture loading ends so the fade starts on a loaded image.
	/// </summary>
	IEnumerator SwitchFrameCoroutine(PPTextureBundle newFrameTex)
	{
		var newFrame = CreateFrame(newFrameTex, 100);
		newFrame.opacity = 0;
		yield return null;
		while (GlobalSingleton<PPTextureManager>.current.isLoading)
			yield return null;
		if (_currentFrame == null)
		{
			newFrame.opacity = 1;
			_currentFrame = newFrame;
			yield break;
		}
		_currentFrame.transform.Translate(0, 0, 10);
		while (newFrame.opacity != 1)
		{
			yield return null;
			newFrame.opacity += Time.deltaTime / _switchFrameDuration;
		}
		Destroy(_currentFrame.gameObject);
		_currentFrame = newFrame;
	}
}
