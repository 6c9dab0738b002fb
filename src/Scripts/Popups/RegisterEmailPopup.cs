/*
 * Registers the player with a name, email and password. The register button's handler validates
 * the four inputs in order, then either sends a registration request or, in checkMode, only asks
 * the server to check the data. Results go to the onRegister callback, which receives this popup
 * and the finished request; failures are shown through ShowError as localized text. The button
 * stays pressed and ignores taps from the moment a request is sent until a result comes back. The
 * close button calls onCancel before closing.
 */
using BravelandOnline.Core;
using LitJson;
using PPTech;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RalteNex;

namespace BravelandOnline
{
    public class RegisterEmailPopup : Popup
    {
        [SerializeField]
        private PPButtonBase _closeButton;
        [SerializeField]
        private PPSpriteButton _registerButton;
        [SerializeField]
        private InputField _nameInput, _emailInput, _passwordInput, _passwordConfirmationInput;
        [SerializeField]
        private PPTextMesh _errorText;

        private EventSystem _system;

        public RegisterEmailPopup()
        {
        }

        //=========================================================================
        public string nameInput
        {
            // Each of these getters returns null for a missing field or empty text, never an empty
            // string.
            get { return _nameInput == null || string.IsNullOrEmpty(_nameInput.text) ? null : _nameInput.text; }
        }

        //=========================================================================
        public string emailInput
        {
            get { return _emailInput == null || string.IsNullOrEmpty(_emailInput.text) ? null : _emailInput.text; }
        }

        //=========================================================================
        public string passwordInput
        {
            get { return _passwordInput == null || string.IsNullOrEmpty(_passwordInput.text) ? null : _passwordInput.text; }
        }


        //=========================================================================
        public bool checkMode { get; set; }

        //=========================================================================
        public Action<RegisterEmailPopup, RemoteRequest> onRegister { get; set; }

        //=========================================================================
        public Action<Popup> onCancel { get; set; }

