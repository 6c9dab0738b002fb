/*
 * Base for chat messages. It holds the wrapped text to show and types it out with a hidden tail,
 * which keeps the layout fixed while characters appear.
 */
using System.Collections;
using System.Text;
using RalteNex;
using UnityEngine;

public abstract class ChatMessageBase : MonoBehaviour {

	public TextMesh text;
	public PPSprite fastForward;
	public PPOpacityController opacityController;

	protected string content;

	/// <summary>
	/// Texts of two characters or fewer are shown whole at once. Longer texts reveal one
	/// non-whitespace step every 1/speed seconds. Example: speed 5 gives 0.2 s steps, so a 0.45 s
	/// frame advances twice and carries 0.05 s over. A beginning touch ends typing and shows the
	/// whole text.
	/// </summary>
	public IEnumerator TypeText(PPInputLayer layer, float speed) {
		// The PPTextMesh is written when present; otherwise the TextMesh is written directly.
		var tm = text.GetComponent<PPTextMesh>();
		if (content.Length > 2) {
			int typeIndex = 1;
			var time = 0f;
			var delta = 1f / speed;
			var builder = new StringBuilder(content.Length + "<color=#00000000>".Length + "</color>".Length);
			builder.Length = 0;
			builder.Append(content, 0, typeIndex);
			// The unrevealed tail is wrapped in a fully transparent colour tag, so it stays in the
			// layout but cannot be seen.
			builder.Append("<color=#00000000>");
			builder.Append(content, typeIndex, content.Length - typeIndex);
			builder.Append("</color>");
			if (tm)
				tm.text = builder.ToString();
			else
				text.text = builder.ToString();
			while (true) {
				time += Time.deltaTime;
				var skip = false;
				foreach (var t in layer.Touches)
					if (t.State == PPTouchState.Begin) {
						skip = true;
						break;
					}
				if (skip)
					break;
				int count = 0;
				while (time >= delta) {
					count++;
					time -= delta;
				}
				for (int i = 0; i < count; i++)
					do ++typeIndex; while (typeIndex < content.Length && char.IsWhiteSpace(content, typeIndex));
				if (typeIndex >= content.Length)
					break;
				if (count > 0) {
					builder.Length = 0;
					builder.Append(content, 0, typeIndex);
					builder.Append("<color=#00000000>");
					builder.Append(content, typeIndex, content.Length - typeIndex);
					builder.Append("</color>");
					if (tm)
						tm.text = builder.ToString();
					else
						text.text = builder.ToString();
				}
				yield return null;
			}
		}
		if (tm)
			tm.text = content;
		else
			text.text = content;
		yield break;
	}

	public void ShowFastForward() {
		fastForward.opacity = 1;
	}

	public abstract bool CanReuse(string portrait, bool left);
	public abstract void Reuse(string message);
	
}
