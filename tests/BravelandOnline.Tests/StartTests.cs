using System;
using System.IO;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityPlayer;
using Xunit;

// The start as `dotnet run --project stubs/UnityPlayer` runs it: the player's session, its server stand-in and scene
// table, driven by the typed commands.
public class StartTests : IDisposable
{
	readonly GameSession _game = new GameSession();
	readonly Session _session;

	public StartTests()
	{
		_session = _game.session;
	}

	public void Dispose()
	{
		_game.Dispose();
	}

	string Run(string command)
	{
		return _game.Run(command);
	}

	[Fact]
	public void NewPlayerGoesFromTheLoaderToTheCityWhoseLabelsShowAndWhoseButtonOpensItsPopup()
	{
		_session.Load("loader");
		string shown = "";
		for (int i = 0; i < 50 && !shown.Contains("scene main"); i++)
			shown += Run("frames 10");
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		Assert.True(Player.current.isOnline);

		Run("frames 30");
		var city = Run("screen");
		Assert.Contains("Level \"1\"", city);
		Assert.Contains("Amount \"" + Player.current.gold + "\"", city);
		Assert.Contains("tavernButton [button disabled]", city);

		Run("tap main/armyButton");
		Assert.Contains("_messageLabel \"The army shop opens at level 3.\"", Run("screen"));
		Run("tap AlertPopup(Clone)/okButton");
		Run("frames 30");
		Assert.DoesNotContain("AlertPopup", Run("screen"));
		Assert.Contains("tap: no active object AlertPopup(Clone)/okButton", Run("tap AlertPopup(Clone)/okButton"));
		Assert.Empty(EngineHost.errors);
	}

	[Fact]
	public void BlankButtonsOfOnePopupEachTakeTheirOwnTap()
	{
		_session.Load("update_os");
		foreach (var answer in new[] { PromptPopupResult.Yes, PromptPopupResult.No })
		{
			var prompt = PromptPopup.Create("Leave?");
			Run("frames 30");
			Run("tap PromptPopup(Clone)/" + (answer == PromptPopupResult.Yes ? "_yesButton" : "_noButton"));
			Assert.Equal(answer, prompt.result);
			Run("frames 30");
		}
	}
}
