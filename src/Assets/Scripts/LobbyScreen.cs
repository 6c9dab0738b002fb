using System;
using System.Collections;
using BravelandOnline.Core;
using PPTech;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// The lobby: a new game or a login with a chosen provider, the reason the game came here, the registration offer.
	/// </summary>
	public class LobbyScreen : SingletonBehaviour<LobbyScreen>
	{
		public static string error;
		public static bool sOfferRegistration;

		public PPButtonBase newGameButton;
		public PPButtonBase loginButton;
		public PPTextMesh errorLabel;
		public SelectRegTypePopup selectRegTypePrototype;
		public AuthenticateEmailPopup authenticateEmailPrototype;
		public RegisterEmailPopup registerEmailPrototype;
		public InvalidCredentialsPopup invalidCredentialsPrototype;

		private void Start()
		{
			ShowError(error);
			newGameButton.Tap = b => NewGame();
			loginButton.Tap = b => SelectProvider();
			if (error == "not_authenticated" || error == "cant_continue")
				Popup.Spawn(invalidCredentialsPrototype);
			error = null;
			if (sOfferRegistration && Player.current.isOnline)
			{
				sOfferRegistration = false;
				var popup = (RegisterEmailPopup)Popup.Spawn(registerEmailPrototype);
				popup.onRegister = (p, r) => Loader.LoadLevel("main");
			}
			Loader.FinishLoading().Hide();
		}

		/// <summary>Starts a new game as a new guest, behind the licence check.</summary>
		public void NewGame()
		{
			StartCoroutine(EnterCoroutine(true, RegisterProvider.GetRegisterProvider(RegisterType.Passive)));
		}

		/// <summary>Enters the game with the account an e-mail login answered.</summary>
		public void Login(AuthenticateEmailPopup popup, RemoteRequestAuth request)
		{
			popup.Close();
			StartCoroutine(EnterCoroutine(request));
		}

		/// <summary>Tries the login that failed once more.</summary>
		public void TryAgain()
		{
			Loader.LoadLevel("loader");
		}

		/// <summary>Logs the player out, removing what the mode says, then goes to the lobby or calls onLogout.</summary>
		public static void Logout(RemoveMode mode, Action onLogout)
		{
			Player.current.hostBehaviour.StartCoroutine(LogoutCoroutine(mode, onLogout));
		}

		private static IEnumerator LogoutCoroutine(RemoveMode mode, Action onLogout)
		{
			var logout = Player.current.Logout(mode);
			while (logout.MoveNext())
				yield return logout.Current;
			Remote.current.Logout();
			if (onLogout != null)
				onLogout();
			else
				Loader.LoadLevel("lobby");
		}

		private void ShowError(string code)
		{
			errorLabel.text = string.IsNullOrEmpty(code) ? string.Empty : Localization.GetMessage("LobbyScreen.Error." + code);
		}

		private void SelectProvider()
		{
			var popup = (SelectRegTypePopup)Popup.Spawn(selectRegTypePrototype);
			popup.type = RegType.NewGame;
			popup.onResult = p =>
			{
				if (p.provider.type != RegisterType.GamersChoice)
				{
					StartCoroutine(EnterCoroutine(false, p.provider));
					return;
				}
				var login = (AuthenticateEmailPopup)Popup.Spawn(authenticateEmailPrototype);
				login.onLogin = Login;
			};
		}

		private IEnumerator EnterCoroutine(bool newGame, RegisterProvider provider)
		{
			if (newGame && Player.current.isLoaded)
			{
				var logout = Player.current.Logout(RemoveMode.SaveDelete);
				while (logout.MoveNext())
					yield return logout.Current;
				Remote.current.Logout();
			}
			yield return Wait(provider.Login(this, Remote.current.remoteSessionToken), newGame ? "license" : "main");
		}

		private IEnumerator EnterCoroutine(RemoteRequestAuth request)
		{
			yield return Wait(RegisterProvider.Enter(this, request), "main");
		}

		private IEnumerator Wait(RegisterProviderOperation operation, string scene)
		{
			while (!operation.IsCompleted)
				yield return null;
			if (operation.IsSuccessful)
				Loader.LoadLevel(scene);
			else
				ShowError("cant_login");
		}
	}
}
