/*
 * Internal player summary: clan, name, locale, self flag, feature and ids.
 */
namespace BravelandOnline
{
	struct PlayerInfo
	{
		public string clanName;
		public string name;
		public string locale;
		public bool isSelf;
		public int feature;
		public int clanId;
		public int id;
	}
}
