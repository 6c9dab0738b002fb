/*
 * A text-only message. It can be reused for any call whose portrait is null or empty.
 */
using UnityEngine;
using RalteNex;

public class ChatMessageEmpty : ChatMessageBase {

	public int wrapLength;

	public void Configure(string text) {
		content = text.Wrap(wrapLength);
		this.text.text = string.Empty;
		fastForward.opacity = 0;
	}
	
	public override bool CanReuse(string portrait, bool left) {
		return string.IsNullOrEmpty(portrait);
	}

	public override void Reuse(string message) {
		content = (message ?? string.Empty).Wrap(wrapLength);
		text.text = string.Empty;
		fastForward.opacity = 0;
	}
}
