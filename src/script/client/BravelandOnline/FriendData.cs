/*
 * Friend record: invName, id, isFemale flag, and normal and large avatar URLs.
 */
namespace BravelandOnline
{
	public struct FriendData
	{
		public string	invName;
		public string id;
		public bool isFemale;
		public string avaUrlNormal;
		public string avaUrlLarge;
	}
}