        protected override void OnConfigure()
        {
            _closeButton.Tap = (b) =>
            {
                if (onCancel != null)
                    onCancel(this);
                Close();
            };

            _registerButton.Tap = (b) =>
            {
                // NOTE: validate login input
                string str = null;

                str = _nameInput.text;
                // Name check: the name must not be blank, and after trimming it needs at least
                // GameConfig.minNameLength characters made only of spaces and word characters. For
                // example, "  Al " trims to "Al" and fails if the minimum is 3.
                if (PPText.IsNullOrWhiteSpace(str))
                {
                    ShowError("name_required", null);
                    return;
                }
                str = str.Trim();
                if (str.Length < GameConfig.minNameLength || !Regex.IsMatch(str, "^[ \\w]*$"))
                {
                    ShowError("invalid_name", null);
                    return;
                }

                var email = _emailInput.text;

                // Email check: not blank, then the trimmed value must match the email pattern
                // case-insensitively.
                if (PPText.IsNullOrWhiteSpace(email))
                {
                    ShowError("email_required", null);
                    return;
                }

                email = email.Trim();

                if (!Regex.IsMatch(email, "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase))
                {
                    ShowError("invalid_email", null);
                    return;
                }

                var password = _passwordInput.text;

                // The password is not trimmed. It must be non-empty, at least
                // GameConfig.minPasswordLength long, and made only of printable ASCII from space
                // (0x20) to tilde (0x7E), so a tab or any non-ASCII letter fails.
                if (string.IsNullOrEmpty(password))
                {
                    ShowError("password_required", null);
                    return;
                }

                if (password.Length < GameConfig.minPasswordLength || !Regex.IsMatch(password, "^[\\x20-\\x7E]*$"))
                {
                    ShowError("invalid_password", null);
                    return;
                }

                // The confirmation field is compared exactly with the password, untrimmed.
                if (password != _passwordConfirmationInput.text)
                {
                    ShowError("password_mismatch", null);
                    return;
                }

                _errorText.opacity = 0;
                _registerButton.keepPressed = true;
                _registerButton.ShouldReceiveInput = false;
                // In checkMode no account is created here; CheckMail runs the check and hands the
                // request to onRegister.
                if (checkMode)
                {
                    StartCoroutine(CheckMail());
                }
                else
                {
                    // The name and password are sent as typed, while the email is the trimmed
                    // copy.
                    Remote.current.RegisterEmail(_nameInput.text, email, _passwordInput.text).OnCompleted(OnRegisterEmailCompleted);
                }
            };
        }

        //=========================================================================
        IEnumerator CheckMail()
        {
            // Trims only the email and polls the request every frame; the using block disposes it
            // when the coroutine ends.
            using (var r = Remote.current.CheckEmail(_emailInput.text.Trim(), _nameInput.text, _passwordInput.text))
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                // Any error unlocks the button. On success the button stays locked and the popup
                // stays open, leaving the next step to onRegister.
                if (r.error != null)
                {
                    ShowError(r.error.code, r.error.extra);
                    _registerButton.keepPressed = false;
                    _registerButton.ShouldReceiveInput = true;
                    yield break;
                }
                else
                {
                    if (onRegister != null)
                        onRegister(this, r);
                }
            }
        }

        //=========================================================================
        public void OnTextChanged()
        {
            _errorText.opacity = 0;
        }

        //=========================================================================
        private void OnRegisterEmailCompleted(RemoteRequest r)
        {
            // Success needs both a successful request and a true "success" field in the result.
            if (r.status == RemoteRequestStatus.Success && r.result.Bool("success"))
            {
                // onRegister and Close wait until the player dismisses the confirmation alert;
                // meanwhile the button is unlocked below.
                AlertPopup.Create(Localization.GetMessage("RegisterEmailPopup.RecoverConfirmationCode")).onClose = delegate
                {
                    if (onRegister != null)
                        onRegister(this, r);

                    Close();
                };
            }
            else
            {
                if (r.error != null)
                {
                    // For this code the popup closes after its alert without calling onRegister or
                    // onCancel.
                    if (r.error.code == "not_authenticated") // NOTE: User not authenticated, try open new game
                    {
                        AlertPopup.Create(Localization.GetMessage("RegisterEmailPopup.NewGame")).onClose = delegate
                        {
                            Close();
                        };
                    }
                    else
                    {
                        ShowError(r.error.code, r.error.extra);
                    }
                }
                else
                {
                    ShowError("unknown", null);
                }
            }

            _registerButton.keepPressed = false;
            _registerButton.ShouldReceiveInput = true;
        }

        //=========================================================================
        private void ShowError(string errorCode, JObject extra)
        {
            string err;
            // Maps local validation codes and server codes to text; any code not listed gets the
            // generic message.
            if (errorCode == "invalid_input") // NOTE: Offline or wrong input symbols in requests
                err = Localization.GetMessage("AuthenticateEmailPopup.WrongData");
            else if (errorCode == "invalid_password")
                err = string.Format(Localization.GetMessage("RegisterEmailPopup.PasswordValidation"), extra.Int("minPasswordLength", GameConfig.minPasswordLength));
            else if (errorCode == "already_registered")
                err = Localization.GetMessage("RegisterEmailPopup.UserAlreadyReg");
            else if (errorCode == "email_in_use")
                err = Localization.GetMessage("RegisterEmailPopup.EmailOccupied");
            else if (errorCode == "name_already_set")
                err = Localization.GetMessage("RegisterEmailPopup.NotChangeName");
            else if (errorCode == "name_required")
                err = Localization.GetMessage("RegisterEmailPopup.EnterName");
            else if (errorCode == "invalid_name")
                err = string.Format(Localization.GetMessage("RegisterEmailPopup.NameValidation"), extra.Int("minNameLength", GameConfig.minNameLength));
            else if (errorCode == "name_occupied")
                err = Localization.GetMessage("RegisterEmailPopup.NameNotAvailable");
            else if (errorCode == "email_required")
                err = Localization.GetMessage("RegisterEmailPopup.EnterEmail");
            else if (errorCode == "invalid_email")
                err = Localization.GetMessage("RegisterEmailPopup.EnterCorrectEmail");
            else if (errorCode == "password_required")
                err = Localization.GetMessage("RegisterEmailPopup.EnterPassword");
            else if (errorCode == "password_mismatch")
                err = Localization.GetMessage("RegisterEmailPopup.PasswordsNotMatch");
            else
                err = Localization.GetMessage("RegisterEmailPopup.UnknownError");

            // The error stays visible until OnTextChanged or the next successful validation sets
            // its opacity back to zero.
            _errorText.text = err.Wrap(48);
            _errorText.opacity = 1;
        }
    }
}
