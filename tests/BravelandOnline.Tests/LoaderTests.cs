using System;
using System.Diagnostics;
using System.Threading;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityPlayer;
using Xunit;

public class LoaderTests : IDisposable
{
	readonly GameServer.Server _server = GameWithServer.Start();

	public LoaderTests()
	{
		Scenes.Register();
	}

	public void Dispose()
	{
		_server.Stop();
	}

	// Runs frames from the loader until the game leaves it.
	static string Load()
	{
		SceneManager.LoadScene("loader");
		var clock = Stopwatch.StartNew();
		do
		{
			EngineHost.Frame();
			Thread.Sleep(1);
		} while (SceneManager.GetActiveScene().name == "loader" && clock.Elapsed < TimeSpan.FromSeconds(20));
		return SceneManager.GetActiveScene().name;
	}

	[Fact]
	public void NewPlayerGoesFromConfigThroughAGuestLoginToTheCity()
	{
		Assert.Equal("main", Load());
		Assert.True(GameConfig.isConfigured);
		Assert.True(Player.current.isOnline);
		Assert.Equal(RegisterType.Passive, Player.current.cache.registerType);
		Assert.False(string.IsNullOrEmpty(Remote.current.remoteSessionToken));
	}

	[Fact]
	public void WithTheServerDownTheLoaderGoesToUpdateGame()
	{
		_server.Stop();
		Assert.Equal("update_game", Load());
		Assert.Equal(UpdateGameScreenStatus.ServerOffline, UpdateGameScreen.status);
	}
}
