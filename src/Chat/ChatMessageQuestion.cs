/*
 * Shows a question with one answer button per option, laid out in a row centred on the container.
 * The buttons can be shuffled, and each one keeps the option's original index. The first tap
 * records that index in selectedIndex for the chat to read.
 */
using UnityEngine;
using RalteNex;

public class ChatMessageQuestion : ChatMessageBase {

	public int wrapLength;
	public PPButtonBase buttonPrototype;
	public Transform buttonsContainer;
	public float buttonsSpacing;
	public int buttonTextWrap;

	public int selectedIndex { get; private set; }

	public void Configure(string text, bool shuffle, params string[] answers) {
		var order = new int[answers.Length];
		for (int i = 0; i < order.Length; i++)
			order[i] = i;
		if (shuffle)
			for (int i = order.Length - 1; i > 0; i--) {
				var swap = Random.Range(0, i + 1);
				if (swap != i) {
					var t = order[i];
					order[i] = order[swap];
					order[swap] = t;
				}
			}
		// Centres the row. Example: three answers with spacing 2 give x -2, 0 and 2.
		var buttonPosition = new Vector3(-.5f * buttonsSpacing * (order.Length - 1), 0);
		for (int i = 0; i < order.Length; i++) {
			var button = (PPButtonBase)Instantiate(buttonPrototype);
			button.transform.parent = buttonsContainer;
			button.transform.localPosition = buttonPosition;
			button.gameObject.SetActive(true);
			button.GetComponentInChildren<PPTextMesh>().text = (answers[order[i]] ?? string.Empty).Wrap(buttonTextWrap);
			button.GetComponent<PPOpacityController>().opacityController = opacityController;
			// Storing the original index lets a shuffled button still report the caller's answer
			// position.
			button.Index = order[i];
			button.Tap += OnButtonTap;
			buttonPosition.x += buttonsSpacing;
		}
		// -1 means no answer yet; Chat polls until this becomes non-negative.
		selectedIndex = -1;
		this.text.text = text.Wrap(wrapLength);
	}

	/// <summary>
	/// Never reused, so every question builds a new object and the previous message is replaced.
	/// </summary>
	public override bool CanReuse(string portrait, bool left) {
		return false;
	}

	public override void Reuse(string message) {
	}

	void OnButtonTap(PPButtonBase button) {
		// Only the first tap counts.
		if (selectedIndex >= 0)
			return;
		selectedIndex = button.Index;
	}
}
