using System;
using System.Diagnostics;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using Xunit;

// The game against its server stand-in: the server runs on a free port and the game's settings point at it.
static class GameWithServer
{
	public static GameServer.Server Start()
	{
		EngineHost.Reset(); // a world of its own: what earlier tests left running stays out
		var server = new GameServer.Server();
		server.Start();
		EngineHost.dataPath = TestData.Folder;
		File.WriteAllText(Path.Combine(EngineHost.dataPath, "GameConfig.json"),
			"{\"servers\":{\"main\":" + server.ClientSettings().ToJsonString() + "}}");
		GameConfig.Restart();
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
		while (request.status == RemoteRequestStatus.Working && clock.Elapsed < TimeSpan.FromSeconds(10))
		{
			EngineHost.Frame();
			Thread.Sleep(1);
		}
		return request;
	}
}

public class ServerTests : IDisposable
{
	readonly GameServer.Server _server = GameWithServer.Start();

	public void Dispose()
	{
		_server.Stop();
	}

	static T Done<T>(T request) where T : RemoteRequest
	{
		return GameWithServer.Done(request);
	}

	static void SignUp(string name)
	{
		Assert.Null(Done(Remote.current.Login(null)).error);
		Assert.Null(Done(Remote.current.RegisterEmail(name, name + "@example.org", "secret1")).error);
	}

	[Fact]
	public void GuestLoginIsContinuedAfterTheServerRestarts()
	{
		var login = Done(Remote.current.Login(null));
		var session = Remote.current.remoteSessionToken;
		_server.Stop();
		Assert.True(Done(Remote.current.ContinueGame(session)).error.CheckOffline());
		_server.Start(_server.Port);
		var continued = Done(Remote.current.ContinueGame(session));
		Assert.Null(continued.error);
		Assert.Equal(login.result.Int("userId"), continued.result.Int("userId"));
		Assert.Equal("not_authenticated", Done(Remote.current.ContinueGame(new string('0', 32))).error.code);
		Assert.False(Remote.current.isAuthenticated);
	}

	[Fact]
	public void ClanMessagePostedByOnePlayerIsReadByAnother()
	{
		Done(Remote.current.Login(null));
		Assert.Equal("not_registered", Done(Remote.current.CreateClan("Lions")).error.code);
		SignUp("Alice");
		Assert.Null(Done(Remote.current.CreateClan("Lions")).error);
		var clan = Player.current.cache.clans.id;
		Assert.Null(Done(Remote.current.PostClanMessage("Hello", 0)).error);
		SignUp("Bob");
		Assert.Null(Done(Remote.current.JoinClan(clan)).error);
		var messages = Done(Remote.current.GetClanMessages(0)).result.Array("messages");
		Assert.Equal(1, messages.Count);
		Assert.Equal("Hello", messages[0].String("body"));
		Assert.Equal("Alice", messages[0].String("author"));
		Assert.False(messages[0].Bool("isSelf"));
	}

	[Fact]
	public void TwoPlayersMatchedForADuelExchangeAMove()
	{
		SignUp("Alice");
		var alice = Match();
		Assert.Equal("registered", Receive(alice).String("c"));
		SignUp("Bob");
		var bob = Match();
		Assert.Equal("registered", Receive(bob).String("c"));
		var aliceSession = Receive(alice);
		var bobSession = Receive(bob);
		Assert.Equal("session", aliceSession.String("c"));
		Assert.Equal("Bob", aliceSession.Object("enemy").String("name"));
		Assert.Equal("Alice", bobSession.Object("enemy").String("name"));
		Assert.NotEqual(aliceSession.Bool("host"), bobSession.Bool("host"));
		Send(alice, new JObject { { "c", "ad" }, { "t", 7 } });
		Assert.Equal(7, Receive(bob).Int("t"));
	}

	static ClientWebSocket Match()
	{
		var match = Done(Remote.current.MatchDuel(DuelsMatchingMode.OnlineOnly, null, null, false, null, false, null, BossComplexity.Unknown)).result;
		var socket = new ClientWebSocket();
		socket.ConnectAsync(new Uri(match.String("endpoint")), CancellationToken.None).Wait();
		Send(socket, new JObject { { "c", "register" }, { "token", match.String("registration") } });
		return socket;
	}

	static void Send(ClientWebSocket socket, JObject message)
	{
		socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message.ToJson())), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
	}

	static JObject Receive(ClientWebSocket socket)
	{
		var buffer = new byte[65536];
		var received = socket.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(5000).Token).Result;
		return (JObject)JValue.FromJson(Encoding.UTF8.GetString(buffer, 0, received.Count));
	}
}
