/*
 * Collects a free-text message from the player. Blank text or text with disallowed characters
 * raises an alert. Otherwise, the trimmed message is fired through onCustomMessageSend and the
 * popup closes. _locking is set before firing, so further taps on send do nothing.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using PPTech;
using BravelandOnline.Core;
using RalteNex;

public class CustomMessagePopup : Popup {
	public PPSpriteButton closeButton;
	public PPSpriteButton sendButton;
	public InputField message;

	bool _locking;

	protected override void OnConfigure () {
		closeButton.Tap = CloseHandler;
		sendButton.Tap = OnTapChangeButton;
		_locking = false;

        message.ActivateInputField();
	}

	private void OnTapChangeButton(PPButtonBase b) {
		if (_locking) {
			return;
		}

		var msg = message.text;
		if (msg.IsNullOrWhiteSpace()) {
			AlertPopup.Create(Localization.GetMessage("CustomMessagePopup.EnterMsg"));
			_locking = false;
			return;
		}
		msg = msg.Trim();

		// Allows only word characters, spaces and the listed punctuation. A slash or a newline,
		// for example, fails the match.
		if (!Regex.IsMatch(msg, "^[\\!\\%\\:\\?\\*\\(\\)\\_\\+\\-\\=\\@\\#\\$\\%\\^\\&\\*\\.\\,\\<\\>\\ \\w]*$")) {
			AlertPopup.Create(Localization.GetMessage("CustomMessagePopup.IncorrectMsg"));
			_locking = false;
			return;
		}

		_locking = true;
		BravelandOnline.Core.Player.current.onCustomMessageSend.Fire(msg);
		Close();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}
}
