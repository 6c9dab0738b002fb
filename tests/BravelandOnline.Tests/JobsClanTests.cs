/*
 * Drives clan features end to end, mostly through taps and typing in the city's UI and partly
 * through calls other players' sessions make to the server's api: chat, promotion, resource and
 * creature requests, the clans top, policy and description, and the clan chest. xUnit builds a new
 * instance for every fact, so each test gets its own GameSession, which Dispose releases. The
 * helpers build on one another: EnterClan calls Register, and JoinClan reads the player's clan id,
 * so it must follow EnterClan. Most tests check the text that Play returns and end by requiring
 * EngineHost.errors to be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Text.Json.Nodes;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The clans' jobs as a player does them, from the city, in a clan of its own.
public class JobsClanTests : IDisposable
{
	/// <summary>
	/// Shared by the helpers and the test body; a fresh one per fact, so no clan, player or message
	/// carries over between tests.
	/// </summary>
	readonly GameSession _game = new GameSession();

	public void Dispose()
	{
		_game.Dispose();
	}

	// The city at the clans' level, the player registered by e-mail.
	void Register()
	{
		_game.Enter();
		_game.ReachLevel(7);
		foreach (var tutorial in new[] { "tutorial3", "tutorial4", "tutorial5", "tutorial6", "tutorial_academy", "tutorial_orcs", "tutorial_undead" })
			Player.current.variables[tutorial] = true;
		var request = Remote.current.RegisterEmail("Lancelot", "lancelot@example.com", "secret1");
		// The loop advances one frame at a time and has no frame limit: it ends only when the
		// request's status leaves Working.
		while (request.status == RemoteRequestStatus.Working)
			_game.Run("frames 1");
	}

	// The registered player leading a clan it made in the city.
	void EnterClan()
	{
		Register();
		// Adds the difference rather than a fixed sum, so gold ends at exactly 10000 whatever it
		// was: a player with 350 gets 9650.
		Player.current.AddGold(10000 - Player.current.gold);
		// The taps run in this order: the clans button, Create, typing the name, confirming the
		// prompt, dismissing the alert, then closing the clan popup so later tests start from the
		// city.
		_game.Play(120, "scene main", "main/clansButton", "ClansPopupClans(Clone)/Create", "type ClansPopupCreate(Clone)/Name Camelot",
			"ClansPopupCreate(Clone)/Create", "PromptPopup(Clone)/_yesButton", "AlertPopup(Clone)/okButton", "ClansPopupClan(Clone)/Close");
	}

	// Another player, through the server's own api: a guest registered by e-mail who joins the player's clan; its session.
	string JoinClan(string name)
	{
		var session = _game.Registered(name);
		// Takes the clan id from the player's cache, so the player must already lead or belong to
		// a clan.
		_game.Ask(session, "clan.join", "id", Player.current.cache.clans.id.ToString());
		return session;
	}

	[Fact]
	public void J24_AMemberReadsTheClanChatFromTheCityAndPostsToIt()
	{
		EnterClan();
		// Gawain posts before the chat is opened, so the first Play must show a message already
		// stored on the server.
		_game.Ask(JoinClan("Gawain"), "clan.post", "text", "Hail, Camelot");
		var chat = "ClansPopupChat(Clone)/";
		var shown = _game.Play(120, "main/clansButton");
		// Matching from after the closing color tag onward makes the check independent of how the
		// sender's name is colored.
		Assert.Contains(":</color> Hail, Camelot\"", shown);

		shown = _game.Play(120, chat + "Chat", "type " + chat + "Input/Field Hello knights", chat + "Chat");
		Assert.Contains("Lancelot:</color> Hello knights\"", shown);
		// A lower index means higher in the list, so the player's own later message must come
		// before Gawain's.
		Assert.True(shown.IndexOf("Hello knights") < shown.IndexOf("Hail, Camelot")); // the newest on top
		Assert.DoesNotContain("Field", shown);
		// Gawain's post and the player's own make two messages, and the cached last message id is
		// 2.
		Assert.Equal(2, Player.current.cache.clans.lastIdMessages);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J25_TheLeaderPromotesAMemberFromTheClanPopup()
	{
		EnterClan();
		JoinClan("Gawain");
		var shown = _game.Play(120, "main/clansButton", "ClansPopupChat(Clone)/UpperButtons/Clan", "ClansPopupClan(Clone)/List/Settings2");
		Assert.Contains("Name \"Gawain\"", shown);
		Assert.Contains("Role \"" + Localization.GetMessage("Common.Member") + "\"", shown);

		shown = _game.Play(120, "ClansPopupSetting(Clone)/Promote", "PromptPopup(Clone)/_yesButton");
		Assert.Contains("_messageLabel \"" + string.Format(Localization.GetMessage("ClansPopupSetting.Promote"), "Gawain") + "\"", shown);
		// The settings popup must have closed once the promotion was confirmed.
		Assert.DoesNotContain("ClansPopupSetting(Clone)", shown);
		// The roles list now reads leader in red, then elder in the table's elder color, so Gawain
		// moved from member to elder.
		Assert.Contains("Roles \"<color=#FF0000>" + Localization.GetMessage("Common.Leader") + "</color>\\n<color=#" + Tables.ClansColorRole[(int)ClanRole.Elder].ToHex() + ">" + Localization.GetMessage("Common.Elder"), shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J26_AMemberAsksTheClanForWoodFromTheChatButNotAgainTillItsTimeComes()
	{
		EnterClan();
		var wood = "ClansAskResourcesPopup(Clone)/Content/Row(Clone)#2/ClansAskResourcesItem(Clone)#2/Button";
		var shown = _game.Play(120, "main/clansButton", "ClansPopupChat(Clone)/Resources", wood);
		var title = Localization.GetMessage("ItemResources.wood.Title");
		Assert.Contains("_messageLabel \"" + Localization.GetMessage("ClansAskResourcesItem.YouAsk") + title + "\"", shown);
		shown = _game.Play(120, "AlertPopup(Clone)/okButton");
		Assert.Contains("Description \"" + string.Format(Localization.GetMessage("ClansPopupChatMessageResources.YouAsk"), "<color=#4f4f4f>", "</color>") + "<color=#0F7F12>" + title, shown);
		// The new request shows 0 of 10 collected and, on the next check, one hour left.
		Assert.Contains("<color=#FC6621>0</color>/10", shown);
		Assert.Contains("Time \"1 h\"", shown);

		// The same ask, made again at once, gets the AskAfter message; only the text before its
		// first placeholder is compared, since the rest is filled in at run time.
		shown = _game.Play(120, "ClansPopupChat(Clone)/Resources", wood);
		Assert.Contains("_messageLabel \"" + Localization.GetMessage("ClansAskResourcesPopup.AskAfter").Split('{')[0], shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J26_AMemberGivesWoodToAnothersRequestInTheChatAndTheAskerTakesWhatWasGiven()
	{
		EnterClan();
		var gawain = JoinClan("Gawain");
		// Gawain's request is made before the chat opens, so it is the resources message the Give
		// path reaches.
		_game.Ask(gawain, "clan.request.resource", "resourceId", "wood");
		Player.current.AddItemResource(new ItemResource("wood", 5));
		var request = "ClansPopupChat(Clone)/Messages/List/ClansPopupChatMessageResources(Clone)";
		var gold = Player.current.gold;
		var shown = _game.Play(120, "main/clansButton", request + "/Give");
		Assert.Contains("Collected <color=#FC6621>1</color>/10", shown);
		// Five wood less the one given leaves four.
		Assert.Equal(4, Player.current.GetItemResource("wood"));
		// The server's reward for the gift (its config's donationGold).
		Assert.Contains("_messageLabel \"" + string.Format(Localization.GetMessage("ClansPopupChatMessageResources.RewardForResource"), Localization.GetMessage("ItemResources.wood.Title"), 20) + "\"", shown);
		// The gift's gold reward is counted from the gold read before the chat opened.
		Assert.Equal(gold + 20, Player.current.gold);

		// Lancelot's own request stands first; Gawain gives to it through the server as its game would.
		var wood = "ClansAskResourcesPopup(Clone)/Content/Row(Clone)#2/ClansAskResourcesItem(Clone)#2/Button";
		_game.Play(120, "AlertPopup(Clone)/okButton", "ClansPopupChat(Clone)/Resources", wood, "AlertPopup(Clone)/okButton");
		// The player's own request was the last message posted, so its id is the cached last id.
		var id = Player.current.cache.clans.lastIdMessages;
		// Gawain reserves one wood against that message through the exchange api, as an operation
		// of type 1.
		_game.Ask(gawain, "exchange.reserve", "operation", "{\"type\":1,\"timestamp\":1,\"serverId\":" + id + ",\"resourceId\":\"wood\",\"resourceAmount\":1}");
		// The frames let the chat catch up with Gawain's gift before the player's Give takes it:
		// four wood plus one makes five.
		shown = _game.Play(120, "frames 1200", request + "/Give");
		// Line breaks in the label are turned into spaces so the formatted message can match.
		Assert.Contains("_messageLabel \"" + string.Format(Localization.GetMessage("ClansPopupChatMessageResources.Got"), Localization.GetMessage("ItemResources.wood.Title")), shown.Replace("\\n", " "));
		Assert.Equal(5, Player.current.GetItemResource("wood"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J23_APlayerFindsAnothersClanInTheClansTopAndJoinsIt()
	{
		Register();
		var arthur = _game.Registered("Arthur");
		// Arthur's clan is made only on the server; the player belongs to no clan at this point.
		_game.Ask(arthur, "clan.create", "name", "Logres");
		var shown = _game.Play(120, "scene main", "main/clansButton");
		// Logres starts with one member of thirty.
		Assert.Contains("Sizes \"1/30\"", shown);
		shown = _game.Play(120, "ClansPopupClans(Clone)/Top");
		Assert.Contains("Names \"1. Logres\"", shown);
		Assert.Contains("Members \"1\"", shown);

		// Clan0 is the first row of the top, Logres, the only clan.
		shown = _game.Play(120, "ClansPopupTop(Clone)/List/Clan0", "ClansPopupClan(Clone)/Join", "PromptPopup(Clone)/_yesButton");
		Assert.Contains("_messageLabel \"" + string.Format(Localization.GetMessage("ClansPopupClan.JoiningClan2"), "Logres"), shown);
		shown = _game.Play(120, "AlertPopup(Clone)/okButton");
		Assert.Equal("Logres", Player.current.cache.clans.name);
		// After joining, the player is second in Logres's list and highlighted in green.
		Assert.Contains("Names \"1. Arthur\\n<color=#1b8200ff>2. Lancelot</color>\"", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J25_TheLeaderSetsTheClansPolicyAndDescriptionFromTheClanPopup()
	{
		EnterClan();
		var gawain = JoinClan("Gawain");
		var clan = "ClansPopupClan(Clone)/";
		// One step right on the rating and Save change the policy; the server then reports a
		// minimum rating of 100.
		var shown = _game.Play(120, "main/clansButton", "ClansPopupChat(Clone)/UpperButtons/Clan", clan + "Info", "ClansPopupInfo(Clone)/Rating/Right",
			"ClansPopupInfo(Clone)/Save", "PromptPopup(Clone)/_yesButton");
		Assert.Contains("_messageLabel \"" + Localization.GetMessage("ClansPopupInfo.PolicySaved") + "\"", shown);

		// The description is edited in place: the field loses the selection when the player taps elsewhere.
		shown = _game.Play(120, "AlertPopup(Clone)/okButton", "ClansPopupInfo(Clone)/Close", clan + "Settings0", "type " + clan + "InfoClan Knights of the Round Table",
			clan + "Name", "PromptPopup(Clone)/_yesButton");
		Assert.Contains("_messageLabel \"" + Localization.GetMessage("ClansPopupClan.ClanInfoChanged") + "\"", shown);
		// Reads the clan back through Gawain's session, so the check does not rest on the player's
		// cached copy.
		var info = _game.Ask(gawain, "clan.get", "id", "0");
		Assert.Equal("Knights of the Round Table", (string)info["info"]);
		Assert.Equal(100, (int)info["minRating"]);

		// Settings0 with nothing typed leaves the other buttons answering.
		shown = _game.Play(120, "AlertPopup(Clone)/okButton", clan + "Settings0", clan + "List/Settings1");
		Assert.Contains("_messageLabel \"" + string.Format(Localization.GetMessage("ClansPopupClan.ReallyLeave"), "Camelot") + "\"", shown);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J26_AMemberEarnsACreatureRequestByGivingAsksForAPeasantAndTakesTheOneGiven()
	{
		EnterClan();
		var gawain = JoinClan("Gawain");
		_game.Ask(gawain, "clan.request.resource", "resourceId", "wood");
		Player.current.AddItemResource(new ItemResource("wood", 10));
		var chat = "ClansPopupChat(Clone)/";
		_game.Play(120, "main/clansButton");
		// Ten gifts, each with its reward alert dismissed, use all ten wood added above.
		for (int i = 0; i < 10; i++)
			_game.Play(120, chat + "Messages/List/ClansPopupChatMessageResources(Clone)/Give", "AlertPopup(Clone)/okButton");
		var shown = _game.Play(120, chat + "Resources", "ClansAskResourcesPopup(Clone)/Content/Row(Clone)#3/ClansAskResourcesCreature(Clone)/Button");
		Assert.Contains("Donation \"100\"", shown);
		shown = _game.Play(120, "ClansAskCreaturesPopup(Clone)/Content/Row(Clone)/ClansAskCreaturesItem(Clone)/Button");
		// The peasant request shows 0 of 1 collected, with eight hours left.
		Assert.Contains(Localization.GetMessage("Creatures.Peasant.Title") + "</color>\\n" + string.Format(Localization.GetMessage("ClansPopupChatMessageResources.Collected3"), "<color=#FC6621>0</color>/1", "8:00:00"), shown);

		// Gawain gives a peasant through the server as its game would; the asker takes it.
		var peasants = Player.current.GetAvaliableUnit("Peasant").amount;
		// The peasant request is the newest message, so its id is the cached last id; the
		// operation has type 12.
		_game.Ask(gawain, "exchange.reserve", "operation", "{\"type\":12,\"timestamp\":1,\"serverId\":" + Player.current.cache.clans.lastIdMessages + ",\"creature\":\"Peasant\",\"amount\":1}");
		_game.Play(120, "AlertPopup(Clone)/okButton", "frames 1200", chat + "Messages/List/ClansPopupChatMessageCreature(Clone)/Give");
		// Taking the gift raises the player's available peasants by exactly one.
		Assert.Equal(peasants + 1, Player.current.GetAvaliableUnit("Peasant").amount);
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void J27_AMemberWhoBroughtStarsToTheClanEventOpensTheClanChestWhenItEnds()
	{
		EnterClan();
		var gawain = JoinClan("Gawain");
		// A task's reward in a clan brings the member stars; the game's next save reports them to the clan's event.
		Player.current.tasks.AddStars(3);
		// Saving and running ten frames sends the stars to the server before Gawain's session
		// reads them.
		Player.current.Save(false);
		_game.Run("frames 10");
		Assert.Equal(3, (int)_game.Ask(gawain, "clan.get", "id", "0")["stars"]);
		// Moves the test server to the next clan event, so the one the stars were brought to has
		// ended and its chest can be opened.
		_game.session.server.NextClanEvent();

		var gold = Player.current.gold;
		var shown = _game.Play(120, "main/clansButton", "ClansPopupChat(Clone)/UpperButtons/Clan", "ClansPopupClan(Clone)/Apply/Button");
		Assert.Contains("Names \"<color=#1b8200ff>1. Lancelot</color>\\n<color=#666666ff>2. Gawain</color>\"", shown);
		// Stars are listed in the same order as the names: three for the player, none for Gawain.
		Assert.Contains("Stars \"3\\n0\"", shown);
		shown = _game.Play(120, "ClansPopupChest(Clone)/Apply");
		Assert.Contains("Shop2ChestResultPopup(Clone)", shown);
		// Opening the chest adds 500 gold and marks it collected.
		Assert.Equal(gold + 500, Player.current.gold);
		Assert.True(Player.current.chestClan.isCollected);
		// A chest collected already is not opened again, and its price stays with the player.
		Assert.False(new ClanChestOperation(ExchangeOperation.GetTimestamp(), ChestType.Clan, new GameCost(GameCurrency.Gold, 100), 0).Apply());
		Assert.Equal(gold + 500, Player.current.gold);
		Assert.Empty(EngineHost.errors);
	}
}
