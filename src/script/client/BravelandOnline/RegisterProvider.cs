using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// A way to sign in, one for each RegisterType. This one is the game's own e-mail account: it logs in again with
	/// the session it was given; a new e-mail login goes through AuthenticateEmailPopup and Enter.
	/// </summary>
	public class RegisterProvider
	{
		public static readonly List<RegisterProvider> allProviders = new List<RegisterProvider>();

		public RegisterProvider(int type)
		{
			this.type = type;
		}

		public int type { get; private set; }

		public bool isInitialized { get; protected set; }

		/// <summary>Whether the player may choose it to sign in with.</summary>
		public virtual bool isAvailable { get { return true; } }

		public virtual bool hasFriends { get { return false; } }

		public virtual string trackingCode { get { return "email"; } }

		public static void Initialize()
		{
			if (allProviders.Count == 0)
			{
				allProviders.Add(new GuestRegisterProvider());
				allProviders.Add(new RegisterProvider(RegisterType.GamersChoice));
				allProviders.Add(new FBRegisterProvider());
			}
			foreach (var provider in allProviders)
				provider.isInitialized = true;
		}

		/// <summary>The provider of the type given; the guest one for a player not registered yet.</summary>
		public static RegisterProvider GetRegisterProvider(int type)
		{
			Initialize();
			return allProviders.Find(p => p.type == type) ?? allProviders[0];
		}

		public static int GetCountAvailableProvider()
		{
			Initialize();
			return allProviders.FindAll(p => p.isAvailable).Count;
		}

		public static int GetIdAvailableProvider(int index)
		{
			Initialize();
			return allProviders.FindAll(p => p.isAvailable)[index].type;
		}

		public static string GetText(int type)
		{
			return Localization.GetMessage("RegisterProvider.Type" + type);
		}

		public static string GetIcon(int type)
		{
			return "register_icon_" + type;
		}

		public static string GetIconBubble(int type)
		{
			return "register_bubble_" + type;
		}

		/// <summary>
		/// Logs the player in with the session token of the last game.
		/// </summary>
		public virtual RegisterProviderOperation Login(MonoBehaviour host, string oldSessionToken)
		{
			if (string.IsNullOrEmpty(oldSessionToken))
				return new RegisterProviderOperation().Complete(RegisterProviderOperationResult.UserNotFound);
			return Enter(host, Remote.current.Login(oldSessionToken));
		}

		/// <summary>
		/// Logs the player in with the account a login request answers, from the local save when it is that account's.
		/// </summary>
		public static RegisterProviderOperation Enter(MonoBehaviour host, RemoteRequestAuth request)
		{
			var operation = new RegisterProviderOperation();
			host.StartCoroutine(EnterCoroutine(request, operation));
			return operation;
		}

		private static IEnumerator EnterCoroutine(RemoteRequestAuth request, RegisterProviderOperation operation)
		{
			while (request.status == RemoteRequestStatus.Working)
				yield return null;
			if (request.error != null)
			{
				operation.Complete(request.error.code == "not_authenticated" ? RegisterProviderOperationResult.UserNotFound : RegisterProviderOperationResult.Error);
				yield break;
			}
			var saveData = SaveManager.current.Load();
			while (!saveData.IsCompleted)
				yield return null;
			if (!saveData.IsSuccessful || !saveData.HasData || saveData.SessionToken != Remote.current.remoteSessionToken)
				saveData = null;
			var login = Player.current.Login(saveData, request);
			while (login.MoveNext())
				yield return login.Current;
			operation.Complete(login.Result == PlayerLoginResult.OK ? RegisterProviderOperationResult.Success : RegisterProviderOperationResult.Error);
		}

		/// <summary>The friends of the player who play the game; only a social network knows them.</summary>
		public virtual RegisterProviderOperation GetAppUsersFriends(List<MyFriends> friends, MonoBehaviour host)
		{
			return new RegisterProviderOperation().Complete(RegisterProviderOperationResult.Error);
		}

		public virtual RegisterProviderOperation GetPhotoUser(MonoBehaviour host)
		{
			return new RegisterProviderOperation().Complete(RegisterProviderOperationResult.Error);
		}

		public virtual RegisterProviderOperation GetInvitees()
		{
			return new RegisterProviderOperation().Complete(RegisterProviderOperationResult.Error);
		}

		/// <summary>Invites the friend a city man stands for; without a social network there is no one to invite.</summary>
		public virtual void InviteFriends(CityMan man)
		{
		}

		/// <summary>Opens the game's group page that the config names.</summary>
		public virtual void JoinGameGroup()
		{
			PlatformUtilities.OpenUrl(GameConfig.gameGroupUrl);
		}

		/// <summary>Opens the page of the group of the maker's games that the config names.</summary>
		public virtual void JoinPlatformGroup()
		{
			PlatformUtilities.OpenUrl(GameConfig.platformGroupUrl);
		}

		/// <summary>Told when the server changes the player's registration.</summary>
		public virtual void RegistrationUpdated(int oldType, int newType, PlayerCache cache)
		{
		}
	}
}
