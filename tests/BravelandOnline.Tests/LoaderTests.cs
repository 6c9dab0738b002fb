/*
 * With the game server stopped, loading the loader scene must end in the update_game scene
 * reporting ServerOffline. The wait runs up to 50 batches of 10 frames and stops once the scene
 * changes.
 */
using System;
using BravelandOnline;
using UnityEngine.SceneManagement;
using Xunit;

public class LoaderTests : IDisposable
{
	readonly GameSession _game = new GameSession();

	public void Dispose()
	{
		_game.Dispose();
	}

	[Fact]
	public void WithTheServerDownANewPlayerGoesFromTheLoaderToUpdateGame()
	{
		_game.session.server.Stop();
		_game.session.Load("loader");
		for (int i = 0; i < 50 && SceneManager.GetActiveScene().name == "loader"; i++)
			_game.Run("frames 10");
		Assert.Equal("update_game", SceneManager.GetActiveScene().name);
		Assert.Equal(UpdateGameScreenStatus.ServerOffline, UpdateGameScreen.status);
	}
}
