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

	/// <summary>
	/// Frames the engine until the request leaves Working, then fails the test unless it succeeded.
	/// It returns the request so the caller can read its result.
	/// </summary>
	static T Done<T>(T request) where T : RemoteRequest
	{
		while (request.status == RemoteRequestStatus.Working)
			EngineHost.Frame();
		Assert.Equal(RemoteRequestStatus.Success, request.status);
		return request;
	}

	// Frames, with time for the server's answers, until the screen shows what the player waits for.
	string Until(string shown)
	{
		var clock = Stopwatch.StartNew();
		string screen;
		// Gives up after 20 seconds of wall time and returns the last screen whether or not it
		// shows the text, so callers that need the text assert on what comes back.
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
		// The flags are set on the player directly rather than played through.
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial5", "tutorial6", "tutorial_academy", "tutorial_orcs", "tutorial_undead" })
			Player.current.variables[tutorial] = true;
		Done(Remote.current.RegisterEmail("Lancelot", "lancelot@example.com", "secret1"));
		_game.Run("frames 10");
	}

	[Fact]
	public void J16_ALonePlayersDuelIsFoughtOfflineAgainstTheLaddersNearestPlayerAndItsRatingReported()
	{
		EnterAt(6);
		// A fixed seed, so the offline battle's random draws repeat from run to run.
		UnityEngine.Random.InitState(3);
		// Another player of the ladder who has brought an army to a duel before: its defence.
		var other = _game.Registered("Mordred");
		// This one stack of 2 Peasants is the whole army the CPU brings below.
		_game.Ask(other, "duel.match", "mode", "0", "player", "{\"version\":27,\"faction\":\"Knights\",\"army\":[{\"id\":\"Peasant\",\"count\":2}]}");

		_game.Play(120, "main/duelsButton");
		// 1000 is the rating the player starts the ladder with; the win's +20 makes it 1020 at the
		// end.
		Until("Rank \"1000\"");
		_game.Play(120, "Duels2Popup(Clone)/Battle", "DuelStartPopup(Clone)/startButton");
		Assert.NotNull(Object.FindObjectOfType<PvpMatchingPopup>());
		// Up to 30 × 100 frames for matching to find nobody online and load the arena offline.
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
			// Up to 300 single frames until the user's turn takes input or the battle ends; the
			// outer loop bounds the fight to 60 moves.
			for (int f = 0; f < 300 && !(scene.processingPlayerInput && scene.currentPlayer == scene.userPlayer) && !Object.FindObjectOfType<BattleEndPopup>(); f++)
				_game.Run("frames 1");
			if (!Object.FindObjectOfType<BattleEndPopup>())
				_game.Play(120, JobsMapTests.UserMove(scene));
		}
		shown = Until("Title \"" + Localization.GetMessage("BattleEnd.Victory") + "\"");
		Assert.Contains("BattleEndDuelPopup(Clone)", shown);
		Assert.Contains("Title \"" + Localization.GetMessage("BattleEnd.Victory") + "\"", shown);
		// 1000 + 20 = 1020.
		Assert.Equal(20, BattleResult.ratingDelta);
		Assert.Equal(1020, Player.current.cache.rating);
		Assert.Empty(EngineHost.errors);
	}

	// Another player's game matched on the server's socket through the game's own connection: its session's message.
	JValue Peer(string session, out WebSocketConnection peer, params string[] match)
	{
		// The same one-stack army is added to whatever match arguments the caller gives. The reply
		// carries the socket's endpoint and a registration token.
		var reply = _game.Ask(session, "duel.match", match.Concat(new[] { "player", "{\"version\":27,\"faction\":\"Knights\",\"army\":[{\"id\":\"Peasant\",\"count\":2}]}" }).ToArray());
		peer = new WebSocketConnection((string)reply["endpoint"]);
		peer.Connect();
		// The registration token goes first. The server's "session" message is awaited before the
		// peer takes part.
		peer.Send(new JObject { { "c", "register" }, { "token", (string)reply["registration"] } }, 0);
		WebSocketEvent e = default(WebSocketEvent);
		var clock = Stopwatch.StartNew();
		// If no session message comes within 20 seconds, the value of the last event read is
		// returned. The callers here don't use it.
		while (!(peer.GetEvent(out e) && e.type == WebSocketEventType.Message && e.jsonValue.String("c") == "session") && clock.Elapsed < TimeSpan.FromSeconds(20))
		{
			EngineHost.Frame();
			Thread.Sleep(1);
		}
		return e.jsonValue;
	}

	// The player at the clans' level leading a clan of its own, which Gawain, another player, joins: Gawain's session.
	string ClanWithGawain()
	{
		EnterAt(8);
		var clan = Done(Remote.current.CreateClan("Camelot")).result.Int("id");
		var gawain = _game.Registered("Gawain");
		_game.Ask(gawain, "clan.join", "id", clan.ToString());
		return gawain;
	}

	// The online arena from the duels of the city, at its level, once the server's answer shows its rules.
	string OpenTheArena()
	{
		EnterAt(14);
		_game.Play(120, "main/duelsButton");
		Until("Rank \"1000\"");
		_game.Play(120, "Duels2Popup(Clone)/OnlineArena");
		// The green colour marks the arena's rules in the server's answer. J19 asserts on the
		// screen this returns.
		return Until("<color=#009000>");
	}

	// Frames with time for the player's game to wait on the server's socket before another comes.
	void WaitOnTheSocket()
	{
		// At least 20 × 50 ms of wall time, with 5 frames between sleeps.
		for (int i = 0; i < 20; i++)
		{
			_game.Run("frames 5");
			Thread.Sleep(50);
		}
	}

	// The battle's end popup closed by its OK once it has come in, the city loaded again.
	void BackToTheCity(string popup)
	{
		_game.Play(120, "frames 120", popup + "(Clone)/OkButton");
		// Up to 100 × 10 frames for the main scene to load, then 100 more so the city settles
		// before the next tap.
		for (int i = 0; i < 100 && SceneManager.GetActiveScene().name != "main"; i++)
			_game.Run("frames 10");
		_game.Run("frames 100");
	}

	// The user's move as JobsMapTests.UserMove picks it, its target named as the screen names it among the stacks of
	// its name (the dead stay).
	static string Move(BattleScene scene)
	{
		var move = JobsMapTests.UserMove(scene);
		var target = scene.cpuPlayer.aliveArmy.First().transform;
		// The stack's 1-based place among the active siblings of its name. The screen path adds
		// "#k" only from the second on, so the third active Skeleton is "#3" and the first has no
		// suffix.
		var n = target.parent.Cast<Transform>().Where(t => t.name == target.name && t.gameObject.activeSelf).ToList().IndexOf(target);
		// Only a move that taps the target gets the suffix; a step or a defence is left as it is.
		return n > 0 && move.EndsWith("/" + target.name) ? move + "#" + (n + 1) : move;
	}

	void UntilTheBattleBegins()
	{
		// A round above 0 counts as the battle begun. The wait is bounded at 100 × (20 frames + 50
		// ms).
		for (int i = 0; i < 100 && !(BattleScene.current && BattleScene.current.currentRound > 0); i++)
		{
			_game.Run("frames 20");
			Thread.Sleep(50);
		}
	}

	// The peer's game retreats once the battle has begun, as its exit button does: it closes the socket with the
	// surrender code. The player is told; the peer's stacks then fall on their turns.
	void PeerRetreats(WebSocketConnection peer)
	{
		UntilTheBattleBegins();
		peer.Disconnect(PvpBattleConfiguration.SurrenderCode, "Surrender");
		var told = "_messageLabel \"" + Localization.GetMessage("PvpRemoteBattlePlayer.EnemySurrendered") + "\"";
		Assert.Contains(told, Until(told));
		// The alert is closed so the taps that follow reach the battle.
		_game.Play(30, "AlertPopup(Clone)/okButton");
	}

	// The user's moves (the peer's game defending on each of its turns) till the battle's end popup.
	void FightToTheEnd(WebSocketConnection peer)
	{
		UntilTheBattleBegins();
		var scene = BattleScene.current;
		for (int i = 0; i < 300 && !Object.FindObjectOfType<BattleEndPopup>(); i++)
		{
			WebSocketEvent e;
			// The peer's incoming messages are read and dropped; only its answer on its own turns
			// matters here.
			while (peer.GetEvent(out e))
			{
			}
			if (scene.processingPlayerInput && scene.currentPlayer == scene.userPlayer)
				_game.Play(30, Move(scene));
			else if (scene.currentPlayer is PvpRemoteBattlePlayer && scene.processingPlayerInput)
			{
				// The action number is kept so the wait ends once the peer's Defend has been
				// applied, or after 300 frames.
				var at = scene.actionNumber;
				peer.Send(new JObject { { "c", "ad" }, { "type", "Defend" } }, 0);
				for (int f = 0; f < 300 && scene.actionNumber == at; f++)
				{
					_game.Run("frames 1");
					Thread.Sleep(1);
				}
			}
			else
			{
				_game.Run("frames 5");
				Thread.Sleep(2);
			}
		}
	}

	[Fact]
	public void J17_TheLadderLeavesOutNamelessGuestsAndAnotherPlayersProfileShowsItsXpAndItsArmy()
	{
		EnterAt(6);
		// A login with no session makes a nameless guest, which the ladder below must leave out.
		_game.Ask(null, "login");
		var other = _game.Registered("Mordred");
		// Level 8 with 1900 xp is shown in the profile as "1900/2500".
		_game.Ask(other, "save", "save", "{\"level\":8}", "extra", "{\"level\":8,\"xp\":1900}");
		_game.Ask(other, "duel.match", "mode", "0", "player", "{\"version\":27,\"faction\":\"Knights\",\"army\":[{\"id\":\"Peasant\",\"count\":2}]}");

		var shown = _game.Play(120, "main/duelsButton", "Duels2Popup(Clone)/Top");
		// Only two names: the player's own line in green first, then Mordred, and no guest.
		Assert.Contains("Names \"<color=#1B8200>1. Lancelot</color>\\n2. Mordred\\n\"", shown);
		shown = _game.Play(120, "DuelsTopPopup(Clone)/List/Player1");
		Assert.Contains("XP \"1900/2500\"", shown);
		shown = _game.Play(120, "HeroProfilePopup(Clone)/Army");
		Assert.Contains("ArmyProfilePopup(Clone)", shown);
		Assert.Contains("Count \"2\"", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J19_AnArenaBattleWonByTheEnemysRetreatRaisesThePrestigeThatUnlocksTheStagesReward()
	{
		var count = Localization.GetMessage("OnlineArenaPopup.SquadTwo");
		// The localized squad count is matched with its first letter made upper case, as the rules
		// line starts with it.
		Assert.Contains("<color=#009000>" + char.ToUpperInvariant(count[0]) + count.Substring(1) + " 1-2 ", OpenTheArena());
		_game.Play(120, "OnlineArenaPopup(Clone)/startButton");
		Assert.True(Player.current.onlineArenaBattle);
		WaitOnTheSocket();
		WebSocketConnection peer;
		// The arena's event id ties the peer's match to the player's waiting one.
		Peer(_game.Registered("Mordred"), out peer, "mode", "0", "eventId", Player.current.onlineArenaId.ToString());
		PeerRetreats(peer);
		// After the retreat the battle still runs until the peer's stacks fall on their turns.
		FightToTheEnd(peer);
		var shown = Until("Title \"" + Localization.GetMessage("BattleEnd.Victory") + "\"");
		Assert.Contains("Prestige\n    Text \"100\"", shown);
		peer.Dispose();

		// The first stage's reward is the player's now.
		BackToTheCity("BattleEndDuelPopup");
		_game.Play(120, "main/duelsButton");
		// The ladder's 1000 plus this win's 20.
		Until("Rank \"1020\"");
		_game.Play(120, "Duels2Popup(Clone)/OnlineArena");
		Until("<color=#009000>");
		shown = _game.Play(120, "OnlineArenaPopup(Clone)/rewardButton");
		Assert.Contains("Shop2ChestResultPopup(Clone)\n  Title \"" + Localization.GetMessage("Shop2ChestResultPopup.Title0") + "\"", shown);
		Assert.Equal(1, Player.current.chestToCollect);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J20_ACancelledChallengeLeavesTheChatItsAuthorCantTakeItUpAndAMemberWhoRetreatsLosesItAsTheChatTells()
	{
		var gawain = ClanWithGawain();
		var chat = "ClansPopupChat(Clone)/";
		_game.Play(120, "scene main", "main/clansButton", chat + "Duel", "PromptPopup(Clone)/_yesButton", "DuelStartPopup(Clone)/startButton");
		Assert.Contains("YouAskDuel", Until("ClansPopupChatMessageDuel(Clone)").Replace(Localization.GetMessage("ClansPopupChatMessageDuel.YouAskDuel"), "YouAskDuel"));
		_game.Play(120, "PvpMatchingPopup(Clone)/CancelButton");
		// 1200 frames after the cancel, the popup and the chat's challenge must both be gone.
		var shown = _game.Play(1200, "frames 1");
		Assert.DoesNotContain("PvpMatchingPopup(Clone)", shown);
		Assert.DoesNotContain("ClansPopupChatMessageDuel(Clone)", shown);

		_game.Play(120, chat + "Duel", "PromptPopup(Clone)/_yesButton", "DuelStartPopup(Clone)/startButton");
		Until("ClansPopupChatMessageDuel(Clone)");
		var challenge = Player.current.cache.clans.lastIdMessages;
		// The challenge's own author matching it is refused with not_found.
		var own = Remote.current.MatchDuel(DuelsMatchingMode.OnlineOnly, null, challenge, false, null, true, null, BossComplexity.Unknown);
		while (own.status == RemoteRequestStatus.Working)
			EngineHost.Frame();
		Assert.Equal("not_found", own.error.code);

		WebSocketConnection peer;
		Peer(gawain, out peer, "friendly", "1", "clanDuelId", challenge.ToString());
		PeerRetreats(peer);
		FightToTheEnd(peer);
		Until("Title \"" + Localization.GetMessage("BattleEnd.Victory") + "\"");
		peer.Dispose();
		BackToTheCity("BattleEndDuelPopup");
		_game.Play(120, "main/clansButton");
		shown = Until("Body \"");
		// The win message names the winner first, then the one who retreated.
		Assert.Contains("Body \"" + string.Format(Localization.GetMessage("ClansPopupChatMessageDuel.Win"), "Lancelot", "Gawain") + "\"", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J21_ARaidOnTheBossCalledFromTheChatIsFoughtWithTheAllyWhoJoinedToItsEndAndItsCooldownSet()
	{
		var gawain = ClanWithGawain();
		var chat = "ClansPopupChat(Clone)/";
		var shown = _game.Play(120, "scene main", "main/clansButton", chat + "Raidboss", "BossSelectionPopup(Clone)/Easy");
		// The count of unit boxes is the number of parts minus 1: 7 on Easy, matching the boss
		// army asserted later.
		Assert.Equal(7, shown.Split("BattleStartUnit(Clone)").Length - 1);
		_game.Play(120, "RaidbossBattleStartPopup(Clone)/startButton");
		Until("ClansPopupChatMessageRaidboss(Clone)");

		WebSocketConnection peer;
		Peer(gawain, out peer, "raidboss", "1", "clanDuelId", Player.current.cache.clans.lastIdMessages.ToString());
		FightToTheEnd(peer);
		Assert.Equal("arena_raidboss", SceneManager.GetActiveScene().name);
		// Gawain's side brings the one-stack army Peer sends, so the ally's army counts 1.
		Assert.Contains(BattleScene.current.players, p => p.location == PlayerLocation.LeftBottom && p.side == PlayerSide.Ally && p.totalArmy.Count == 1);
		Assert.Equal(7, BattleScene.current.cpuPlayer.totalArmy.Count);
		var victory = "Title \"" + Localization.GetMessage("BattleEnd.Victory") + "\"";
		Assert.Contains(victory, Until(victory));
		peer.Dispose();

		BackToTheCity("BattleEndPopup");
		_game.Play(120, "main/clansButton");
		shown = Until("Body \"" + string.Format(Localization.GetMessage("ClansPopupChatMessageRaidboss.WinFight"), "Lancelot", "Gawain"));
		Assert.Contains("Body \"" + string.Format(Localization.GetMessage("ClansPopupChatMessageRaidboss.WinFight"), "Lancelot", "Gawain"), shown);
		shown = _game.Play(120, chat + "Raidboss"); // the raid's cooldown: 4 hours
		Assert.Contains("PromptPopup(Clone)", shown);
		// The 4-hour cooldown, with a moment gone since the win, shows as 3:59.
		Assert.Contains("3:59:", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J22_AMemberHelpsAnotherInACampaignBattleThatTheHostWinsOnItsMap()
	{
		var gawain = ClanWithGawain();
		Player.current.variables["tutorial_spells"] = true; // the campaign's spell tutorial, done already
		var shown = _game.Play(120, "scene main", "main/adventuresButton", "frames 200", "AdventureWorldMap/Nodes/2", "frames 200");
		Assert.Contains("clanBattleButton [button]", shown);
		_game.Play(120, "BattleStartPopup(Clone)/clanBattleButton");
		WaitOnTheSocket();
		// The help request is the first message in Gawain's clan chat.
		var help = _game.Ask(gawain, "clan.messages")["messages"][0];
		Assert.True((bool)help["isStoryBattle"]);

		WebSocketConnection peer;
		Peer(gawain, out peer, "raidboss", "1", "clanDuelId", help["id"].ToString(), "campaignParams", "{}");
		FightToTheEnd(peer);
		Assert.IsType<HelpCampaignBattleConfiguration>(BattleScene.current.configuration);
		BattleSlotConfiguration skeletons; // the campaign battle's 8 skeletons
		// The first placement slot holds the campaign battle's skeletons.
		Assert.True(BattleScene.current.configuration.GetEnemySlot(Tables.UnitPlacement[0][0], out skeletons));
		Assert.Equal(8, skeletons.count);
		Assert.Equal("battle.knights.1", SceneManager.GetActiveScene().name);
		Assert.Contains(BattleScene.current.players, p => p.location == PlayerLocation.LeftBottom && p.side == PlayerSide.Ally);
		var victory = "Title \"" + Localization.GetMessage("BattleEnd.Victory") + "\"";
		Assert.Contains(victory, Until(victory));
		peer.Dispose();
		_game.Play(120, "frames 120", "BattleEndPopup(Clone)/OkButton", "frames 300");
		// With the default true, a false here means the node's battle was stored as disabled by
		// the win.
		Assert.False(Player.current.worldMapData.Object("nodes").Object("2").Object("events").Object("Battle").Bool("enabled", true));
		Assert.Empty(EngineHost.errors);
	}
}
