using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using PPTech;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The game against its server stand-in: the server runs on a free port and the game's settings point at it.
static class GameWithServer
{
	public static GameServer.Server Start()
	{
		EngineHost.Reset(); // a world of its own: what earlier tests left running stays out
		var server = new GameServer.Server();
		server.Start();
		// The config file is written into the data folder before GameConfig.Restart, so the
		// restarted config reads this server.
		EngineHost.dataPath = TestData.Folder;
		File.WriteAllText(Path.Combine(EngineHost.dataPath, "GameConfig.json"),
			"{\"servers\":{\"main\":" + server.ClientSettings().ToJsonString() + "}}");
		GameConfig.Restart();
		// Logging out deletes the cached player and then ends the remote session, so the next
		// login starts a new guest.
		var logout = Player.current.Logout(RemoveMode.SaveCacheDelete);
		while (logout.MoveNext())
			EngineHost.Frame();
		Remote.current.Logout();
		return server;
	}

	// Waits for the request as a caller of Remote does, a frame at a time.
	public static T Done<T>(T request) where T : RemoteRequest
	{
		var clock = Stopwatch.StartNew();
		// After 10 seconds the request is returned still Working, and the caller's asserts on its
		// result fail. Each frame sleeps 1 ms to give the server time to answer.
		while (request.status == RemoteRequestStatus.Working && clock.Elapsed < TimeSpan.FromSeconds(10))
		{
			EngineHost.Frame();
			Thread.Sleep(1);
		}
		return request;
	}
}

// Online duels. The game's client is the player in this process, from the matching popup through the battle scene; the
// battle scene being one a process, its opponent is the second client as the socket peer: it matches over the server's
// api and speaks the duel protocol through the game's own WebSocketConnection.
public class DuelTests : IDisposable
{
	/// <summary>
	/// The peer's 20 peasants and 5 archers; the counts asserted later (20, 5, and count &lt; 20)
	/// come from here.
	/// </summary>
	const string PeerArmy = "{\"version\":27,\"faction\":\"Knights\",\"army\":[{\"id\":\"Peasant\",\"count\":20},{\"id\":\"Archer\",\"count\":5}]}";

	readonly GameServer.Server _server;
	readonly string _peerSession;

	public DuelTests()
	{
		_server = GameWithServer.Start();
		EngineHost.RegisterScene("main", () => new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>());
		UnityEngine.SceneManagement.SceneManager.LoadScene("main"); // the city, with its camera, opens the duels
		EngineHost.RegisterScene("battle_arena", () => Object.Instantiate(Resources.Load<GameObject>("Battle/BattleScene")));
		// Two guest logins. The first one's session belongs only to the peer. The second one is
		// the player's and is the last one Remote holds.
		_peerSession = Done(Remote.current.Login(null)).result.String("session");
		var login = Done(Remote.current.Login(null));
		Run(Player.current.Login(null, login));
		DevToolsScreen.devPvpModeEnabled = true; // the player's side plays by the AI, so its decisions come on their own
		EngineHost.Frames(2);
	}

	public void Dispose()
	{
		DevToolsScreen.devPvpModeEnabled = false;
		UnityEngine.SceneManagement.SceneManager.LoadScene("main"); // the battle and its socket end with their scene
		EngineHost.Frames(2);
		// The server stops last, after the scene change has closed the battle's socket.
		_server.Stop();
	}

	static T Done<T>(T request) where T : RemoteRequest
	{
		return GameWithServer.Done(request);
	}

	static void Run(System.Collections.IEnumerator e)
	{
		while (e.MoveNext())
			EngineHost.Frame();
	}

	// Frames (with the sockets given time) until the condition holds.
	static bool Until(Func<bool> condition, int seconds = 20)
	{
		var clock = Stopwatch.StartNew();
		// The condition is checked before any frame, so one that already holds returns at once. A
		// timeout gives false rather than throwing.
		while (!condition())
		{
			if (clock.Elapsed > TimeSpan.FromSeconds(seconds))
				return false;
			EngineHost.Frame();
			Thread.Sleep(1);
		}
		return true;
	}

