using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using LitJson;
using Debug = UnityEngine.Debug;

namespace RalteNex
{
	/// <summary>
	/// The platform's extras: analytics events (written to the log here), Google Play Games sign-in (not
	/// available here, so the player stays signed out), the install referrer (none here), the system's language
	/// and country, and a watch on the device clock being changed.
	/// </summary>
	public class PlatformExtrasManager : GlobalSingleton<PlatformExtrasManager>
	{
		const double ClockChangeSeconds = 60;

		public readonly PlatformExtrasData data = new PlatformExtrasData(CultureInfo.CurrentCulture);

		readonly Stopwatch _clock = Stopwatch.StartNew();
		DateTime _clockStartUtc = DateTime.UtcNow;

		public bool isSignedGames { get; private set; }

		public void SignIn()
		{
			Debug.Log("Google Play Games: sign-in is not available on this platform");
		}

		public void SignInSilently()
		{
			Debug.Log("Google Play Games: no signed-in account on this platform");
		}

		/// <summary>The parameters the store passed on install (utm_source...): none on this platform.</summary>
		public Dictionary<string, string> GetReferrerParameters()
		{
			return new Dictionary<string, string>();
		}

		/// <summary>
		/// When the device clock was moved since the last call (or the start), a log of the move; else null.
		/// </summary>
		public JObject GrabTimeChangedLog()
		{
			DateTime nowUtc = DateTime.UtcNow;
			DateTime expectedUtc = _clockStartUtc + _clock.Elapsed;
			double shift = (nowUtc - expectedUtc).TotalSeconds;
			if (Math.Abs(shift) < ClockChangeSeconds)
			{
				return null;
			}
			_clockStartUtc = nowUtc;
			_clock.Restart();
			var log = new JObject();
			log["expected"] = expectedUtc.ToString("o");
			log["actual"] = nowUtc.ToString("o");
			log["shift"] = (long)shift;
			return log;
		}

		public void TrackRegister()
		{
			Log("register");
		}

		public void LogLaunchGame()
		{
			Log("launch_game");
		}

		public void LogStartTutorial(string tutorial)
		{
			Log("start_tutorial", tutorial);
		}

		public void LogStartBattle(string campaign, string battle)
		{
			Log("start_battle", campaign, battle);
		}

		public void LogWinBattle(string campaign, string battle)
		{
			Log("win_battle", campaign, battle);
		}

		public void LogLoseBattle(string campaign, string battle)
		{
			Log("lose_battle", campaign, battle);
		}

		public void LogWinDungeon(string campaign, string dungeon)
		{
			Log("win_dungeon", campaign, dungeon);
		}

		public void LogStartDuel()
		{
			Log("start_duel");
		}

		public void LogWinDuel()
		{
			Log("win_duel");
		}

		public void LogUseUnits(string category, string levelGroup, string unit)
		{
			Log("use_units", category, levelGroup, unit);
		}

		public void LogUseSpell(string mode, string levelGroup, string spell)
		{
			Log("use_spell", mode, levelGroup, spell);
		}

		public void LogOffer(string offer, string action)
		{
			Log("offer", offer, action);
		}

		public void LogPurchase(string value, string type, string productId, string orderId, double price, string currency)
		{
			Log("purchase", value, type, productId, orderId, price.ToString(CultureInfo.InvariantCulture), currency);
		}

		public void LogPushFeedback()
		{
			Log("push_feedback");
		}

		public void LogOpenFeedback()
		{
			Log("open_feedback");
		}

		static void Log(string name, params string[] values)
		{
			Debug.Log("Analytics " + name + (values.Length > 0 ? " " + string.Join(" ", values) : string.Empty));
		}
	}
}
