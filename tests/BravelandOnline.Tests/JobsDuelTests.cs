using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The ranked duel of a lone player, from the city: nobody comes online, so the ladder's nearest player is fought offline.
public class JobsDuelTests : IDisposable
{
	readonly GameSession _game = new GameSession();

	public void Dispose()
	{
		_game.Dispose();
	}

	static T Done<T>(T request) where T : RemoteRequest
	{
		while (request.status == RemoteRequestStatus.Working)
			EngineHost.Frame();
		Assert.Equal(RemoteRequestStatus.Success, request.status);
		return request;
	}

	// A call of another player's client, under its own session (none for its login).
	static RemoteRequest Call(string session, string action, params string[] fields)
	{
		var form = new WWWForm();
		for (int i = 0; i < fields.Length; i += 2)
			form.AddField(fields[i], fields[i + 1]);
		var hosts = GameConfig.server.GetApiServers();
		var request = session == null ? new RemoteRequest(hosts, action, form) : new RemoteRequestSecure(session, hosts, action, form, false);
		Player.current.hostBehaviour.StartCoroutine(request);
		return Done(request);
	}

	// Frames, with time for the server's answers, until the screen shows what the player waits for.
	string Until(string shown)
	{
		var clock = Stopwatch.StartNew();
		string screen;
		while (!(screen = _game.Run("screen")).Contains(shown) && clock.Elapsed < TimeSpan.FromSeconds(20))
		{
			_game.Run("frames 5");
			Thread.Sleep(5);
		}
		return screen;
	}

	// The city at a level, the player registered by e-mail (the ladder takes no guests), its tutorials done.
	void EnterAt(int level)
	{
		_game.Enter();
		_game.ReachLevel(level);
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial5", "tutorial6", "tutorial_academy", "tutorial_orcs", "tutorial_undead" })
			Player.current.variables[tutorial] = true;
		Done(Remote.current.RegisterEmail("Lancelot", "lancelot@example.com", "secret1"));
		_game.Run("frames 10");
	}

	[Fact]
	public void J16_ALonePlayersDuelIsFoughtOfflineAgainstTheLaddersNearestPlayerAndItsRatingReported()
	{
		EnterAt(6);
		UnityEngine.Random.InitState(3);
		// Another player of the ladder who has brought an army to a duel before: its defence.
		var other = Call(null, "login").result.String("session");
		Call(other, "email.register", "name", "Mordred", "email", "mordred@example.com", "password", "secret2");
		Call(other, "duel.match", "mode", "0", "player", "{\"version\":27,\"faction\":\"Knights\",\"army\":[{\"id\":\"Peasant\",\"count\":2}]}");

		_game.Play(120, "main/duelsButton");
		Until("Rank \"1000\"");
		_game.Play(120, "Duels2Popup(Clone)/Battle", "DuelStartPopup(Clone)/startButton");
		Assert.NotNull(Object.FindObjectOfType<PvpMatchingPopup>());
		for (int i = 0; i < 30 && !BattleScene.current; i++)
			_game.Run("frames 100");
		Assert.Equal("battle_arena", SceneManager.GetActiveScene().name);
		var shown = _game.Play(120, "frames 60");
		Assert.Contains("duelEnemyName \"Mordred\"", shown);

		// No auto battle in a duel: the user's moves against the enemy's CPU.
		var scene = BattleScene.current;
		Assert.Equal(new[] { "Peasant" }, scene.cpuPlayer.totalArmy.Select(s => s.name));
		Assert.Contains("aiBattleButton [button disabled]", shown);
		for (int i = 0; i < 60 && !Object.FindObjectOfType<BattleEndPopup>(); i++)
		{
			for (int f = 0; f < 300 && !(scene.processingPlayerInput && scene.currentPlayer == scene.userPlayer) && !Object.FindObjectOfType<BattleEndPopup>(); f++)
				_game.Run("frames 1");
			if (!Object.FindObjectOfType<BattleEndPopup>())
				_game.Play(120, JobsMapTests.UserMove(scene));
		}
		shown = Until("Title \"" + Localization.GetMessage("BattleEnd.Victory") + "\"");
		Assert.Contains("BattleEndDuelPopup(Clone)", shown);
		Assert.Contains("Title \"" + Localization.GetMessage("BattleEnd.Victory") + "\"", shown);
		Assert.Equal(20, BattleResult.ratingDelta);
		Assert.Equal(1020, Player.current.cache.rating);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J19_TheOnlineArenaStartsWhenTheSquadKeepsThisStagesRuleAndWaitsForAnOnlineEnemy()
	{
		EnterAt(14);
		_game.Play(120, "main/duelsButton");
		Until("Rank \"1000\"");
		_game.Play(120, "Duels2Popup(Clone)/OnlineArena");
		var shown = Until("<color=#009000>");
		var count = Localization.GetMessage("OnlineArenaPopup.SquadTwo");
		Assert.Contains("<color=#009000>" + char.ToUpperInvariant(count[0]) + count.Substring(1) + " 1-2 ", shown);

		shown = _game.Play(120, "OnlineArenaPopup(Clone)/startButton");
		Assert.Contains("PvpMatchingPopup(Clone)", shown);
		Assert.DoesNotContain("OnlineArenaPopup.SquadForArena", shown);
		Assert.True(Player.current.onlineArenaBattle);
		Assert.Empty(EngineHost.errors);
	}
}
