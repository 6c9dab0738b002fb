/*
 * Shows a city character sprite and its speech bubbles. Init picks an idle animation from isFemale
 * and visualBundle, then fades the sprite in once PPTextureManager stops loading. Bubbles are
 * cloned from a prefab, which is loaded from Resources if none is assigned, and parented to the
 * character. Each bubble is mirrored so it sits on the side facing world x = 0. _bubble holds the
 * latest created bubble so SetBubblePosition can move it later. ShowBubble(bubble, waitTime)
 * scales a bubble in and out, while ShowStaticBubble only shows it at full opacity.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using BravelandOnline;


public class CityMan : MonoBehaviour
{
	public ManBubble _bubblePrototype;
	[SerializeField]
	private Vector2 _bubblePosition;
	private ManBubble _bubble;

	public TextMesh _text;

	public string invName;
	public string id;
	public bool isFemale;
	public bool isActive;
	public int visualBundle;

	public void ShowBubble()
	{
		StartCoroutine(ShowStaticBubble(CreateBubble(), 3));
	}

  public void Init()
	{

		LoadTexture();

		StartCoroutine(ShowMan());
	}

	private void LoadTexture()
	{
		PPSprite _sprite = this.gameObject.GetComponent<PPSprite>();
		// Starts invisible so ShowMan can fade the sprite in.
		_sprite.opacity = 0;
		if(isFemale)
		{
			string sprite = visualBundle == 0 ? "wizard_idle" : "daredevil_idle";
			_sprite.Play(sprite);
			_sprite.startSprite = sprite;
		}
		else{
			string sprite = visualBundle == 0 ? "knight_idle" : "pirate_idle";
			_sprite.Play(sprite);
			_sprite.startSprite = sprite;
		}

	}

	private IEnumerator ShowMan()
	{
		while(PPTextureManager.current.isLoading)
		{
			yield return null;
		}
		var sp = GetComponent<PPSprite>();
		// Adds 0.05 per frame, so reaching full opacity takes about 20 frames.
		while (sp.opacity < 1)
		{
			sp.opacity += 0.05f;
			yield return null;
		}
	}

	public void SetBubblePosition(Vector2 pos, bool flip)
	{
		// Flips the offset toward x = 0. For example, a character at x = -2 with pos.x = -1.5 gets
		// pos.x = 1.5, and one at x = 3 with pos.x = 1.5 gets -1.5.
		if (transform.position.x <= 0 && pos.x <= 0)
		{
			pos.x = -pos.x;
		}
		else if (transform.position.x > 0 && pos.x > 0)
		{
			pos.x = -pos.x;
		}
		_bubblePosition = pos;

		if (_bubble && !_bubble.isFixed)
		{
			var tr = _bubble.transform;
			tr.localPosition = pos;

			Vector3 scale = tr.localScale;
			// Flipping the content along with its parent cancels the mirror, so the content does
			// not appear reversed.
			if (Mathf.Sign(scale.x) >= 0 != Mathf.Sign(pos.x) >= 0)
			{
				scale.x = -scale.x;
				tr.localScale = scale;
				scale = _bubble.content.localScale;
				scale.x = -scale.x;
				_bubble.content.localScale = scale;
			}
		}
	}

	public ManBubble CreateBubble()
	{
		if (!_bubblePrototype)
			_bubblePrototype = Resources.Load<ManBubble>("Prefabs/BubbleVK");

		// Fixes the stored offset's side before the clone uses it, and also moves any earlier
		// bubble still held in _bubble.
		SetBubblePosition(_bubblePosition, false);
		var bubble = Instantiate(_bubblePrototype);
		bubble.GetComponentInChildren<PPSprite>().Play(RegisterProvider.GetIconBubble(BravelandOnline.Core.Player.current.cache.registerType));
		bubble.isFixed = false;
		var tr = bubble.transform;
		tr.parent = transform;
		tr.localPosition = _bubblePosition;

		if (_bubblePosition.x < 0)
		{
			bubble.content.localScale = new Vector3(-1, 1, 1);
			tr.localScale = new Vector3(-1, 1, 1);
		}

		return _bubble = bubble;
	}

	public IEnumerator ShowBubble(ManBubble bubble, float waitTime)
	{
		if (!bubble) yield break;

		var tr = bubble.transform;
		tr.localPosition = _bubblePosition;

		Vector3 scale;

		float time = 0;
		while (time < 0.6f)
		{
			// Ends the coroutine if the bubble was destroyed elsewhere.
			if (tr == null) yield break;

			float val = time / 0.6f;
			// Grows from 0.1 to 1 over 0.6 s with overshoot, keeping the sign of x so a mirrored
			// bubble stays mirrored.
			float z = Easings.easeInOutBack(0.1f, 1, val);

			scale = new Vector3(Mathf.Sign(tr.localScale.x) * z, z, 1);
			tr.localScale = scale;

			bubble.opacityController.opacity = val;

			yield return null;
			time += Time.deltaTime;
		}

		tr.localScale = new Vector3(tr.localScale.x, Mathf.Abs(tr.localScale.x), 1);
		bubble.opacityController.opacity = 1;

		while (waitTime > 0)
		{
			yield return null;
			waitTime -= Time.deltaTime;
		}

		time = 0;
		while (time < 0.6f)
		{
			if (tr == null) yield break;

			float val = time / 0.6f;
			float z = Mathf.Lerp(Mathf.Abs(tr.localScale.x), 0.1f, val);

			scale = new Vector3(Mathf.Sign(tr.localScale.x) * z, z, 1);
			tr.localScale = scale;

			// Fades out quadratically; at val = 0.5 the opacity is 0.25.
			bubble.opacityController.opacity = (1 - val) * (1 - val);

			yield return null;
			time += Time.deltaTime;
		}

		bubble.opacityController.opacity = 0;

		Destroy(bubble.gameObject);
	}

	public IEnumerator ShowStaticBubble(ManBubble bubble, float waitTime)
	{
		if (!bubble) yield break;
		// Waits for textures to finish loading before showing the bubble.
		while(PPTextureManager.current.isLoading){
			yield return null;
		}

		var tr = bubble.transform;
		tr.localPosition = _bubblePosition;
		tr.localScale = new Vector3(tr.localScale.x, Mathf.Abs(tr.localScale.x), 1);
		bubble.opacityController.opacity = 1;
	}
}
