// The start (Unity's player can't be had here): the engine's part of running the game. A session starts the game
// server stand-in on this machine and writes its address (or plays on another session's server, at the address
// given), points the game's server setting (GameConfig.json in the player's data folder, its other keys kept) at it,
// registers the scene table, and then loads scenes and runs frames as typed commands ask:
//   frames N      runs N frames; a frame waits for the answers of the requests it sent, so they come in the next one
//   screen        the active objects as a tree: the texts labels and input fields show, and buttons as [button] or
//                 [button disabled]; a second object of one name under one parent shows as name#2, and so on
//   tap PATH      a touch down and, a frame later, up on the object at PATH (names from a root down, split by '/'),
//                 fed to Input at its place on the screen as the camera of its input layer shows it; then a few frames
//   type PATH TEXT  puts TEXT in the input field at PATH as the keyboard would; then a frame
//   scene NAME    loads the scene
//   quit          ends the session
// It writes "scene NAME" when another scene becomes the active one.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using RalteNex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityPlayer
{
	public class Session : IDisposable
	{
		const int FramesAfterTap = 30;
		static readonly TimeSpan AnswerWait = TimeSpan.FromSeconds(10);

		readonly GameServer.Server _server;
		readonly TextWriter _out;
		string _scene;

		// Plays on the server at serverAddress (another session's), or on a server stand-in it starts when none is given.
		public Session(string dataPath, TextWriter output, string serverAddress = null)
		{
			_out = output;
			if (serverAddress == null)
			{
				_server = new GameServer.Server();
				_server.Start(0);
				_out.WriteLine("server " + _server.Url);
			}
			Directory.CreateDirectory(dataPath);
			EngineHost.dataPath = dataPath;
			var file = Path.Combine(dataPath, "GameConfig.json");
			var settings = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
			if (!(settings["servers"] is JsonObject))
				settings["servers"] = new JsonObject();
			settings["servers"]["main"] = (_server ?? new GameServer.Server()).ClientSettings(serverAddress ?? _server.Url);
			File.WriteAllText(file, settings.ToJsonString());
			Scenes.Register();
		}

		/// <summary>The game server stand-in the session started (none when it plays on another's).</summary>
		public GameServer.Server server { get { return _server; } }

		public void Dispose()
		{
			EngineHost.Reset();
			if (_server != null)
				_server.Stop();
		}

		// Runs one typed command; false when it ends the session.
		public bool Run(string line)
		{
			var words = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
			string argument = words.Length > 1 ? words[1].Trim() : "";
			int count;
			switch (words.Length > 0 ? words[0] : "")
			{
				case "":
					break;
				case "frames":
					if (int.TryParse(argument, out count) && count >= 0)
						Frames(count);
					else
						_out.WriteLine("frames N: N is a count of frames");
					break;
				case "screen":
					_out.Write(Screen());
					break;
				case "tap":
					Tap(argument);
					break;
				case "type":
					var field = argument.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
					Type(field[0], field.Length > 1 ? field[1] : "");
					break;
				case "scene":
					Load(argument);
					break;
				case "quit":
					return false;
				default:
					_out.WriteLine("unknown command " + words[0] + " (frames N, screen, tap PATH, type PATH TEXT, scene NAME, quit)");
					break;
			}
			return true;
		}

		public void Load(string scene)
		{
			SceneManager.LoadScene(scene);
			Frames(1);
		}

		public void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				EngineHost.Frame();
				var clock = Stopwatch.StartNew();
				while (EngineHost.requests > 0 && clock.Elapsed < AnswerWait)
					Thread.Sleep(1);
				var scene = SceneManager.GetActiveScene().name;
				if (scene != _scene)
					_out.WriteLine("scene " + (_scene = scene));
			}
		}

		public string Screen()
		{
			var text = new StringBuilder();
			foreach (var child in Named(Roots()))
				Write(text, child.Value, child.Key, 0);
			return text.ToString();
		}

		public bool Tap(string path)
		{
			var target = Find(path);
			if (!target)
			{
				_out.WriteLine("tap: no active object " + path);
				return false;
			}
			var screen = ScreenPoint(target);
			EngineHost.Touch(1, TouchPhase.Began, screen);
			Frames(1);
			EngineHost.Touch(1, TouchPhase.Ended, screen);
			Frames(1 + FramesAfterTap);
			return true;
		}

		public bool Type(string path, string text)
		{
			var target = Find(path);
			var field = target ? target.GetComponent<InputField>() : null;
			if (!field)
			{
				_out.WriteLine("type: no active input field " + path);
				return false;
			}
			field.text = text;
			Frames(1);
			return true;
		}

		static List<Transform> Roots()
		{
			return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList();
		}

		static List<Transform> Children(Transform parent)
		{
			var children = new List<Transform>();
			for (int i = 0; i < parent.childCount; i++)
				if (parent.GetChild(i).gameObject.activeSelf)
					children.Add(parent.GetChild(i));
			return children;
		}

		// The objects with the names the screen shows them by: the second of a name as name#2, and so on.
		static List<KeyValuePair<string, Transform>> Named(List<Transform> objects)
		{
			var seen = new Dictionary<string, int>();
			var named = new List<KeyValuePair<string, Transform>>();
			foreach (var t in objects)
			{
				int n;
				seen[t.name] = n = seen.TryGetValue(t.name, out n) ? n + 1 : 1;
				named.Add(new KeyValuePair<string, Transform>(n == 1 ? t.name : t.name + "#" + n, t));
			}
			return named;
		}

		static void Write(StringBuilder text, Transform t, string name, int depth)
		{
			text.Append(' ', depth * 2).Append(name);
			var label = Label(t);
			if (label != null)
				text.Append(" \"").Append(label.Replace("\n", "\\n")).Append('"');
			var button = t.GetComponent<PPButtonBase>();
			if (button)
				text.Append(button.IsEnabled && button.ShouldReceiveInput ? " [button]" : " [button disabled]");
			var uiButton = t.GetComponent<Button>();
			if (uiButton)
				text.Append(uiButton.interactable ? " [button]" : " [button disabled]");
			text.AppendLine();
			foreach (var child in Named(Children(t)))
				Write(text, child.Value, child.Key, depth + 1);
		}

		static string Label(Transform t)
		{
			var label = t.GetComponent<PPTextMesh>();
			if (label)
				return label.text;
			var mesh = t.GetComponent<TextMesh>();
			if (mesh)
				return mesh.text;
			var uiText = t.GetComponent<Text>();
			if (uiText)
				return uiText.text;
			var input = t.GetComponent<InputField>();
			return input ? input.text : null;
		}

		static Transform Find(string path)
		{
			var objects = Roots();
			Transform found = null;
			foreach (var name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				found = Named(objects).Where(o => o.Key == name).Select(o => o.Value).FirstOrDefault();
				if (!found)
					return null;
				objects = Children(found);
			}
			return found;
		}

		// Where the object shows on the screen: a button's area's middle, else its position, through the camera
		// of the input layer that holds it (of its canvas for a UI object; a canvas without one is the screen).
		static Vector2 ScreenPoint(Transform target)
		{
			var world = target.position;
			var button = target.GetComponent<PPButtonBase>();
			if (button)
			{
				var sprite = target.GetComponent<PPSprite>();
				var area = button.TouchArea != new Rect() || !sprite ? button.TouchArea : sprite.GetSpriteArea();
				world += target.rotation * Vector3.Scale(area.center, target.lossyScale);
			}
			var canvas = target.GetComponentInParent<Canvas>();
			if (canvas)
				return canvas.worldCamera ? (Vector2)canvas.worldCamera.WorldToScreenPoint(world) : (Vector2)world;
			var layerArea = TouchLayerArea.FindLayer(target);
			var layer = layerArea ? layerArea.Layer : GlobalSingleton<PPInputManager>.current.groundLayer;
			var camera = layer.camera;
			return camera ? (Vector2)camera.WorldToScreenPoint(world) : (Vector2)world;
		}
	}
}
