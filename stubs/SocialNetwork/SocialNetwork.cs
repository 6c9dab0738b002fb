// Sign-in stand-in (a social network such as Facebook can't be had here): the user that SocialNetwork.json in the
// player's data folder names is the one signed in, with that user's friends from the same file; without the file, or
// without a user in it, no one is signed in. An invite to a friend is written to the file's "invites".
//   { "user": { "id": "100", "name": "Arthur", "sex": "male" },
//     "friends": [ { "id": "101", "name": "Guinevere", "sex": "female" } ],
//     "invites": [ "101" ] }
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;

namespace SocialNetwork
{
	public class SocialUser
	{
		public string id;
		public string name;
		public bool isFemale;
	}

	public static class SocialAccount
	{
		const string FileName = "SocialNetwork.json";

		static string path { get { return Path.Combine(Application.persistentDataPath, FileName); } }

		static JsonObject Read()
		{
			return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject : null;
		}

		static SocialUser User(JsonNode user)
		{
			return new SocialUser { id = (string)user["id"], name = (string)user["name"], isFemale = (string)user["sex"] == "female" };
		}

		/// <summary>The signed-in user, or null.</summary>
		public static SocialUser SignIn()
		{
			var file = Read();
			return file == null || file["user"] == null ? null : User(file["user"]);
		}

		/// <summary>The signed-in user's friends (none when no one is signed in).</summary>
		public static List<SocialUser> GetFriends()
		{
			var file = Read();
			var friends = file == null || file["user"] == null ? null : file["friends"] as JsonArray;
			return friends == null ? new List<SocialUser>() : friends.Select(User).ToList();
		}

		/// <summary>Invites the friend of that id to the game: the invite is written to the file.</summary>
		public static bool Invite(string friendId)
		{
			var file = Read();
			if (file == null || file["user"] == null || !GetFriends().Any(f => f.id == friendId))
				return false;
			var invites = file["invites"] as JsonArray ?? (JsonArray)(file["invites"] = new JsonArray());
			if (!invites.Any(i => (string)i == friendId))
				invites.Add(friendId);
			File.WriteAllText(path, file.ToJsonString());
			Debug.Log("Social network: invited " + friendId);
			return true;
		}
	}
}
