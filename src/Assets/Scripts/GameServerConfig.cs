using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// One game server of the settings: its api, payment and tracking addresses with their projects and secrets.
	/// The developer servers a player may switch to are the ones the server's keys name.
	/// </summary>
	public class GameServerConfig
	{
		const string KeysKey = "Developer.ServerKeys";

		readonly JObject _data;

		public GameServerConfig(JObject data, bool isDeveloper)
		{
			_data = data ?? new JObject();
			this.isDeveloper = isDeveloper;
		}

		public bool isDeveloper { get; private set; }

		public string paysProject { get { return _data.String("paysProject"); } }

		public string paysSecret { get { return _data.String("paysSecret"); } }

		public string trackProject { get { return _data.String("trackProject"); } }

		public string trackSecret { get { return _data.String("trackSecret"); } }

		public string[] GetApiServers()
		{
			return Addresses("api");
		}

		public string[] GetPaysServers()
		{
			return Addresses("pays");
		}

		public string[] GetTrackServers()
		{
			return Addresses("track");
		}

		string[] Addresses(string key)
		{
			var addresses = _data.Array(key);
			return addresses == null ? new string[0] : addresses.ToStringArray();
		}

		/// <summary>
		/// Keeps the ids of the developer servers (comma separated) the game server allows; null forgets them.
		/// </summary>
		public static void SetServerKeys(string keys)
		{
			if (keys == null)
				PlayerPrefs.DeleteKey(KeysKey);
			else
				PlayerPrefs.SetString(KeysKey, keys);
			PlayerPrefs.Save();
		}

		public static List<string> GetDeveloperServerList()
		{
			var keys = PlayerPrefs.HasKey(KeysKey) ? PlayerPrefs.GetString(KeysKey).Split(',') : new string[0];
			var list = new List<string>();
			foreach (var key in keys)
			{
				if (GameConfig.servers.ContainsKey(key.Trim()))
					list.Add(key.Trim());
			}
			return list;
		}

		/// <summary>
		/// The suffix that keeps a developer server's save files apart from the default server's.
		/// </summary>
		public static string GetServerSuffix(string serverId, GameServerConfig server)
		{
			return server != null && server.isDeveloper ? "-" + serverId : string.Empty;
		}
	}
}
