/*
 * Popup that sells blessing time for diamonds and shows a live countdown of the remaining
 * blessing. Each of the three purchase handlers first asks for confirmation. On Yes it checks the
 * time cap before spending, so a refused purchase costs nothing. Next it takes the diamonds, adds
 * the time, refreshes the display, logs analytics and saves the player. Refresh starts the
 * per-frame countdown coroutine when a blessing is active, and stops it and shows the sales text
 * when none is. TimeCoroutine calls Refresh back once the time runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using RalteNex;
using BravelandOnline;
using BravelandOnline.Core;


/// <summary>
/// Blessing popup lets the player buy blessing time for diamonds.
/// </summary>
public class BlessingPopup : Popup {

	/// <summary>
	/// Durations in seconds: 86400 for a day, 604800 for a week, 2592000 for a 30-day month.
	/// </summary>
	public const float DayTime = 24 * 3600;
	public const float WeekTime = 7 * 24 * 3600;
	public const float MonthTime = 30 * 24 * 3600;
	/// <summary>
	/// Diamond prices for the three packages, sent as negative amounts in the buy.blessing log.
	/// </summary>
	public const int costDay = 70;
	public const int costWeek = 300;
	public const int costMonth = 650;
	/// <summary>
	/// Package identifiers passed to SpendDiamonds and written as the "type" field of the logs.
	/// </summary>
	public const string Day = "day";
	public const string Week = "week";
	public const string Month = "month";

	public PPButtonBase exitButton;
	public PPButtonBase dayButton;
	public PPButtonBase weekButton;
	public PPButtonBase monthButton;
	public PPTextMesh comment;

	private IEnumerator _timerCoroutine;

	protected override void OnConfigure() {
		exitButton.Tap = CloseHandler;
		dayButton.Tap = OnDayTap;
		weekButton.Tap = OnWeekTap;
		monthButton.Tap = OnMonthTap;
		Refresh ();
	}

	private void OnDayTap(PPButtonBase button) {
		PromptPopup.Create(String.Format(Localization.GetMessage("BlessingPopup.BuyBlessingFor"), Localization.GetMessage("Common.One"), Localization.GetMessage("Common.Day")), 1, 1).onResult = (PromptPopup p) => {
			if (p.result == PromptPopupResult.Yes) {
				if (!Player.current.blessing.CanAddTime(DayTime)) {
					// The cap shown is TimeSpan.FromSeconds(5184000).Days, which is 60 days.
					AlertPopup.Create( String.Format(Localization.GetMessage("BlessingPopup.CantBuyMoreThan"), TimeSpan.FromSeconds (30*24*3600 * 2).Days));
					return;
				}
				if (!Player.current.SpendDiamonds (costDay, "Blessing", Day)) {
					DiamondShopPopup.ShowNotEnough ();
					return;
				}
				// Read before AddTime so the log can report the time before and after the
				// purchase.
				var lastTime = Convert.ToInt32 (Player.current.blessing.time);
				LitJson.JObject data;
				// Checked before AddTime, so blessing.start is logged only when a blessing begins
				// from none, not when one is extended.
				if (!Player.current.blessing.hasBlessing) {
					data = new LitJson.JObject(3);
					data.Add("type", Day);
					data.Add("date", DateTime.Now);
					data.Add("timezone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString());
					Player.current.LogAction ("blessing.start", data);
				}
				Player.current.blessing.AddTime (DayTime);
				Refresh ();
				data = new LitJson.JObject(5);
				data.Add("type", Day);
				data.Add("diamonds", -costDay);
				data.Add("beforeTime", lastTime);
				data.Add("afterTime", Convert.ToInt32(Player.current.blessing.time));
				data.Add("timezone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString());
				Player.current.LogAction ("buy.blessing", data);
				Player.current.Save ();
			}
		};
	}

	private void OnWeekTap(PPButtonBase button) {
		PromptPopup.Create(String.Format(Localization.GetMessage("BlessingPopup.BuyBlessingFor"), "7",Localization.GetMessage("Common.DayPlural")), 1, 1).onResult = (PromptPopup p) => {
			if (p.result == PromptPopupResult.Yes) {
				if (!Player.current.blessing.CanAddTime(WeekTime)) {
					AlertPopup.Create( String.Format(Localization.GetMessage("BlessingPopup.CantBuyMoreThan"), TimeSpan.FromSeconds (30*24*3600 * 2).Days));
					return;
				}
				if (!Player.current.SpendDiamonds (costWeek, "Blessing", Week)) {
					DiamondShopPopup.ShowNotEnough ();
					return;
				}
				var lastTime = Convert.ToInt32 (Player.current.blessing.time);
				LitJson.JObject data;
				if (!Player.current.blessing.hasBlessing) {
					data = new LitJson.JObject(3);
					data.Add("type", Week);
					data.Add("date", DateTime.Now);
					data.Add("timezone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString());
					Player.current.LogAction ("blessing.start", data);
				}
				Player.current.blessing.AddTime (WeekTime);
				Refresh ();
				data = new LitJson.JObject(5);
				data.Add("type", Week);
				data.Add("diamonds", -costWeek);
				data.Add("beforeTime", lastTime);
				data.Add("afterTime", Convert.ToInt32(Player.current.blessing.time));
				data.Add("timezone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString());
				Player.current.LogAction ("buy.blessing", data);
				Player.current.Save ();
			}
		};
	}

	private void OnMonthTap(PPButtonBase button) {
		PromptPopup.Create(String.Format(Localization.GetMessage("BlessingPopup.BuyBlessingFor"), "30",Localization.GetMessage("Common.DayPlural")), 1, 1).onResult = (PromptPopup p) => {
			if (p.result == PromptPopupResult.Yes) {
				if (!Player.current.blessing.CanAddTime(MonthTime)) {
					AlertPopup.Create( String.Format(Localization.GetMessage("BlessingPopup.CantBuyMoreThan"), TimeSpan.FromSeconds (30*24*3600 * 2).Days));
					return;
				}
				if (!Player.current.SpendDiamonds (costMonth, "Blessing", Month)) {
					DiamondShopPopup.ShowNotEnough ();
					return;
				}
				var lastTime = Convert.ToInt32 (Player.current.blessing.time);
				LitJson.JObject data;
				if (!Player.current.blessing.hasBlessing) {
					data = new LitJson.JObject(3);
					data.Add("type", Month);
					data.Add("date", DateTime.Now);
					data.Add("timezone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString());
					Player.current.LogAction ("blessing.start", data);
				}
				Player.current.blessing.AddTime (MonthTime);
				Refresh ();
				data = new LitJson.JObject(5);
				data.Add("type", Month);
				data.Add("diamonds", -costMonth);
				data.Add("beforeTime", lastTime);
				data.Add("afterTime", Convert.ToInt32(Player.current.blessing.time));
				data.Add("timezone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString());
				Player.current.LogAction ("buy.blessing", data);
				Player.current.Save ();
			}
		};
	}

	/// <summary>
	/// The _timerCoroutine null check keeps repeated refreshes after extra purchases from starting
	/// a second countdown.
	/// </summary>
	void Refresh () {
		if (Player.current.blessing.hasBlessing) {
			if (_timerCoroutine == null) {
				StartCoroutine (_timerCoroutine = TimeCoroutine ());
			}
		} else {
			comment.text = Localization.GetMessage ("BlessingPopup.FastProgress");
			if (_timerCoroutine != null) {
				StopCoroutine (_timerCoroutine);
				_timerCoroutine = null;
			}
		}
	}

	IEnumerator TimeCoroutine () {
		for (;;) {
			float seconds = Player.current.blessing.time;
			if (seconds <= 0) {
				// Cleared before calling Refresh so that Refresh does not try to stop the
				// coroutine that is calling it.
				_timerCoroutine = null;
				Refresh ();
				yield break;
			}
			// Remaining time is rounded to whole seconds, so 3599.6 displays as 3600.
			int secondsCount = Mathf.RoundToInt (seconds);
			SetTime (secondsCount);
			yield return null;
		}
	}
		
	void SetTime (int seconds) {
		string time = Utilities.MakeTime (seconds);
		comment.text = String.Format(Localization.GetMessage("BlessingPopup.AvailableFor"), time);
	}
}
