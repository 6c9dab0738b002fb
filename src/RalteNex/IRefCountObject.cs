namespace RalteNex
{
	/// <summary>
	/// An object shared by reference count: each Retain is matched by one Release.
	/// </summary>
	public interface IRefCountObject
	{
		IRefCountObject Retain();
		void Release();
	}
}
