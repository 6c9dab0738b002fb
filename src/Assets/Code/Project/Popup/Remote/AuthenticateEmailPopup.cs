/*
 * Lets the player log in with an email and password. A login tap checks the fields locally and
 * shows a localized error in _errorText at the first problem. If the fields pass, it locks the
 * login button and sends an authentication request. When that request completes, it either goes to
 * onLogin or its error code becomes an alert or an inline message. OnConfigure wires the close,
 * forgot-password and register buttons. Register hands checkMode, onCancel and onRegister to a new
 * RegisterEmailPopup and closes this one.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BravelandOnline
{
    public class AuthenticateEmailPopup : Popup
    {
        [SerializeField]
        private PPButtonBase _closeButton;
        [SerializeField]
        private PPSpriteButton _loginButton;
        [SerializeField]
        private PPSpriteButton _forgotButton;
        [SerializeField]
        private PPSpriteButton _registerButton;
        [SerializeField]
        private InputField _emailInput;
        [SerializeField]
        private InputField _passwordInput;
        [SerializeField]
        private PPTextMesh _errorText;
        [SerializeField]
        private RegisterEmailPopup _registerUserProfilePopupPrototype;
        [SerializeField]
        private RecoverEmailPasswordPopup _recoverEmailPasswordPopupPrototype;
        private EventSystem _system;

        /// <summary>
        /// Only copied onto the registration popup; this popup does not read it otherwise.
        /// </summary>
        public bool checkMode { get; set; }
        public Action<AuthenticateEmailPopup, RemoteRequestAuth> onLogin { get; set; }
        public Action<RegisterEmailPopup, RemoteRequest> onRegister { get; set; }
        public Action<Popup> onCancel { get; set; }

        /// <summary>
        /// Returns an empty string when the field is unassigned or its text is null or empty, so
        /// callers never get null.
        /// </summary>
        public string passwordInput
        {
            get
            {
                if (_passwordInput == null || String.IsNullOrEmpty(_passwordInput.text))
                {
                    return String.Empty;
                }

                return _passwordInput.text;
            }
        }

        protected override void OnConfigure()
        {
            // onCancel is notified before Close is called.
            _closeButton.Tap = b =>
            {
                if (onCancel != null)
                {
                    onCancel(this);
                }
                Close();
            };
            _loginButton.Tap = LoginTap;
            _forgotButton.Tap = b =>
            {
                // The recovery popup opens prefilled with the current email field text, and this
                // popup is not closed.
                var popup = (RecoverEmailPasswordPopup) Popup.Spawn(_recoverEmailPasswordPopupPrototype);
                popup.Configure(_emailInput.text);
            };
            // Registration is disabled only when there is no onRegister handler and the player is
            // offline. A handler or an online player enables the button.
            if (onRegister == null && !Player.current.isOnline)
            {
                _registerButton.IsEnabled = false;
            }
            else
            {
                _registerButton.Tap = b =>
                {
                    var popup = (RegisterEmailPopup) Popup.Spawn(_registerUserProfilePopupPrototype);
                    popup.checkMode = checkMode;
                    popup.onCancel = onCancel;
                    popup.onRegister = onRegister;
                    Close();
                };
            }
        }

        /// <summary>
        /// A null email becomes an empty field.
        /// </summary>
        public void Configure(string email)
        {
            _emailInput.text = email ?? String.Empty;
        }

        /// <summary>
        /// Hides any shown error by making the error text fully transparent.
        /// </summary>
        public void OnTextChanged()
        {
            _errorText.opacity = 0;
        }

        /// <summary>
        /// Completion handler for the request sent by LoginTap. On success the request goes to
        /// onLogin. The three recognized error codes open an AlertPopup with their own message,
        /// other codes go to ShowError, and a missing error object shows the unknown-error text.
        /// </summary>
        private void OnIdentifyEmailCompleted(RemoteRequest rr)
        {
            var request = (RemoteRequestAuth) rr;
            if (rr.status == RemoteRequestStatus.Success)
            {
                if (onLogin != null)
                {
                    onLogin(this, request);
                }
            }
            else
            {
                if (request.error != null)
                {
                    if (request.error.code == "not_found")
                    {
                        AlertPopup.Create(Localization.GetMessage("AuthenticateEmailPopup.UserExist"));
                    }
                    else if (request.error.code == "invalid_password")
                    {
                        AlertPopup.Create(Localization.GetMessage("AuthenticateEmailPopup.WrongPassword"));
                    }
                    else if (request.error.code == "invalid_credentials")
                    {
                        AlertPopup.Create(Localization.GetMessage("AuthenticateEmailPopup.UserNotExist"));
                    }
                    else
                    {
                        ShowError(request.error.code);
                    }
                }
                else
                {
                    ShowError("unknown");
                }
            }
            // Whatever the outcome, the login button is released and accepts taps again, which
            // undoes the lock set in LoginTap. Without this, a failed attempt would leave the
            // button stuck pressed.
            _registerButton.keepPressed = _loginButton.keepPressed = false;
            _loginButton.ShouldReceiveInput = true;
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure, so only one error shows:
        /// first a blank email, then a trimmed email that fails the pattern, then an empty
        /// password.
        /// </summary>
        private void LoginTap(PPButtonBase b)
        {
            var email = _emailInput.text;
            if (PPText.IsNullOrWhiteSpace(email))
            {
                ShowError("email_required");
                return;
            } 
            email = email.Trim();
            if (!Regex.IsMatch(email,
                               // ReSharper disable once StringLiteralTypo
                               @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" + 
                               @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                               RegexOptions.IgnoreCase))
            {
                ShowError("invalid_email");
                return;
            }
            var password = _passwordInput.text;
            if (System.String.IsNullOrEmpty(password))
            {
                ShowError("password_required");
                return;
            }
            // The error is hidden and the button is locked so that repeated taps cannot send
            // another request while one is pending.
            _errorText.opacity = 0;
            _loginButton.keepPressed = true;
            _loginButton.ShouldReceiveInput = false;
            Remote.current.AuthenticateEmail(email, _passwordInput.text, null)
                  .OnCompleted(OnIdentifyEmailCompleted);
        }

        /// <summary>
        /// Turns a local or server error code into a localized message and makes the error text
        /// visible. Any unrecognized code, including "unknown", gets the generic message.
        /// </summary>
        private void ShowError(string errorCode)
        {
            string msg;
            if (errorCode == "http_error")
            {
                msg = Localization.GetMessage("AuthenticateEmailPopup.CantConnectServer");
            }
            else if (errorCode == "invalid_input")
            {
                msg = Localization.GetMessage("AuthenticateEmailPopup.WrongData");
            }
            else if (errorCode == "email_required")
            {
                msg = Localization.GetMessage("AuthenticateEmailPopup.EnterEmail");
            }
            else if (errorCode == "invalid_email")
            {
                msg = Localization.GetMessage("AuthenticateEmailPopup.EnterCorrectEmail");
            }
            else if (errorCode == "password_required")
            {
                msg = Localization.GetMessage("AuthenticateEmailPopup.EnterPassword");
            }
            else
            {
                msg = Localization.GetMessage("AuthenticateEmailPopup.UnknownError");
            }
            _errorText.text = msg;
            _errorText.opacity = 1;
        }
    }
}
