using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityPlayer;
using Xunit;

// A job's test as a player plays it: the player program's session (its server stand-in and scene table) from the
// loader, a new player through its guest login into the city, then the typed commands.
public class GameSession : IDisposable
{
	readonly StringWriter _out = new StringWriter();
	public readonly Session session;

	public GameSession()
	{
		EngineHost.Reset();
		session = new Session(TestData.Folder, _out);
		// The game's state of the tests before, which a new process would not have.
		GameConfig.Restart();
		DuelsTopPopup.ClearCache();
		// The save manager outlives each test. Its lastFailedSave is reset through reflection to
		// default, as a new process would have it.
		typeof(SaveManager).GetProperty("lastFailedSave").SetValue(SaveManager.current, default(DateTime));
		var logout = Player.current.Logout(RemoveMode.SaveCacheDelete);
		while (logout.MoveNext())
			EngineHost.Frame();
		Remote.current.Logout();
	}

	public void Dispose()
	{
		session.Dispose();
	}

	// An action of the server's api as another player's game on another device asks it, under that game's session (none
	// for its login); the result.
	public JsonNode Ask(string sessionToken, string action, params string[] form)
	{
		// A null session is sent as an empty field.
		var fields = new Dictionary<string, string> { ["session"] = sessionToken ?? "" };
		// The form alternates names and values; an odd count throws on the last name.
		for (int i = 0; i < form.Length; i += 2)
			fields[form[i]] = form[i + 1];
		using (var http = new HttpClient())
		{
			var reply = JsonNode.Parse(http.PostAsync(session.server.Url + "api/" + action, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result);
			// The api answer must carry no error.
			Assert.Null(reply["error"]);
			return reply["result"];
		}
	}

	// Another player, a guest of another device registered by e-mail: its session.
	public string Registered(string name)
	{
		var sessionToken = (string)Ask(null, "login")["session"];
		Ask(sessionToken, "email.register", "name", name, "email", name + "@example.com", "password", "secret1");
		return sessionToken;
	}

	// From the loader to the city.
	public void Enter()
	{
		session.Load("loader");
		// Up to 500 frames, in steps of 10, for the loader to reach the city.
		for (int i = 0; i < 50 && SceneManager.GetActiveScene().name != "main"; i++)
			session.Frames(10);
		Assert.Equal("main", SceneManager.GetActiveScene().name);
		session.Frames(30);
	}

	// The player at a level, as the xp of its battles would raise it.
	public void ReachLevel(int level)
	{
		var player = Player.current;
		while (player.level < level)
		{
			// Exactly the xp missing for the next level is added, read from the table at the
			// current level, before each level-up.
			player.AddXP(Tables.Levels[player.level].XP - player.xp);
			player.LevelUp();
		}
	}

	// A typed command of the player program; what it printed.
	public string Run(string command)
	{
		// The output is cleared first, so only this command's printing is returned.
		_out.GetStringBuilder().Clear();
		Assert.True(session.Run(command));
		return _out.ToString();
	}

	// Commands, a bare path being a tap, each followed by the frames given (time for the server's answers); the
	// screen after them.
	public string Play(int frames, params string[] commands)
	{
		foreach (var command in commands)
		{
			// A command with no space is a path, sent as a tap.
			Run(command.Contains(' ') ? command : "tap " + command);
			if (frames > 0)
				Run("frames " + frames);
		}
		return Run("screen");
	}

	public string Play(params string[] commands)
	{
		return Play(0, commands);
	}
}