	// The peer: matched through duel.match with its own session and army, then registered on the socket.
	WebSocketConnection Peer()
	{
		var form = new WWWForm();
		form.AddField("mode", (int)DuelsMatchingMode.OnlineOnly);
		form.AddField("player", PeerArmy);
		// Made with the peer's session rather than the player's. It runs as a coroutine on the
		// player's host, so the frames in Done drive it.
		var match = new RemoteRequestSecure(_peerSession, GameConfig.server.GetApiServers(), "duel.match", form, false);
		Player.current.hostBehaviour.StartCoroutine(match);
		Done(match);
		var peer = new WebSocketConnection(match.result.String("endpoint"));
		Assert.Equal(WebSocketEventType.Open, Next(peer.Connect()).type);
		// The registration token from duel.match ties this socket to the peer's match.
		peer.Send(new JObject { { "c", "register" }, { "token", match.result.String("registration") } }, 0);
		Assert.Equal("registered", Next(peer).jsonValue.String("c"));
		return peer;
	}

	static WebSocketEvent Next(WebSocketConnection connection)
	{
		WebSocketEvent e = default(WebSocketEvent);
		// No event within 20 seconds fails the test.
		Assert.True(Until(() => connection.GetEvent(out e)));
		return e;
	}

	// The matching popup as the duels popup opens it, once its client waits for an enemy on the socket.
	static PvpMatchingPopup Match()
	{
		var matching = new DuelsMatching(false);
		var popup = PvpMatchingPopup.Create(matching);
		Assert.True(Until(() => matching.State == DuelsMatchingState.Waiting));
		return popup;
	}

	// Matched with the peer, in the battle once it has begun.
	BattleScene Duel(out WebSocketConnection peer)
	{
		// The player is already waiting on the socket before the peer asks duel.match.
		Match();
		peer = Peer();
		var session = Next(peer).jsonValue;
		Assert.Equal("session", session.String("c"));
		// The peer is index 1 in the session, so the player's side sees it as the right-hand
		// player.
		Assert.Equal(1, session.Int("index"));
		Assert.Equal("Peasant", session.Object("enemy").Array("army")[0].String("id"));
		Assert.True(Until(() => BattleScene.current && BattleScene.current.currentRound > 0));
		return BattleScene.current;
	}

	// The battle has ended (its end popup comes once the result is configured).
	static bool Over()
	{
		return BattleResult.winMode != BattleWinMode.None;
	}

	static PvpRemoteBattlePlayer RemoteOf(BattleScene scene)
	{
		return scene.players.OfType<PvpRemoteBattlePlayer>().Single();
	}

	[Fact]
	public void TwoClientsMatchedPlayADuelWhoseMovesGoBothWaysToItsEnd()
	{
		WebSocketConnection peer;
		var scene = Duel(out peer);
		var remote = RemoteOf(scene);
		Assert.Equal(PlayerLocation.Right, remote.location);
		Assert.Equal(new[] { 20, 5 }, remote.totalArmy.Select(s => s.count));

		// The peer defends on each of its turns; the player's decisions come to it as "ad".
		var heard = new System.Collections.Generic.List<string>();
		int sentAt = -1;
		// Hear drains the peer's events and always returns true. The loop waits for the remote
		// side's turn with a new action number, so only one Defend is sent per action. It ends
		// when the battle is over or the wait times out.
		while (Until(() => Hear(peer, heard) && (Over() || scene.currentPlayer == remote && scene.actionNumber != sentAt)) && !Over())
		{
			var stack = scene.currentStack;
			sentAt = scene.actionNumber;
			peer.Send(new JObject { { "c", "ad" }, { "type", "Defend" } }, 0);
			Assert.True(Until(() => scene.actionNumber != sentAt));
			// A Defend that arrived leaves an effect on the stack that took it.
			Assert.True(stack.hasEffects);
		}

		Assert.Contains("ad", heard);
		Assert.NotEqual(-1, sentAt);
		Assert.True(BattleResult.win);
		Assert.True(Until(() => Object.FindObjectOfType<BattleEndPopup>()));
		// A won duel gives a rating change of 20.
		Assert.Equal(20, BattleResult.ratingDelta);
		Assert.Null(Player.current.pendingDuel);
		Assert.True(Until(() => Hear(peer, heard) && heard.Contains("end")));
		Assert.True(EngineHost.errors.Count == 0, string.Join("\n", EngineHost.errors));
	}

