/*
 * Layered static game configuration, read in three tiers. The bundled settings asset is loaded
 * lazily, with top-level keys from the local JSON file replacing it. Value then picks the server's
 * config answer for a key only when that answer holds the key, and falls back to those settings
 * otherwise. The server choice is also lazy and cached: serverId and server both run SelectServer,
 * which reads the stored id from PlayerPrefs and builds a GameServerConfig. Installation id and
 * time are written to PlayerPrefs once, by Install, on first read.
 */
using System;
using System.IO;
using LitJson;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// The game's settings: the text asset Config/GameConfig shipped with the game, whose keys GameConfig.json in the
	/// player's data folder overrides (the servers among them), then the values of the server's config answer.
	/// </summary>
	public static class GameConfig
	{
		/// <summary>
		/// Looked up under Application.persistentDataPath, so each device can carry its own
		/// overrides.
		/// </summary>
		const string LocalSettingsFile = "GameConfig.json";
		/// <summary>
		/// PlayerPrefs key for the chosen server id; when absent, the default server from the
		/// settings is used.
		/// </summary>
		const string ServerKey = "Developer.ServerId";
		const string InstallationKey = "GameConfig.InstallationId";
		const string InstallationTimeKey = "GameConfig.InstallationTime";
		const string PushTagsKey = "GameConfig.PushTags";

		/// <summary>
		/// Merged settings, built on first access; Restart sets it to null so the next access reads
		/// both files again.
		/// </summary>
		static JObject s_settings;
		/// <summary>
		/// Server config answer; null until Load and again after Restart, and isConfigured reports
		/// exactly this.
		/// </summary>
		static JObject s_config;
		/// <summary>
		/// A null value here makes the next serverId or server read run the selection again.
		/// </summary>
		static GameServerConfig s_server;
		static string s_serverId;

		/// <summary>
		/// The licence check stays on: no setting and no server answer turns it off.
		/// </summary>
		public static readonly bool needCheckLicense = true;

		public static string appId { get { return settings.String("appId"); } }

		public static Version clientVersion { get { return new Version(Application.version); } }

		internal static string defaultServerId { get { return settings.String("server"); } }

		/// <summary>
		/// An empty object stands in for a missing "servers" key, so callers can test ContainsKey
		/// without a null check.
		/// </summary>
		internal static JObject servers { get { return settings.Object("servers") ?? new JObject(); } }

		public static string serverId
		{
			get
			{
				// s_serverId is only filled by SelectServer, so it must run before the field is
				// read.
				SelectServer();
				return s_serverId;
			}
		}

		public static GameServerConfig server
		{
			get
			{
				SelectServer();
				return s_server;
			}
		}

		public static bool isConfigured { get { return s_config != null; } }

		public static int[] serverApiVersions
		{
			get
			{
				// Value returns whichever object holds the key, and the same key is then read from
				// it; a null array gives an empty result.
				var versions = Value("apiVersions").Array("apiVersions");
				var result = new int[versions == null ? 0 : versions.Count];
				for (int i = 0; i < result.Length; ++i)
					result[i] = versions[i].Int();
				return result;
			}
		}

		/// <summary>
		/// When the string read gives null, "0.0" is parsed instead, so the Version constructor
		/// never gets null here.
		/// </summary>
		public static Version serverMinClientVersion { get { return new Version(Value("minClientVersion").String("minClientVersion") ?? "0.0"); } }

		public static float requestTimeout { get { return Value("requestTimeout").Float("requestTimeout"); } }

		public static float failedRequestTimeout { get { return Value("failedRequestTimeout").Float("failedRequestTimeout"); } }

		public static float saveCooldown { get { return Value("saveCooldown").Float("saveCooldown"); } }

		public static int minClanNameLength { get { return Value("minClanNameLength").Int("minClanNameLength"); } }

		public static int maxClanNameLength { get { return Value("maxClanNameLength").Int("maxClanNameLength"); } }

		public static int minNameLength { get { return Value("minNameLength").Int("minNameLength"); } }

		public static int minPasswordLength { get { return Value("minPasswordLength").Int("minPasswordLength"); } }

		public static bool disableReviews { get { return Value("disableReviews").Bool("disableReviews"); } }

		public static string rulesUrl { get { return Value("rulesUrl").String("rulesUrl"); } }

		public static string eulaUrl { get { return Value("eulaUrl").String("eulaUrl"); } }

		public static string supportUrl { get { return Value("supportUrl").String("supportUrl"); } }

		public static string gameGroupUrl { get { return Value("gameGroupUrl").String("gameGroupUrl"); } }

		public static string platformGroupUrl { get { return Value("platformGroupUrl").String("platformGroupUrl"); } }

		public static string installationId
		{
			get
			{
				Install();
				// Install runs first, so the key exists even on the very first read.
				return PlayerPrefs.GetString(InstallationKey);
			}
		}

		public static DateTime installationTimeUtc
		{
			get
			{
				Install();
				// The time is stored as a decimal tick count; it is parsed back and marked UTC,
				// matching DateTime.UtcNow in Install.
				return new DateTime(long.Parse(PlayerPrefs.GetString(InstallationTimeKey)), DateTimeKind.Utc);
			}
		}

		public static string customPushNotificationTags
		{
			// Null means no custom tags are stored, as the setter deletes the key for null.
			get { return PlayerPrefs.HasKey(PushTagsKey) ? PlayerPrefs.GetString(PushTagsKey) : null; }
			set
			{
				if (value == null)
					PlayerPrefs.DeleteKey(PushTagsKey);
				else
					PlayerPrefs.SetString(PushTagsKey, value);
				// Save writes PlayerPrefs to disk straight away instead of waiting for the
				// application to quit.
				PlayerPrefs.Save();
			}
		}

		public static string GetVersionString()
		{
			// Only a developer server adds its id, e.g. version 1.4.0 on server "test" gives
			// "1.4.0 test".
			return server.isDeveloper ? Application.version + " " + serverId : Application.version;
		}

		/// <summary>
		/// Takes the server's config answer.
		/// </summary>
		public static void Load(JObject config)
		{
			s_config = config;
		}

		/// <summary>
		/// Forgets the config answer and reads the settings and the server choice again.
		/// </summary>
		public static void Restart()
		{
			s_config = null;
			s_settings = null;
			s_server = null;
		}

		/// <summary>
		/// Chooses the server the game uses from its next start; null goes back to the default one.
		/// </summary>
		/// <returns>Whether the choice changed.</returns>
		public static bool SetServer(string id)
		{
			// A missing key reads as null, so SetServer(null) with nothing stored returns false
			// without writing anything.
			var current = PlayerPrefs.HasKey(ServerKey) ? PlayerPrefs.GetString(ServerKey) : null;
			if (current == id)
				return false;
			if (id == null)
				PlayerPrefs.DeleteKey(ServerKey);
			else
				PlayerPrefs.SetString(ServerKey, id);
			PlayerPrefs.Save();
			return true;
		}

		static JObject settings
		{
			get
			{
				if (s_settings == null)
				{
					// The cast requires the asset's JSON root to be an object.
					var settings = (JObject)JValue.FromJson(Resources.Load<TextAsset>("Config/GameConfig").text);
					var path = Path.Combine(Application.persistentDataPath, LocalSettingsFile);
					if (File.Exists(path))
					{
						// Only whole top-level keys are replaced: a local "servers" entry replaces
						// the entire servers object rather than merging into it.
						foreach (var pair in (JObject)JValue.FromJson(File.ReadAllText(path)))
							settings[pair.Key] = pair.Value;
					}
					// The field is assigned only after the merge, so a read that throws leaves it
					// null and the next access tries again.
					s_settings = settings;
				}
				return s_settings;
			}
		}

		static void Install()
		{
			// Once the id exists nothing is rewritten, so the stored time stays that of the first
			// run.
			if (PlayerPrefs.HasKey(InstallationKey))
				return;
			PlayerPrefs.SetString(InstallationKey, Guid.NewGuid().ToString("N"));
			PlayerPrefs.SetString(InstallationTimeKey, DateTime.UtcNow.Ticks.ToString());
			PlayerPrefs.Save();
		}

		static JObject Value(string key)
		{
			// The choice is made per key: an answer that lacks a key falls back to the settings
			// for that key alone.
			return s_config != null && s_config.ContainsKey(key) ? s_config : settings;
		}

		static void SelectServer()
		{
			if (s_server != null)
				return;
			var id = PlayerPrefs.HasKey(ServerKey) ? PlayerPrefs.GetString(ServerKey) : null;
			// An id stored for a server no longer listed in servers falls back to the default one.
			if (id == null || !servers.ContainsKey(id))
				id = defaultServerId;
			s_serverId = id;
			// Any id other than the default counts as a developer server; a missing entry becomes
			// an empty object inside GameServerConfig.
			s_server = new GameServerConfig(servers.Object(id), id != defaultServerId);
		}
	}
}
