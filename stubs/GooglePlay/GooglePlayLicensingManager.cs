// Google Play licensing stand-in: the licence can't be checked here, so the check always refuses.
using System;

namespace RalteNex.GooglePlay
{
	public class GooglePlayLicensingManager
	{
		static GooglePlayLicensingManager s_current;

		public static GooglePlayLicensingManager current
		{
			get { return s_current ?? (s_current = new GooglePlayLicensingManager()); }
		}

		public void CheckLicense(Action<bool> callback)
		{
			callback(false);
		}
	}
}
