using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The city's jobs as a player does them, from the program's start: the taps from the city to what the job ends in.
public class JobsCityTests : IDisposable
{
	/// <summary>
	/// xUnit builds the class again for each test, so each fact gets a freshly reset world and a
	/// logged-out player.
	/// </summary>
	readonly GameSession _game = new GameSession();

	public void Dispose()
	{
		// File.Delete does nothing when the file is missing, so tests that never sign in are
		// unaffected.
		File.Delete(SocialFile);
		_game.Dispose();
	}

	static string SocialFile { get { return Path.Combine(Application.persistentDataPath, "SocialNetwork.json"); } }

	// The social network's stand-in signs in the user the file in the player's data folder names, with the friends
	// it lists: each "id name sex".
	static void SignIn(string user, params string[] friends)
	{
		// Each entry is split on spaces into id, name and sex. For example "100 Arthur male"
		// becomes {"id":"100","name":"Arthur","sex":"male"}.
		Func<string, string> json = u => { var f = u.Split(' '); return "{\"id\":\"" + f[0] + "\",\"name\":\"" + f[1] + "\",\"sex\":\"" + f[2] + "\"}"; };
		// With no friends given, the list is written as an empty array.
		File.WriteAllText(SocialFile, "{\"user\":" + json(user) + ",\"friends\":[" + string.Join(",", friends.Select(json)) + "]}");
	}

	// A friend plays: another device signed in at the server as the network's user of that id.
	void FriendPlays(string id, string name)
	{
		// The server then knows an account for that network id, which is what makes a friend count
		// as one who plays.
		_game.Ask(null, "social.login", "network", RegisterType.Facebook.ToString(), "id", id, "name", name);
	}

	// From the lobby into the city with the social network's user.
	void SocialLogin()
	{
		_game.Play("lobby/loginButton", "SelectRegTypePopup(Clone)/Center/Provider(Clone)#2", "frames 10");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
	}

	// Whether a label shows the message, however it wraps.
	internal static bool Shows(string shown, string key, params object[] args)
	{
		// Literal backslash-n, real newlines and spaces are stripped from both sides, so "Not\n
		// enough" and "Not enough" compare equal.
		Func<string, string> bare = text => text.Replace("\\n", "").Replace("\n", "").Replace(" ", "");
		// The message is looked up by key and formatted with the arguments before it is compared.
		return bare(shown).Contains(bare(string.Format(RalteNex.Localization.GetMessage(key), args)));
	}

	// From the city through the settings and the social popup's register button to the lobby.
	void ToLobby()
	{
		_game.Enter();
		_game.Play("main/TopBars/Settings", "SettingsPopup(Clone)/Social", "SocialPopup(Clone)/Register", "frames 10");
		Assert.Equal("lobby", SceneManager.GetActiveScene().name);
	}

	// Another device logs in to the e-mail account, taking its session.
	void LogInElsewhere(string email, string password)
	{
		// The reply is discarded; only the server taking over the session matters to the tests
		// that follow.
		_game.Ask(null, "email.login", "email", email, "password", password);
	}

	// The game closes with its save kept, as a new start of the program finds it.
	void CloseGame()
	{
		// RemoveMode.None keeps the save and cache, and the logout coroutine is run one frame at a
		// time until it ends.
		var close = Player.current.Logout(RemoveMode.None);
		while (close.MoveNext())
			_game.Run("frames 1");
	}

