/*
 * Offers three actions after a credentials failure, each handed to the current LobbyScreen: try
 * again, start a new game, or log in as another player. The last opens an AuthenticateEmailPopup
 * whose onLogin is the lobby's Login. Every button does nothing when no LobbyScreen is current.
 */
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class InvalidCredentialsPopup : Popup
    {
        [SerializeField]
        private PPButtonBase _tryAgainButton;
        [SerializeField]
        private PPSpriteButton _newGameButton;
        [SerializeField]
        private PPSpriteButton _changePlayerButton;
        [SerializeField]
        private AuthenticateEmailPopup _changeUserProfilePrototype;

        protected override void OnConfigure()
        {
            base.OnConfigure();
            _tryAgainButton.Tap = b =>
            {
                var lobbyScreen = SingletonBehaviour<LobbyScreen>.current;
                if(! lobbyScreen) return;
                lobbyScreen.TryAgain();
            };
            _newGameButton.Tap = b =>
            {
                var lobbyScreen = SingletonBehaviour<LobbyScreen>.current;
                if(! lobbyScreen) return;
                lobbyScreen.NewGame();
            };
            // The lobby is checked before spawning, so no login popup opens without a handler for
            // its result.
            _changePlayerButton.Tap = b =>
            {
                var lobbyScreen = SingletonBehaviour<LobbyScreen>.current;
                if(! lobbyScreen) return;
                ((AuthenticateEmailPopup)Popup.Spawn(_changeUserProfilePrototype)).onLogin = lobbyScreen.Login;
            };
        }
    }
}
