/*
 * Popup that lets the player rename themselves. The tap handler checks the input locally, then
 * runs a coroutine that sends the rename request behind a loading popup. On success the coroutine
 * records change_nickname, saves the player and closes the popup; server error codes map to alert
 * messages. _locking blocks further submissions while a request is in flight.
 */
using System.Collections;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;
using RalteNex;
using BravelandOnline;
using BravelandOnline.Core;
using Object = UnityEngine.Object;

public class ChangeNicknamePopup : Popup {
	public PPSpriteButton closeButton;
	public PPSpriteButton changeNickButton;
	public InputField nickname;

	private IEnumerator _changeNicknameCoroutine;

	/// <summary>
	/// Set only by OnInputFieldChange; until it fires, the prefilled name from OnConfigure is
	/// rejected as not entered.
	/// </summary>
	private bool _changedInputField;
	private bool _locking;

	protected override void OnConfigure() {
		closeButton.Tap = CloseHandler;
		changeNickButton.Tap = OnTapChangeButton;
		nickname.text = Localization.GetMessage("ChangeNicknamePopup.Name");
		_changedInputField = false;
		_locking = false;
	}

	void OnTapChangeButton(PPButtonBase b) {
		if (_locking)
			return;
		string name = nickname.text;
		if (PPText.IsNullOrWhiteSpace(name) || !_changedInputField) {
			AlertPopup.Create(Localization.GetMessage("ChangeNicknamePopup.EnterName"));
			_locking = false;
			return;
		}
		name = name.Trim();
		// After trimming, only spaces and .NET word characters (letters, digits, underscore) are
		// allowed; an empty string would match, but the whitespace check above rules it out.
		if (!Regex.IsMatch(name, @"^[ \w]*$")) {
			AlertPopup.Create(Localization.GetMessage("ChangeNicknamePopup.WrongName"));
			_locking = false;
			return;
		}
		_locking = true;
		StartCoroutine(_changeNicknameCoroutine = ChangeNicknameCoroutine(name));
	}

	IEnumerator ChangeNicknameCoroutine(string nickname) {
		var loading = LoadingPopup.Create(Localization.GetMessage("NodeEventCooldownPopup.Wait") + "...", 0.5f, 1);
		using (var r = Remote.current.ChangeNickname(nickname)) {
			while (r.status == RemoteRequestStatus.Working)
				yield return null;
			loading.Close();
			// Waits until the loading popup is actually destroyed, so alerts appear only after it
			// is gone.
			while (loading)
				yield return null;
			if (r.status == RemoteRequestStatus.Success) {
				AlertPopup.Create(Localization.GetMessage("ChangeNicknamePopup.Changed"));
				Player.current.variables["change_nickname"] = true;
				Player.current.Save();
				Close();
				_changeNicknameCoroutine = null;
				// Leaving the block via yield break still disposes the request; _locking stays set
				// because the popup is closing.
				yield break;
			}
			if (r.error.code == "invalid_name") {
				AlertPopup.Create(Localization.GetMessage("ChangeNicknamePopup.WrongName"));
			} else if (r.error.code == "name_exists") {
				AlertPopup.Create(Localization.GetMessage("ChangeNicknamePopup.AlreadyExist"));
			} else {
				AlertPopup.Create(Localization.GetMessage("ChangeNicknamePopup.Unavailable"));
			}
		}
		_locking = false;
		_changeNicknameCoroutine = null;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		// Stops an in-flight request coroutine if the popup is destroyed before it finishes.
		if (_changeNicknameCoroutine != null) {
			StopCoroutine(_changeNicknameCoroutine);
		}
	}

	public void OnInputFieldChange(string text) {
		_changedInputField = true;
	}
}
