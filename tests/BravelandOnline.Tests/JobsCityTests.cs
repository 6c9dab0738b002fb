using System;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The city's jobs as a player does them, from the program's start: the taps from the city to what the job ends in.
public class JobsCityTests : IDisposable
{
	readonly GameSession _game = new GameSession();

	public void Dispose()
	{
		_game.Dispose();
	}

	// Runs the commands, a bare path being a tap; then what the screen shows.
	string Play(params string[] commands)
	{
		foreach (var c in commands)
			_game.Run(c.Contains(' ') ? c : "tap " + c);
		return _game.Run("screen");
	}

	// From the city through the settings and the social popup's register button to the lobby.
	void ToLobby()
	{
		_game.Enter();
		Play("main/TopBars/Settings", "SettingsPopup(Clone)/Social", "SocialPopup(Clone)/Register", "frames 10");
		Assert.Equal("lobby", SceneManager.GetActiveScene().name);
	}

	void Register(string name, string email, string password)
	{
		var request = Remote.current.RegisterEmail(name, email, password);
		while (request.status == RemoteRequestStatus.Working)
			_game.Run("frames 1");
		Assert.Equal(RemoteRequestStatus.Success, request.status);
	}

	[Fact]
	public void J1_AReturningPlayerContinuesFromTheLoaderIntoTheCity()
	{
		_game.Enter();
		var id = Player.current.cache.userId;
		Player.current.AddGold(5);
		Player.current.Save(true);
		_game.Run("frames 30");
		_game.Enter();
		Assert.Equal(id, Player.current.cache.userId);
		Assert.Contains("Amount \"" + Player.current.gold + "\"", Play());
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J2_ANewGameFromTheLobbyMeetsTheLicenceRefusalAndGoesBackToTheLobby()
	{
		ToLobby();
		var id = Player.current.cache.userId;
		var shown = Play("lobby/newGameButton", "frames 30");
		Assert.Equal("license", SceneManager.GetActiveScene().name);
		Assert.Contains("_messageLabel \"" + RalteNex.Localization.GetMessage("NewGameScreen.NoConnect") + "\"", shown);
		Assert.NotEqual(id, Player.current.cache.userId);
		Play("AlertPopup(Clone)/okButton", "frames 30");
		Assert.Equal("lobby", SceneManager.GetActiveScene().name);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J3_LoggingInWithFacebookIsRefusedInTheLobby()
	{
		ToLobby();
		var shown = Play("lobby/loginButton");
		Assert.Contains("Text \"" + RegisterProvider.GetText(RegisterType.Facebook) + "\"", shown);
		shown = Play("SelectRegTypePopup(Clone)/Center/Provider(Clone)#2", "frames 10");
		Assert.Contains("errorLabel \"" + RalteNex.Localization.GetMessage("LobbyScreen.Error.cant_login") + "\"", shown);
		Assert.Equal(RegisterType.Passive, Player.current.cache.registerType);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J4_AGuestRegistersByEmailFromTheLobby()
	{
		ToLobby();
		Play("lobby/loginButton", "SelectRegTypePopup(Clone)/Center/Provider(Clone)", "AuthenticateEmailPopup(Clone)/_registerButton");
		var popup = "_registerUserProfilePopupPrototype(Clone)/";
		var shown = Play("type " + popup + "_nameInput Arthur", "type " + popup + "_emailInput arthur@example.com",
			"type " + popup + "_passwordInput secret1", "type " + popup + "_passwordConfirmationInput secret2", popup + "_registerButton");
		Assert.Contains("_errorText \"" + RalteNex.Localization.GetMessage("RegisterEmailPopup.PasswordsNotMatch") + "\"", shown);
		shown = Play("type " + popup + "_passwordConfirmationInput secret1", popup + "_registerButton", "frames 10");
		Assert.Contains("_messageLabel \"" + RalteNex.Localization.GetMessage("RegisterEmailPopup.RecoverConfirmationCode") + "\"", shown);
		Play("AlertPopup(Clone)/okButton", "frames 10");
		Assert.Equal(RegisterType.GamersChoice, Player.current.cache.registerType);
		Assert.Equal("Arthur", Player.current.cache.name);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J5_ARegisteredPlayerRecoversThePasswordAndLogsInByEmailIntoTheCity()
	{
		ToLobby();
		Register("Morgana", "morgana@example.com", "secret1");
		var id = Player.current.cache.userId;
		var popup = "AuthenticateEmailPopup(Clone)/";
		Play("lobby/newGameButton", "frames 30", "AlertPopup(Clone)/okButton", "frames 30");
		Assert.NotEqual(id, Player.current.cache.userId);
		Play("lobby/loginButton", "SelectRegTypePopup(Clone)/Center/Provider(Clone)",
			"type " + popup + "_emailInput morgana@example.com", popup + "_forgotButton");
		var shown = Play("_recoverEmailPasswordPopupPrototype(Clone)/_recoverButton", "frames 10");
		Assert.Contains(RalteNex.Localization.GetMessage("RecoverEmailPasswordPopup.PasswordRecoverEmail"), shown);
		Play("AlertPopup(Clone)/okButton", "frames 10");
		shown = Play("type " + popup + "_passwordInput wrong", popup + "_loginButton", "frames 10");
		Assert.Contains(RalteNex.Localization.GetMessage("AuthenticateEmailPopup.WrongPassword"), shown);
		Play("AlertPopup(Clone)/okButton", "type " + popup + "_passwordInput secret1", popup + "_loginButton", "frames 30");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		Assert.Equal(id, Player.current.cache.userId);
		Assert.Empty(EngineHost.errors);
	}
}
