/*
 * These tests play the duel and clan jobs through a GameSession, driving it with tap and frame
 * commands and checking the text dump of the screen and the player's fields. xUnit builds a new
 * instance for each test, so each test gets its own session and Dispose ends it. EnterAt brings
 * the player to the city at a level with its tutorials marked done, and can register an e-mail
 * account first. Until polls the screen while frames run and real time passes. Each test ends by
 * checking that the engine logged no errors.
 */
using System;
using System.Diagnostics;
using System.Threading;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using Xunit;

// The duels' and clans' jobs as a player does them, from the city.
public class JobsPvpTests : IDisposable
{
	/// <summary>
	/// One session for each test instance, ended in Dispose.
	/// </summary>
	readonly GameSession _game = new GameSession();

	public void Dispose()
	{
		_game.Dispose();
	}

	// The city at the duels' level, the player registered by e-mail (the ladder takes no guests) or not.
	void EnterAt(int level, bool registered)
	{
		_game.Enter();
		_game.ReachLevel(level);
		// The city's tutorials of these levels, done already.
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial5", "tutorial6", "tutorial_academy", "tutorial_orcs", "tutorial_undead" })
			Player.current.variables[tutorial] = true;
		// Registration runs as frames advance: the request is polled once a frame until it leaves
		// Working, and any status other than Success fails the test here.
		if (registered)
		{
			var request = Remote.current.RegisterEmail("Lancelot", "lancelot@example.com", "secret1");
			while (request.status == RemoteRequestStatus.Working)
				_game.Run("frames 1");
			Assert.Equal(RemoteRequestStatus.Success, request.status);
		}
		_game.Run("frames 10");
	}

	// Frames, with time for the duel socket's messages, until the screen shows what the player waits for.
	string Until(Func<string, bool> done)
	{
		var clock = Stopwatch.StartNew();
		string shown;
		// The condition is checked before each wait, so a screen that already matches returns with
		// no frames run. After 20 seconds the last screen is returned anyway, and the caller's
		// assertion reports the failure.
		while (!done(shown = _game.Run("screen")) && clock.Elapsed < TimeSpan.FromSeconds(20))
		{
			_game.Run("frames 5");
			// The loop is bounded by the stopwatch and not by a frame count, so real time has to
			// pass between batches.
			Thread.Sleep(5);
		}
		return shown;
	}

	[Fact]
	public void J16_ARegisteredPlayerSeesItsRankStartsADuelAndWaitsForAnEnemyTillItCancels()
	{
		EnterAt(6, true);
		var shown = _game.Play(120, "main/duelsButton");
		// A newly registered player starts at rank 1000 and is listed under the registered name.
		Assert.Contains("Rank \"1000\"", shown);
		Assert.Contains("<color=#0078FF>Lancelot</color>", shown);

		shown = _game.Play(120, "Duels2Popup(Clone)/Battle");
		// The Battle popup's count label reads 30/275, with the first number colored.
		Assert.Contains("countLabel \"<color=#ff9955>30</color>/275\"", shown);
		shown = _game.Play(120, "DuelStartPopup(Clone)/startButton");
		Assert.Contains("PvpMatchingPopup(Clone)", shown);
		Assert.DoesNotContain("DuelStartPopup(Clone)", shown);

		// The cancel has to go through the duel socket, so the test waits with Until rather than a
		// fixed number of frames. When the matching popup closes, the duels popup must be back.
		_game.Run("tap PvpMatchingPopup(Clone)/CancelButton");
		shown = Until(text => !text.Contains("PvpMatchingPopup(Clone)"));
		Assert.DoesNotContain("PvpMatchingPopup(Clone)", shown);
		Assert.Contains("Duels2Popup(Clone)", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J16_AGuestIsOfferedTheRegistrationInsteadOfTheDuels()
	{
		EnterAt(6, false);
		var shown = _game.Play(120, "main/duelsButton", "frames 120");
		// Literal backslash-n sequences in the dump become spaces before the localized message is
		// searched for.
		Assert.Contains("_messageLabel \"" + Localization.GetMessage("Duels2Popup.RegForDuels") + "\"", shown.Replace("\\n", " "));
		Assert.DoesNotContain("Duels2Popup(Clone)", shown);

		_game.Play(120, "PromptPopup(Clone)/_yesButton", "frames 120");
		// Saying yes to the registration prompt leaves the city for the lobby scene.
		Assert.Equal("lobby", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J18_TheMedalsOfWonDuelsOpenTheDuelChestWithItsGoldAndDiamonds()
	{
		EnterAt(6, true);
		var player = Player.current;
		int gold = player.gold, diamonds = player.diamonds;
		// Exactly the number of medals the chest needs is reported, so a single tap opens it.
		player.chestDuels.ReportMedals(player.cache.vars.medalsToUnlock);
		var shown = _game.Play(120, "main/duelsButton", "Duels2Popup(Clone)/Chest", "frames 120");
		Assert.Contains("Comment \"+500\"", shown);
		Assert.Equal(gold + 500, player.gold);
		Assert.InRange(player.diamonds - diamonds, 4, 6);
		// Opening the chest resets the medal total to zero.
		Assert.Equal(0, player.chestDuels.medalsTotal);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J23_APlayerCreatesAClanForItsGoldAndLeadsIt()
	{
		EnterAt(7, true);
		// Adding the difference sets gold to exactly 10000: with 2500 gold, 7500 is added. The
		// check below expects all of it spent on the clan.
		Player.current.AddGold(10000 - Player.current.gold);
		var create = "ClansPopupCreate(Clone)/";
		var shown = _game.Play(120, "scene main", "main/clansButton", "ClansPopupClans(Clone)/Create", "type " + create + "Name Camelot",
			create + "Create", "PromptPopup(Clone)/_yesButton");
		Assert.Contains("_messageLabel \"" + Localization.GetMessage("ClansPopupCreate.NewClanCreated") + "\"", shown);
		Assert.Equal(0, Player.current.gold);
		// A nonzero clan id shows that the player now belongs to the new clan.
		Assert.NotEqual(0, Player.current.cache.clans.id);

		shown = _game.Play(120, "AlertPopup(Clone)/okButton");
		Assert.Contains("Name \"Camelot\"", shown);
		Assert.Contains("Names \"<color=#1b8200ff>1. Lancelot</color>\"", shown);
		Assert.Contains(Localization.GetMessage("Common.Leader"), shown);
		Assert.Empty(EngineHost.errors);
	}
}