	// What the peer heard so far, by kind.
	static bool Hear(WebSocketConnection peer, System.Collections.Generic.List<string> heard)
	{
		WebSocketEvent e;
		while (peer.GetEvent(out e))
			heard.Add(e.jsonValue.String("c"));
		// It returns true so it can stand inside Until's condition.
		return true;
	}

	[Fact]
	public void AUsersTapInTheOnlineBattleGoesToThePeerAsItsDecisionAndBothClientsRollItAlike()
	{
		DevToolsScreen.devPvpModeEnabled = false; // the user decides by taps, as on each of two clients
		WebSocketConnection peer;
		var scene = Duel(out peer);
		var remote = RemoteOf(scene);
		int sentAt = -1;
		// The peer defends every remote turn, until the player's own stack waits for input.
		while (Until(() => scene.processingPlayerInput && scene.actionNumber != sentAt) && scene.currentPlayer == remote)
		{
			sentAt = scene.actionNumber;
			peer.Send(new JObject { { "c", "ad" }, { "type", "Defend" } }, 0);
		}
		var archer = scene.currentStack;
		Assert.Equal("Archer", archer.name);
		var target = remote.aliveArmy.First(s => s.name == "Peasant");

		// The user's tap on the peer's peasants, where the screen shows them.
		var at = (Vector2)scene.touchLayer.camera.WorldToScreenPoint(target.tile.transform.position);
		EngineHost.Touch(1, TouchPhase.Began, at);
		EngineHost.Frame();
		EngineHost.Touch(1, TouchPhase.Ended, at);
		WebSocketEvent e = default(WebSocketEvent);
		// Other events are skipped until the decision arrives.
		Assert.True(Until(() => peer.GetEvent(out e) && e.jsonValue.String("c") == "ad"));
		Assert.Equal("DefaultAction", e.jsonValue.String("type"));
		Assert.Equal(target.tile.tileX, e.jsonValue.Int("x"));
		Assert.True(Until(() => target.count < 20));

		// The peer's client rolls this shot as this client rolls the same shot of the peer's archers.
		var peerArcher = remote.aliveArmy.First(s => s.name == "Archer");
		var peasant = scene.userPlayer.aliveArmy.First(s => s.name == "Peasant");
		Assert.Equal(Critical(archer, target), Critical(peerArcher, peasant));
	}

	static int Critical(CreatureStack attacker, CreatureStack target)
	{
		var action = attacker.creature.defaultAction;
		return CreatureStack.CalculateDamageDataWithEffects(target, attacker, attacker.count, action, action.GetDamageInput(target.tile)).criticalPercent;
	}

	[Fact]
	public void APeerThatLeavesIsPlayedOnByTheAiAndTheDuelIsReportedToTheServer()
	{
		WebSocketConnection peer;
		var scene = Duel(out peer);
		// Disposing closes the socket with no surrender code, so the game treats it as a
		// disconnect.
		peer.Dispose();

		Assert.True(Until(() => Over(), 60));
		var config = (PvpBattleConfiguration)scene.configuration;
		Assert.Equal(PvpBattleOfflineMode.RemoteDisconnect, config.offlineModes);
		Assert.NotNull(Object.FindObjectOfType<AlertPopup>());
		Assert.True(BattleResult.win);
		// The rating change arrives later, from the server's answer to the report.
		Assert.True(Until(() => BattleResult.ratingDelta.HasValue));
		Assert.Equal(20, BattleResult.ratingDelta);
		Assert.Null(Player.current.pendingDuel);
	}

	[Fact]
	public void APeerThatSurrendersLosesItsStacksOnItsTurn()
	{
		WebSocketConnection peer;
		var scene = Duel(out peer);
		var remote = RemoteOf(scene);
		peer.Disconnect(PvpBattleConfiguration.SurrenderCode, "Surrender");

		Assert.True(Until(() => Over(), 60));
		Assert.Equal(PvpBattleOfflineMode.RemoteSurrender, ((PvpBattleConfiguration)scene.configuration).offlineModes);
		Assert.True(remote.totalArmy.All(s => s.isDead));
		Assert.True(BattleResult.win);
	}
}
