using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// A sign-in provider's request: completed once it has a result; the user's name, photo or invitees on success.
	/// </summary>
	public class RegisterProviderOperation
	{
		public RegisterProviderOperationResult result { get; private set; }

		public bool IsCompleted { get { return result != RegisterProviderOperationResult.None; } }

		public bool IsSuccessful { get { return result == RegisterProviderOperationResult.Success; } }

		public string name { get; set; }

		public Texture2D texture { get; set; }

		public string imageUrl { get; set; }

		public FriendData[] data { get; set; }

		public RegisterProviderOperation Complete(RegisterProviderOperationResult result)
		{
			this.result = result;
			return this;
		}
	}
}
