using System;
using LitJson;

namespace BravelandOnline.Core
{
	/// <summary>
	/// Exchange operation.
	/// </summary>
	public abstract class ExchangeOperation
	{
		/// <summary>
		/// Gets type id.
		/// </summary>
		/// <value>Type id.</value>
		public abstract int type { get; }

		/// <summary>
		/// Applies the operation to the player's resources.
		/// </summary>
		public abstract bool Apply();

		/// <summary>
		/// Reverts the operation on the player's resources.
		/// </summary>
		public abstract void Rollback ();
		
		/// <summary>
		/// Convert operation to JSON object.
		/// </summary>
		/// <returns>Operation data.</returns>
		public abstract JObject ToJson();
		
		/// <summary>
		/// Deserialize operation data from JSON object.
		/// </summary>
		/// <param name="json">Operation data.</param>
		public abstract void FromJson(JObject json);

		/// <summary>
		/// Determines whether specified json is this operation.
		/// </summary>
		/// <returns><c>true</c> if this is the operation; otherwise, <c>false</c>.</returns>
		/// <param name="json">JSON data.</param>
		public abstract bool IdentifiedByJson(JObject json);
		
		protected ExchangeOperation()
		{
		}

		/// <summary>
		/// Signs operation with current timestamp.
		/// </summary>
		/// <returns>The operation timestamp.</returns>
		public static long GetTimestamp()
		{
			// The timestamp is in 100-ns ticks since the Unix epoch, not seconds or milliseconds.
			// Example: one second after the epoch is 10,000,000. Operations use it as identity.
			return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
		}
		
		/// <summary>
		/// Confirm synchronization result with the game server.
		/// </summary>
		/// <param name="json">Result object.</param>
		/// <returns>The operation was successful.</returns>
		public virtual bool Consume(JObject json)
		{
			// By default any server result is accepted as success.
			return true;
		}
	}
}
