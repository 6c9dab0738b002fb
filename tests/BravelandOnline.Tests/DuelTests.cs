using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using PPTech;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Online duels. The game's client is the player in this process, from the matching popup through the battle scene; the
// battle scene being one a process, its opponent is the second client as the socket peer: it matches over the server's
// api and speaks the duel protocol through the game's own WebSocketConnection.
public class DuelTests : IDisposable
{
	const string PeerArmy = "{\"version\":27,\"faction\":\"Knights\",\"army\":[{\"id\":\"Peasant\",\"count\":2}]}";

	readonly GameServer.Server _server = GameWithServer.Start();
	readonly string _peerSession;

	public DuelTests()
	{
		EngineHost.RegisterScene("battle_arena", () => Object.Instantiate(Resources.Load<GameObject>("Battle/BattleScene")));
		_peerSession = Done(Remote.current.Login(null)).result.String("session");
		var login = Done(Remote.current.Login(null));
		Run(Player.current.Login(null, login));
		DevToolsScreen.devPvpModeEnabled = true; // the player's side plays by the AI, so its decisions come on their own
	}

	public void Dispose()
	{
		DevToolsScreen.devPvpModeEnabled = false;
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
		while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(seconds))
		{
			EngineHost.Frame();
			Thread.Sleep(1);
		}
		return condition();
	}

	// The peer: matched through duel.match with its own session and army, then registered on the socket.
	WebSocketConnection Peer()
	{
		var form = new WWWForm();
		form.AddField("mode", (int)DuelsMatchingMode.OnlineOnly);
		form.AddField("player", PeerArmy);
		var match = new RemoteRequestSecure(_peerSession, GameConfig.server.GetApiServers(), "duel.match", form, false);
		Player.current.hostBehaviour.StartCoroutine(match);
		Done(match);
		var peer = new WebSocketConnection(match.result.String("endpoint"));
		Assert.Equal(WebSocketEventType.Open, Next(peer.Connect()).type);
		peer.Send(new JObject { { "c", "register" }, { "token", match.result.String("registration") } }, 0);
		Assert.Equal("registered", Next(peer).jsonValue.String("c"));
		return peer;
	}

	static WebSocketEvent Next(WebSocketConnection connection)
	{
		WebSocketEvent e = default(WebSocketEvent);
		Assert.True(Until(() => connection.GetEvent(out e)));
		return e;
	}

	static PvpMatchingPopup Match()
	{
		var popup = PvpMatchingPopup.Create(new DuelsMatching(false));
		EngineHost.Frames(5);
		return popup;
	}

	// Matched with the peer, in the battle once it has begun.
	BattleScene Duel(out WebSocketConnection peer)
	{
		Match();
		peer = Peer();
		var session = Next(peer).jsonValue;
		Assert.Equal("session", session.String("c"));
		Assert.Equal(1, session.Int("index"));
		Assert.Equal("Peasant", session.Object("enemy").Array("army")[0].String("id"));
		Assert.True(Until(() => BattleScene.current && BattleScene.current.currentRound > 0));
		return BattleScene.current;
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
		Assert.Equal(2, remote.totalArmy.Single().count);

		// The peer defends on each of its turns; the player's decisions come to it as "ad".
		int received = 0, sentAt = -1;
		string last = null;
		WebSocketEvent e;
		while (Until(() => scene.isFinished || scene.currentPlayer == remote && scene.actionNumber != sentAt || peer.GetEvent(out e)))
		{
			while (peer.GetEvent(out e))
			{
				last = e.jsonValue.String("c");
				received += last == "ad" ? 1 : 0;
			}
			if (scene.isFinished)
				break;
			if (scene.currentPlayer != remote || scene.actionNumber == sentAt)
				continue;
			var stack = scene.currentStack;
			sentAt = scene.actionNumber;
			peer.Send(new JObject { { "c", "ad" }, { "type", "Defend" } }, 0);
			Assert.True(Until(() => scene.actionNumber != sentAt));
			Assert.True(stack.hasEffects);
		}

		Assert.True(received > 0);
		Assert.NotEqual(-1, sentAt);
		Assert.True(BattleResult.win);
		Assert.True(Until(() => BattleResult.ratingDelta.HasValue));
		Assert.Equal(20, BattleResult.ratingDelta);
		Assert.Null(Player.current.pendingDuel);
		Assert.True(Until(() => peer.GetEvent(out e) && (last = e.jsonValue.String("c")) == "end" || last == "end"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void APeerThatLeavesIsPlayedOnByTheAiAndTheDuelIsReportedToTheServer()
	{
		WebSocketConnection peer;
		var scene = Duel(out peer);
		peer.Dispose();

		Assert.True(Until(() => scene.isFinished, 60));
		var config = (PvpBattleConfiguration)scene.configuration;
		Assert.Equal(PvpBattleOfflineMode.RemoteDisconnect, config.offlineModes);
		Assert.NotNull(Object.FindObjectOfType<AlertPopup>());
		Assert.True(BattleResult.win);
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

		Assert.True(Until(() => scene.isFinished, 60));
		Assert.Equal(PvpBattleOfflineMode.RemoteSurrender, ((PvpBattleConfiguration)scene.configuration).offlineModes);
		Assert.True(remote.totalArmy.All(s => s.isDead));
		Assert.True(BattleResult.win);
	}

	[Fact]
	public void ALoneClientWaitsUntilItCancelsAndIsNotMatchedAfterwards()
	{
		var popup = Match();
		EngineHost.Frames(300);
		Assert.True(popup);
		var cancel = popup.GetComponentsInChildren<PPSpriteButton>(true).Single();
		cancel.Tap(cancel);
		Assert.True(Until(() => !popup));

		var peer = Peer();
		EngineHost.Frames(60);
		WebSocketEvent e;
		Assert.False(peer.GetEvent(out e));
		peer.Dispose();
	}
}
