/*
 * Collects an email address, checks it locally, and asks the server to send a password reset for
 * it. The outcome appears as inline error text or in an alert. The recover button's tap handler
 * validates the address and sends the request, locking the button until
 * OnRecoverEmailPasswordCompleted unlocks it. ShowError turns both local and server error codes
 * into localized text.
 */
using System.Text.RegularExpressions;
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using UnityEngine.UI;
using RalteNex;

namespace BravelandOnline
{
    public class RecoverEmailPasswordPopup : Popup
    {
        [SerializeField]
        private PPButtonBase _closeButton;
        [SerializeField]
        private PPSpriteButton _recoverButton;
        [SerializeField]
        private InputField _emailInput;
        [SerializeField]
        private PPTextMesh _errorText;

        protected override void OnConfigure()
        {
            _closeButton.Tap = CloseHandler;

            _recoverButton.Tap = (b) =>
            {
                // NOTE: validate login input
                var email = _emailInput.text;

                // Checks run in order and stop at the first failure: first blank or
                // whitespace-only input, then a malformed address.
                if (PPText.IsNullOrWhiteSpace(email))
                {
                    ShowError("email_required");
                    return;
                }

                // The trimmed address is the one validated and sent.
                email = email.Trim();

                // Case-insensitive email format check on the trimmed address.
                if (!Regex.IsMatch(email, "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase))
                {
                    ShowError("invalid_email");
                    return;
                }


                _errorText.opacity = 0;
                // Keeps the button pressed and ignoring taps, so a second request cannot be sent
                // while one is running.
                _recoverButton.keepPressed = true;
                _recoverButton.ShouldReceiveInput = false;
                Remote.current.ResetEmailPassword(email).OnCompleted(OnRecoverEmailPasswordCompleted);
            };
        }

        //=========================================================================
        public void Configure(string email)
        {
            // A null email leaves the field empty rather than null.
            _emailInput.text = email ?? string.Empty;
        }

        //=========================================================================
        public void OnTextChanged()
        {
            _errorText.opacity = 0;
        }

        //=========================================================================
        private void OnRecoverEmailPasswordCompleted(Core.RemoteRequest rr)
        {
            // The handler expects an unsecure request; any other request type makes this cast
            // throw.
            var r = (Core.RemoteRequestUnsecure)rr;

            if (r.status == Core.RemoteRequestStatus.Success)
            {
                Close();
                AlertPopup.Create(Localization.GetMessage("RecoverEmailPasswordPopup.PasswordRecoverEmail"));
            }
            else
            {
                if (r.error != null)
                {
                    // An unknown user is reported in an alert instead of the inline error text.
                    if (r.error.code == "invalid_credentials") // NOTE: User not exist
                        AlertPopup.Create(Localization.GetMessage("RecoverEmailPasswordPopup.UserNotExist"));
                    else
                        ShowError(r.error.code);
                }
                else
                {
                    ShowError("unknown");
                }
            }

            // Runs after every outcome, success included, so the button is usable again.
            _recoverButton.keepPressed = false;
            _recoverButton.ShouldReceiveInput = true;
        }

        //=========================================================================
        private void ShowError(string errorCode)
        {
            string err;
            // Codes recognised as offline get the network message. The other codes get their
            // specific text, and any code not listed here gets the generic message.
            if (Core.RemoteError.CheckOffline(errorCode))
                err = Localization.GetMessage("RecoverEmailPasswordPopup.NetworkNotReachable");
            else if (errorCode == "invalid_input")
                err = Localization.GetMessage("AuthenticateEmailPopup.WrongData");
            else if (errorCode == "email_required")
                err = Localization.GetMessage("RecoverEmailPasswordPopup.EnterEmail");
            else if (errorCode == "invalid_email")
                err = Localization.GetMessage("RecoverEmailPasswordPopup.EnterCorrectEmail");
            else
                err = Localization.GetMessage("RecoverEmailPasswordPopup.UnknownError");

            _errorText.text = err;
            _errorText.opacity = 1;
        }
    }
}
