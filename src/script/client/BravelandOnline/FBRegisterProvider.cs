using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// Facebook sign-in. Stand-in: Facebook can't be had here, so the player is never signed in with it.
	/// </summary>
	public class FBRegisterProvider : RegisterProvider
	{
		public FBRegisterProvider() : base(RegisterType.Facebook)
		{
		}

		public override string trackingCode { get { return "fb"; } }

		public override RegisterProviderOperation Login(MonoBehaviour host, string oldSessionToken)
		{
			return new RegisterProviderOperation().Complete(RegisterProviderOperationResult.UserNotFound);
		}
	}
}
