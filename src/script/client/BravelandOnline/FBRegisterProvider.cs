/*
 * Signs in through SocialAccount and hands the server's social-login request to Enter. GetPlayers
 * sends the ids of the signed-in user's social friends to the server, reads back the players who
 * have game accounts, and completes the operation afterwards. GetAppUsersFriends adds those
 * players to the caller's list. GetInvitees keeps the friends who are not among them. With no user
 * signed in, each of these returns an operation that has already completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravelandOnline.Core;
using LitJson;
using SocialNetwork;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// Facebook sign-in: the user the social network has signed in plays with that user's account at the game's server;
	/// the user's friends who play are the duels' friends, the others are invited from the city.
	/// </summary>
	public class FBRegisterProvider : RegisterProvider
	{
		public FBRegisterProvider() : base(RegisterType.Facebook)
		{
		}

		public override string trackingCode { get { return "fb"; } }

		/// <summary>
		/// SignIn is called again on every read; this is true only while a user is signed in.
		/// </summary>
		public override bool hasFriends { get { return SocialAccount.SignIn() != null; } }

		public override RegisterProviderOperation Login(MonoBehaviour host, string oldSessionToken)
		{
			var user = SocialAccount.SignIn();
			if (user == null)
				return new RegisterProviderOperation().Complete(RegisterProviderOperationResult.UserNotFound);
			return Enter(host, Remote.current.SocialLogin(type, user.id, user.name, oldSessionToken));
		}

		public override RegisterProviderOperation GetAppUsersFriends(List<MyFriends> friends, MonoBehaviour host)
		{
			var operation = new RegisterProviderOperation();
			GetPlayers(operation, players =>
			{
				foreach (var player in players)
					friends.Add(new MyFriends { id = player.Int("id"), name = player.String("name"), rating = player.Int("rating"), clanId = player.Int("clanId"), clanName = player.String("clanName") });
			});
			return operation;
		}

		public override RegisterProviderOperation GetPhotoUser(MonoBehaviour host)
		{
			var user = SocialAccount.SignIn();
			var operation = new RegisterProviderOperation();
			// Only the name is filled; texture and imageUrl stay null.
			if (user == null)
				return operation.Complete(RegisterProviderOperationResult.Error);
			operation.name = user.name;
			return operation.Complete(RegisterProviderOperationResult.Success);
		}

		public override RegisterProviderOperation GetInvitees()
		{
			var operation = new RegisterProviderOperation();
			GetPlayers(operation, players =>
			{
				// playing holds the social ids of the friends who already play, so the filter
				// below keeps the rest.
				var playing = players.Select(p => p.String("socialId")).ToList();
				operation.data = SocialAccount.GetFriends().Where(f => !playing.Contains(f.id))
					.Select(f => new FriendData { id = f.id, invName = f.name, isFemale = f.isFemale }).ToArray();
			});
			return operation;
		}

		public override void InviteFriends(CityMan man)
		{
			SocialAccount.Invite(man.id);
		}

		// The accounts of the signed-in user's friends who play, as the game's server knows them.
		private void GetPlayers(RegisterProviderOperation operation, Action<JArray> read)
		{
			// Completes with Error at once, and the read callback never runs.
			if (SocialAccount.SignIn() == null)
			{
				operation.Complete(RegisterProviderOperationResult.Error);
				return;
			}
			Remote.current.GetSocialPlayers(type, SocialAccount.GetFriends().Select(f => f.id)).OnCompleted(r =>
			{
				if (r.status != RemoteRequestStatus.Success)
				{
					operation.Complete(RegisterProviderOperationResult.Error);
					return;
				}
				// read runs before Complete, so a caller that sees the operation completed finds
				// the list or the data already filled.
				read(r.result.Array("players"));
				operation.Complete(RegisterProviderOperationResult.Success);
			});
		}
	}
}
