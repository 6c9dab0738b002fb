/*
 * Abstract product list for a player: load state, billing permission, user id and products,
 * reference-counted through Retain and Release.
 */
namespace BravelandOnline
{
	public abstract class IapShowcase
		: RalteNex.IRefCountObject
	{
		public bool IsLoaded { get; protected set; }
		public bool IsSuccessful { get; protected set; }
		public bool IsAllowed { get; protected set; }
		public string UserId { get; protected set; }
		public IapShowcaseProduct[] Products { get; protected set; }
		public abstract IapShowcase Retain();
		/// <summary>
		/// Forwards the interface call to the typed Retain.
		/// </summary>
		RalteNex.IRefCountObject RalteNex.IRefCountObject.Retain(){ return Retain(); }
		public abstract void Release();
	}
}