	void Register(string name, string email, string password)
	{
		// Registers through Remote directly, skipping the popups, and requires success before the
		// test goes on.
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
		var gold = Player.current.gold;
		// Forced save, with 30 frames for it, before closing, so the next start finds the added
		// gold.
		Player.current.Save(true);
		_game.Run("frames 30");
		CloseGame();
		_game.Enter();
		Assert.Equal(gold, Player.current.gold);
		Assert.Equal(id, Player.current.cache.userId);
		// Play with no commands only prints the screen, where the gold label must show the kept
		// amount.
		Assert.Contains("Amount \"" + Player.current.gold + "\"", _game.Play());
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J1_ASavedPlayerStartingWithTheServerDownPlaysOnInTheCity()
	{
		_game.Enter();
		Player.current.Save(true);
		_game.Run("frames 30");
		CloseGame();
		// The server is stopped only after the save is kept, so the next start finds a local save
		// but no server.
		_game.session.server.Stop();
		var shown = _game.Run("scene loader") + _game.Run("frames 300");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		Assert.False(Player.current.isOnline);
		// Both outputs together must report loading the city exactly once.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(shown, "scene main"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J1_AStartWhoseSessionAnotherDeviceTookGoesToTheLobby()
	{
		_game.Enter();
		Register("Tristan", "tristan@example.com", "secret1");
		LogInElsewhere("tristan@example.com", "secret1");
		CloseGame();
		// Another device holds the session, so the start lands in the lobby offline instead of the
		// city.
		_game.Play("scene loader", "frames 60");
		Assert.Equal("lobby", SceneManager.GetActiveScene().name);
		Assert.False(Player.current.isOnline);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J2_ANewGameFromTheLobbyMeetsTheLicenceRefusalAndGoesBackToTheLobby()
	{
		ToLobby();
		var id = Player.current.cache.userId;
		// A new game from the lobby goes to the license scene with the no-connection message and a
		// new user id.
		var shown = _game.Play("lobby/newGameButton", "frames 30");
		Assert.Equal("license", SceneManager.GetActiveScene().name);
		Assert.True(Shows(shown, "NewGameScreen.NoConnect"));
		Assert.NotEqual(id, Player.current.cache.userId);
		_game.Play("AlertPopup(Clone)/okButton", "frames 30");
		Assert.Equal("lobby", SceneManager.GetActiveScene().name);
		Assert.Empty(EngineHost.errors);
	}

	// The user's side of the new game's first battle: a tutorial message waits for a tap, an arrow for the move or
	// the attack it points at; on the user's other turns an enemy in reach is attacked, else the stack defends.
	void PlayStartBattle()
	{
		var scene = BattleScene.current;
		// The tutorial component holds the ghost and the close skeleton that the tutorial arrows
		// point at.
		var tutorial = scene.GetComponent<StartTutorial>();
		// At most 1000 rounds of decide-then-20-frames, ending once the end popup exists.
		for (int i = 0; i < 1000 && !UnityEngine.Object.FindObjectOfType<BattleEndPopup>(); i++)
		{
			var message = UnityEngine.Object.FindObjectsOfType<BattleTutorialMessage>().FirstOrDefault(m => m.isVisible);
			// Messages named TutorialMessageWait are dismissed by tapping them; nothing else
			// happens in that round.
			if (message && message.name.StartsWith("TutorialMessageWait"))
				_game.Run("tap " + message.name);
			else if (scene.processingPlayerInput && scene.currentPlayer == scene.userPlayer)
			{
				// With no message, the target is the first enemy on a tile marked Action. Message
				// Basics.4 points at tile (3,3), Basics.6 at the ghost, and any other message at
				// the close skeleton.
				var target = !message ? scene.cpuPlayer.aliveArmy.Select(s => s.tile).FirstOrDefault(t => scene.map[t.tileX, t.tileY].type == BattleTileType.Action)
					: message.text == BattleTutorialLogic.GetMessage("Tutorial.Basics.4") ? scene.field.GetTileAtIndex(3, 3)
					: message.text == BattleTutorialLogic.GetMessage("Tutorial.Basics.6") ? tutorial.ghost.stack.tile : tutorial.skeletonClose.stack.tile;
				// With no enemy in reach and no message, the stack defends.
				if (!target)
					_game.Run("tap BattleScene/UI/defenseButton");
				else
				{
					// A tap is a touch that begins, one frame, and then a touch that ends, at the
					// target's point on screen.
					var screen = Camera.main.WorldToScreenPoint(target.transform.position);
					EngineHost.Touch(1, TouchPhase.Began, screen);
					_game.Run("frames 1");
					EngineHost.Touch(1, TouchPhase.Ended, screen);
				}
			}
			_game.Run("frames 20");
		}
	}

	[Fact]
	public void J2_TheNewGamesFirstBattleTeachesItsTurnsThenTheChosenHerosComicsLeadToTheCity()
	{
		_game.Enter();
		// Seeded before the battle scene loads, so the tutorial battle plays the same way every
		// run.
		UnityEngine.Random.InitState(2);
		_game.Run("scene battle_start");
		PlayStartBattle();
		Assert.True(Player.current.variables.Bool("tutorial1"));
		Assert.True(BattleResult.win);
		var shown = _game.Play("frames 60", "BattleEndPopup(Clone)/OkButton", "frames 60");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		Assert.Contains("StartSquadPopup(Clone)", shown);
		_game.Play("StartSquadPopup(Clone)/Northern", "frames 10");
		Assert.Equal("comics_start", SceneManager.GetActiveScene().name);
		Assert.Equal(CreatureFaction.Northern, Player.current.faction);
		// The chat is tapped with 100 frames in between, at most 10 times, until the comics give
		// way to the city.
		for (int i = 0; i < 10 && SceneManager.GetActiveScene().name == "comics_start"; i++)
			_game.Play("frames 100", "Chat(Clone)");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		// Once the hero is chosen, the squad popup must not come back.
		Assert.DoesNotContain("StartSquadPopup", _game.Play("frames 60"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J3_LoggingInWithFacebookIsRefusedInTheLobby()
	{
		ToLobby();
		var shown = _game.Play("lobby/loginButton");
		Assert.Contains("Text \"" + RegisterProvider.GetText(RegisterType.Facebook) + "\"", shown);
		shown = _game.Play("SelectRegTypePopup(Clone)/Center/Provider(Clone)#2", "frames 10");
		Assert.True(Shows(shown, "LobbyScreen.Error.cant_login"));
		// The refused login leaves the player a guest of the Passive register type.
		Assert.Equal(RegisterType.Passive, Player.current.cache.registerType);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J3_AGuestLogsInAsTheSocialNetworksUserAndSeesItsNameAndGroupPages()
	{
		SignIn("100 Arthur male");
		ToLobby();
		var id = Player.current.cache.userId;
		SocialLogin();
		Assert.Equal(RegisterType.Facebook, Player.current.cache.registerType);
		// The user id stays the same, so the social login is tied to the existing guest rather
		// than a new account.
		Assert.Equal(id, Player.current.cache.userId);
		Assert.Contains("Name \"Arthur\"", _game.Play("main/TopBars/Settings", "SettingsPopup(Clone)/Social", "frames 10"));
		// Console output is captured to catch the OpenUrl line, and restored in finally even when
		// the tap throws.
		var console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try
		{
			_game.Play("SocialPopup(Clone)/BravelandGroup");
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("OpenUrl " + GameConfig.gameGroupUrl, log.ToString());
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J4_AGuestRegistersByEmailFromTheLobby()
	{
		ToLobby();
		_game.Play("lobby/loginButton", "SelectRegTypePopup(Clone)/Center/Provider(Clone)", "AuthenticateEmailPopup(Clone)/_registerButton");
		var popup = "RegisterEmailPopup(Clone)/";
		// The confirmation differs from the password, so the popup refuses before anything is
		// sent.
		var shown = _game.Play("type " + popup + "_nameInput Arthur", "type " + popup + "_emailInput arthur@example.com",
			"type " + popup + "_passwordInput secret1", "type " + popup + "_passwordConfirmationInput secret2", popup + "_registerButton");
		Assert.True(Shows(shown, "RegisterEmailPopup.PasswordsNotMatch"));
		// Correcting only the confirmation is enough for the register button to go through.
		shown = _game.Play("type " + popup + "_passwordConfirmationInput secret1", popup + "_registerButton", "frames 10");
		Assert.True(Shows(shown, "RegisterEmailPopup.RecoverConfirmationCode"));
		_game.Play("AlertPopup(Clone)/okButton", "frames 10");
		Assert.Equal(RegisterType.GamersChoice, Player.current.cache.registerType);
		Assert.Equal("Arthur", Player.current.cache.name);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J5_ARegisteredPlayerRecoversThePasswordAndLogsInByEmailIntoTheCityWithItsProgress()
	{
		_game.Enter();
		_game.ReachLevel(3);
		var gold = Player.current.gold;
		// Save returns a task, and frames run until it completes, so the server holds level 3
		// before the account is registered.
		var save = Player.current.Save();
		while (!save.IsCompleted)
			_game.Run("frames 1");
		_game.Play("frames 30", "main/TopBars/Settings", "SettingsPopup(Clone)/Social", "SocialPopup(Clone)/Register", "frames 10");
		Register("Morgana", "morgana@example.com", "secret1");
		var id = Player.current.cache.userId;
		var army = Player.current.unitsAvailable.Count;
		var popup = "AuthenticateEmailPopup(Clone)/";
		// The new game leaves a new guest in the lobby, which the assert below shows by its
		// changed id.
		_game.Play("lobby/newGameButton", "frames 30", "AlertPopup(Clone)/okButton", "frames 30");
		Assert.NotEqual(id, Player.current.cache.userId);
		_game.Play("lobby/loginButton", "SelectRegTypePopup(Clone)/Center/Provider(Clone)",
			"type " + popup + "_emailInput morgana@example.com", popup + "_forgotButton");
		var shown = _game.Play("RecoverEmailPasswordPopup(Clone)/_recoverButton", "frames 10");
		Assert.True(Shows(shown, "RecoverEmailPasswordPopup.PasswordRecoverEmail"));
		_game.Play("AlertPopup(Clone)/okButton", "frames 10");
		// A wrong password is refused with its own message, and the alert must be dismissed before
		// the next try.
		shown = _game.Play("type " + popup + "_passwordInput wrong", popup + "_loginButton", "frames 10");
		Assert.True(Shows(shown, "AuthenticateEmailPopup.WrongPassword"));
		_game.Play("AlertPopup(Clone)/okButton", "type " + popup + "_passwordInput secret1", popup + "_loginButton", "frames 30");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		Assert.Equal(id, Player.current.cache.userId);
		// Level, gold and army return as saved, not as the new guest had them.
		Assert.Equal(3, Player.current.level);
		Assert.Equal(gold, Player.current.gold);
		Assert.Equal(army, Player.current.unitsAvailable.Count);
		Assert.Empty(EngineHost.errors);
	}

	// A registered player's start after another device took the session, with a local save the server hasn't had:
	// the lobby's popup for credentials that no longer hold.
	string ToInvalidCredentials(string name)
	{
		_game.Enter();
		Register(name, name + "@example.com", "secret1");
		var id = Player.current.cache.userId;
		LogInElsewhere(name + "@example.com", "secret1");
		// The settings stay open so that the city doesn't save on its own (and fail) meanwhile.
		_game.Play("main/TopBars/Settings");
		// Logging an action gives the save something the server hasn't had before it is forced.
		Player.current.LogAction("city", new JObject());
		var save = Player.current.Save(true);
		while (!save.IsCompleted)
			_game.Run("frames 1");
		CloseGame();
		// The loader's start meets the ended session with the invalid-credentials popup.
		Assert.Contains("InvalidCredentialsPopup(Clone)", _game.Play("scene loader", "frames 60"));
		return id;
	}

	[Fact]
	public void J5_ChangePlayerAfterTheSessionEndedLogsInByEmailIntoTheCity()
	{
		var id = ToInvalidCredentials("Galahad");
		var popup = "AuthenticateEmailPopup(Clone)/";
		_game.Play("InvalidCredentialsPopup(Clone)/_changePlayerButton");
		// The address as a phone's keyboard leaves it, a space after it.
		_game.session.Type(popup + "_emailInput", "Galahad@example.com ");
		_game.Play("type " + popup + "_passwordInput secret1", popup + "_loginButton", "frames 30");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		Assert.Equal(id, Player.current.cache.userId);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J5_NewGameAfterTheSessionEndedMeetsTheLicenceAsANewGuest()
	{
		var id = ToInvalidCredentials("Bedivere");
		// The new game from the popup goes to the license scene with the no-connection message.
		Assert.True(Shows(_game.Play("InvalidCredentialsPopup(Clone)/_newGameButton", "frames 30"), "NewGameScreen.NoConnect"));
		Assert.Equal("license", SceneManager.GetActiveScene().name);
		Assert.NotEqual(id, Player.current.cache.userId);
		// After the alert, the lobby must not show the invalid-credentials popup again.
		Assert.DoesNotContain("InvalidCredentialsPopup", _game.Play("AlertPopup(Clone)/okButton", "frames 30"));
		Assert.Equal("lobby", SceneManager.GetActiveScene().name);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J6_ARegisteredPlayerChangesTheNicknameOnce()
	{
		_game.Enter();
		Register("Percival", "percival@example.com", "secret1");
		var popup = "ChangeNicknamePopup(Clone)/";
		// Change is tapped before any nickname is typed, which brings the enter-name alert.
		var shown = _game.Play("main/TopBars/Settings", "SettingsPopup(Clone)/Social", "SocialPopup(Clone)/ChangeNick", popup + "Change");
		Assert.True(Shows(shown, "ChangeNicknamePopup.EnterName"));
		shown = _game.Play("AlertPopup(Clone)/okButton", "type " + popup + "Nickname Lancelot", popup + "Change", "frames 10");
		Assert.True(Shows(shown, "ChangeNicknamePopup.Changed"));
		Assert.True(Player.current.variables.Bool("change_nickname"));
		shown = _game.Play("AlertPopup(Clone)/okButton", "SettingsPopup(Clone)/Social");
		// Once the variable is set, the social popup no longer offers the change.
		Assert.DoesNotContain("ChangeNick", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J7_TheCityOpensItsBuildingsByLevelAndSavesOnItsOwn()
	{
		_game.Enter();
		var shown = _game.Play("main/spellsStoneButton");
		// At the start level, the spells stone shows its button disabled with the
		// through-adventure message.
		Assert.Contains("spellsButton [button disabled]", shown);
		Assert.True(Shows(shown, "CityScreen.ThroughAdventure"));
		shown = _game.Play("AlertPopup(Clone)/okButton", "frames 10", "main/duelsButton");
		// The duels message is formatted with 6 before it is compared.
		Assert.True(Shows(shown, "CityScreen.Duels", 6));
		_game.Play("AlertPopup(Clone)/okButton", "frames 10");

		var saved = Player.current.lastTimeSaveUtc;
		Player.current.LogAction("city", new JObject());
		_game.Play("frames 30");
		// Within 30 frames of a logged action, the city saves by itself: nothing is left to save
		// and the save time has moved on.
		Assert.False(Player.current.shouldSave);
		Assert.True(Player.current.lastTimeSaveUtc > saved);

		_game.ReachLevel(5);
		// These tutorial variables are set so the reloaded city is judged at level 5 with those
		// tutorials done.
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial5" })
			Player.current.variables[tutorial] = true;
		shown = _game.Play("scene main", "frames 30");
		Assert.Contains("spellsButton [button]", shown);
		Assert.Contains("tavernButton [button]", shown);
		// At level 5, spells and tavern are open while tasks stays disabled.
		Assert.Contains("tasksButton [button disabled]", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J7_WhenAnotherDeviceEntersTheAccountTheCitySaysSoAndLogsOutToTheLobby()
	{
		_game.Enter();
		Register("Gawain", "gawain@example.com", "secret1");
		LogInElsewhere("gawain@example.com", "secret1");
		Player.current.LogAction("city", new JObject());
		// The logged action leads the city to the server within 30 frames, where it finds the
		// session taken.
		Assert.True(Shows(_game.Play("frames 30"), "LobbyScreen.AnotherDeviceEnter"));
		_game.Play("AlertPopup(Clone)/okButton", "frames 30");
		Assert.Equal("lobby", SceneManager.GetActiveScene().name);
		Assert.False(Player.current.isOnline);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J9_ALevelUpAtLevelEightHandsOverItsChest()
	{
		_game.Enter();
		_game.ReachLevel(7);
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial5", "initializeTask", "tutorial6", "tutorial_academy", "tutorial_orcs", "tutorial_undead" })
			Player.current.variables[tutorial] = true;
		// Adds exactly the XP level 7 needs without calling LevelUp, so the reloaded city raises
		// the level and shows its popup.
		Player.current.AddXP(Tables.Levels[7].XP - Player.current.xp);
		var shown = _game.Play("scene main", "frames 30");
		Assert.Equal(8, Player.current.level);
		Assert.Contains("Level \"8\"", shown);
		var gold = Player.current.gold;
		shown = _game.Play("LevelUpPopup(Clone)/Button", "frames 30");
		Assert.Contains("Shop2ChestResultPopup", shown);
		// The chest from the level-up popup raises the gold.
		Assert.True(Player.current.gold > gold);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J9_TheLevelUpToFiveAnnouncesTheSpellsAndTheLeadershipTheLevelAdds()
	{
		_game.Enter();
		_game.ReachLevel(4);
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial6", "tutorial_academy", "tutorial_orcs" })
			Player.current.variables[tutorial] = true;
		// Read before the level-up, so the announced leadership is the difference the level adds.
		var leadership = Player.current.GetAttributeValue(PlayerAttribute.LeadershipWarriors);
		Player.current.AddXP(Tables.Levels[4].XP - Player.current.xp);
		var shown = _game.Play("scene main", "frames 30");
		Assert.Contains("Level \"5\"", shown);
		Assert.True(Shows(shown, "LevelUp.Spells"));
		Assert.True(Shows(shown, "LevelUp.Leadership", Player.current.GetAttributeValue(PlayerAttribute.LeadershipWarriors) - leadership));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J42_ANewResolutionFromTheSettingsGoesThroughItsSceneBackToTheCityThatOffersToKeepIt()
	{
		_game.Enter();
		var popup = "SettingsDisplayPopup(Clone)/";
		// Right and then WindowMode select 1365×768 in a window before Apply.
		var shown = _game.Play("main/TopBars/Settings", "SettingsPopup(Clone)/Display", popup + "Right", popup + "WindowMode");
		Assert.Contains("Resolution \"1365×768\"", shown);
		shown = _game.Play(popup + "Apply", "frames 10");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		Assert.Equal(1365, UnityEngine.Screen.width);
		Assert.False(UnityEngine.Screen.fullScreen);
		// The new mode waits for confirmation after it comes back to the city.
		Assert.True(ChangeResolutionScreen.shouldConfirm);
		Assert.True(Shows(shown, "Screen.KeepDisplayMode"));

		// Declining restores 1280 wide in full screen and clears the pending confirmation.
		_game.Play("PromptPopup(Clone)/_noButton", "frames 10");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		Assert.Equal(1280, UnityEngine.Screen.width);
		Assert.True(UnityEngine.Screen.fullScreen);
		Assert.False(ChangeResolutionScreen.shouldConfirm);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J43_TheVolumesAndLanguagesAreSetFromTheSettings()
	{
		_game.Enter();
		var popup = "SettingsVolumePopup(Clone)/";
		// Two taps left on music and one on sound give 0.5 and 0.75.
		_game.Play("main/TopBars/Settings", "SettingsPopup(Clone)/Volume", popup + "Music/Left", popup + "Music/Left", popup + "Sound/Left");
		Assert.Equal(0.5f, PPSoundManager.current.musicVolumePersistent);
		Assert.Equal(0.75f, PPSoundManager.current.soundVolume);
		var shown = _game.Play(popup + "Close", "frames 10", "SettingsPopup(Clone)/Language");
		Assert.Contains("title \"English\"", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J44_TheSettingsShowLegalInformationCreditsAndHelp()
	{
		_game.Enter();
		Assert.Contains("LegalPopup(Clone)", _game.Play("main/TopBars/Settings", "SettingsPopup(Clone)/Legal", "LegalPopup(Clone)/_supportButton"));
		Assert.Contains("CreditsPopup(Clone)", _game.Play("LegalPopup(Clone)/_closeButton", "frames 10", "SettingsPopup(Clone)/Credits"));
		Assert.Contains("ReferencePopup(Clone)", _game.Play("CreditsPopup(Clone)/_closeButton", "frames 10", "SettingsPopup(Clone)/Help"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J46_TheEndingComicsPlayTheirFramesAndGoBackToTheCityThatEndsTheStory()
	{
		_game.Enter();
		// Set before the final comics, which must clear it once the city is back.
		Player.current.variables["endStory"] = true;
		var shown = _game.Play("scene comics_final", "frames 300");
		Assert.Contains("ChatMessageEmpty", shown);
		// Taps the chat with 100 frames after each tap, at most 10 times, while the final comics
		// stay open.
		for (int i = 0; i < 10 && SceneManager.GetActiveScene().name == "comics_final"; i++)
			_game.Play("Chat(Clone)", "frames 100");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		_game.Play("frames 30");
		Assert.False(Player.current.variables.Bool("endStory"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J8_TheCityMenInviteTheSignedInUsersFriendsWhoDontPlay()
	{
		SignIn("100 Arthur male", "101 Guinevere female", "102 Lancelot male");
		ToLobby();
		// Only the first friend has a game account, so the second one is the one left to invite.
		FriendPlays("101", "Guinevere");
		SocialLogin();
		_game.Play("frames 30");
		var men = CityScreen.current.invites.Select(b => b.GetComponent<CityMan>()).ToList();
		Assert.True(men[0].isActive);
		Assert.Equal("Lancelot", men[0].invName);
		// The second city man has no friend left to invite and stays inactive.
		Assert.False(men[1].isActive);
		Assert.Contains("BubbleVK(Clone)", _game.Play("main/Invites/Man1", "frames 10"));
		Assert.Contains("\"invites\":[\"102\"]", File.ReadAllText(SocialFile));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J17_TheDuelsFriendsAreTheSignedInUsersFriendsWhoPlay()
	{
		SignIn("100 Arthur male", "101 Guinevere female", "102 Lancelot male");
		ToLobby();
		FriendPlays("101", "Guinevere");
		SocialLogin();
		_game.ReachLevel(6);
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial5", "tutorial6", "tutorial_academy", "tutorial_orcs", "tutorial_undead" })
			Player.current.variables[tutorial] = true;
		// Only the single printed line holding "Names" is kept, so the checks below read the
		// friends list alone.
		var names = _game.Play("scene main", "frames 30", "main/duelsButton", "frames 120", "Duels2Popup(Clone)/Friends", "frames 60")
			.Split('\n').Single(line => line.Contains("Names"));
		Assert.Matches(@"\d\. Guinevere", names);
		// The signed-in user's own line is coloured with the player field colour, while the
		// non-playing friend is absent.
		Assert.Matches("<color=#" + CommonUI.current.playerFieldColor.ToHex() + @">\d\. Arthur", names);
		Assert.DoesNotContain("Lancelot", names);
		Assert.Contains("HeroProfilePopup(Clone)", _game.Play("DuelsFriendsPopup(Clone)/List/Player0", "frames 30"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J45_ADeveloperOpensTheToolsFromTheSettingsPicksAServerAndTurnsOnTheDevDuels()
	{
		_game.Enter();
		_game.Play("main/TopBars/Settings");
		// Before developer mode is enabled, five taps on Developer leave the city open.
		for (int i = 0; i < 5; i++)
			_game.Play("SettingsPopup(Clone)/Developer");
		Assert.Equal("main", SceneManager.GetActiveScene().name);

		PlayerPrefs.SetInt("Developer.Enabled", 1);
		// PlayerPrefs and these static settings outlive the test, so finally resets every one of
		// them, even after a failed assert.
		GameServerConfig.SetServerKeys(GameConfig.serverId);
		try
		{
			_game.Play("SettingsPopup(Clone)/Close", "frames 10", "main/TopBars/Settings");
			for (int i = 0; i < 5; i++)
				_game.Play("SettingsPopup(Clone)/Developer");
			var shown = _game.Play("frames 10");
			Assert.Equal("dev_tools", SceneManager.GetActiveScene().name);
			Assert.Contains("ServerLabel \"Server: <color=white>" + GameConfig.serverId + "</color>\"", shown);
			_game.Play("dev_tools/Servers/ServerButton(Clone)", "AlertPopup(Clone)/okButton");
			Assert.Equal(GameConfig.serverId, PlayerPrefs.GetString("Developer.ServerId"));
			_game.Play("dev_tools/DevPvp");
			Assert.True(DevToolsScreen.devPvpModeEnabled);
			// Reset removes the developer keys and sends the game to the lobby.
			_game.Play("dev_tools/Reset", "AlertPopup(Clone)/okButton", "frames 10");
			Assert.Equal("lobby", SceneManager.GetActiveScene().name);
			Assert.False(PlayerPrefs.HasKey("Developer.Enabled"));
			Assert.False(PlayerPrefs.HasKey("Developer.ServerId"));
		}
		finally
		{
			DevToolsScreen.devPvpModeEnabled = false;
			PlayerPrefs.DeleteKey("Developer.Enabled");
			GameServerConfig.SetServerKeys(null);
			GameConfig.SetServer(null);
		}
		Assert.Empty(EngineHost.errors);
	}
}
