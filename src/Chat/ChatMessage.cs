/*
 * A speech bubble with a portrait that can face left or right. Switching sides moves the portrait
 * and mirrors the listed transforms around the message's x position.
 */
using UnityEngine;
using RalteNex;

public class ChatMessage : ChatMessageBase {

	public PPSprite bubble, portrait;
	public Transform portraitTransform;
	public float portraitRightOffset;
	public Transform[] invertTransforms;
	public int wrapLength;

	private string _portrait;
	/// <summary>
	/// Starts true, so Configure only moves and mirrors the bubble when asked for the right side.
	/// </summary>
	private bool _left = true;

	public void Configure(string text, string portrait, bool left) {
		var position = transform.position;
		if (left != _left) {
			// The portrait moves along its own y axis by portraitRightOffset, in opposite
			// directions for the two sides.
			portraitTransform.Translate(0, left ? -portraitRightOffset : portraitRightOffset, 0, Space.Self);
			foreach (var tr in invertTransforms) {
				var p = tr.position;
				// Mirrors around the message's x position. Example: message at x 10 and child at
				// 13 moves the child to 7.
				var x = p.x - position.x;
				p.x = position.x - x;
				tr.position = p;
			}
			bubble.scale = new Vector2(left ? 1 : -1, 1);
			this.portrait.scale = new Vector2(left ? 1 : -1, 1);
			_left = left;
		}
		content = text.Wrap(wrapLength);
		this.text.text = string.Empty;
		_portrait = portrait;
		this.portrait.Play(portrait);
		this.portrait.Preload();
		fastForward.opacity = 0;
	}

	/// <summary>
	/// Reusable only for the same side and the exact same portrait string.
	/// </summary>
	public override bool CanReuse(string portrait, bool left) {
		return _left == left && _portrait == portrait;
	}

	public override void Reuse(string message) {
		content = (message ?? string.Empty).Wrap(wrapLength);
		text.text = string.Empty;
		fastForward.opacity = 0;
	}
}
