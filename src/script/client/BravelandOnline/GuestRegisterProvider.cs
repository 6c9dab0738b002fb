using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// Plays without registration: the last game's session, or a new guest account.
	/// </summary>
	public class GuestRegisterProvider : RegisterProvider
	{
		public GuestRegisterProvider() : base(RegisterType.Passive)
		{
		}

		public override bool isAvailable { get { return false; } }

		public override string trackingCode { get { return "guest"; } }

		public override RegisterProviderOperation Login(MonoBehaviour host, string oldSessionToken)
		{
			return Enter(host, Remote.current.Login(oldSessionToken));
		}
	}
}
