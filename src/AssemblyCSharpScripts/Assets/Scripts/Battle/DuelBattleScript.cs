/*
 * Runs a duel against one enemy and settles its outcome with the server. On load it records a
 * pending duel with a fresh random id on the current player and waits for the save to finish
 * before the base class loads. On show it plays a league animation and waits until that object is
 * gone. When the result is configured, the static ConfigureBattleResult writes the outcome into
 * the pending duel and reports it remotely. It then clears the pending duel and stores the rating
 * delta, prestige delta and end popup on BattleResult.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using LitJson;

namespace BravelandOnline
{
	public class DuelBattleScript : DuelBattleScriptBase
	{
		/// <summary>
		/// Enemy id copied into the pending duel and sent to the server; when it is zero,
		/// ConfigureBattleResult makes no remote request and both deltas stay null.
		/// </summary>
		public int enemyId;
		/// <summary>
		/// Token shared with the player's pending duel; ConfigureBattleResult only updates or
		/// clears a pending duel that still carries this value, so a duel replaced by a newer one
		/// is left untouched.
		/// </summary>
		public int randomId;
		public int league;

		/// <summary>
		/// An existing pending duel is cleared and reused, so the player holds at most one at a
		/// time.
		/// </summary>
		protected override IEnumerator OnLoaded()
		{
			Player p = Player.current;
			if (p.pendingDuel == null)
			{
				p.pendingDuel = new PlayerPendingDuel();
			}
			else
			{
				p.pendingDuel.Clear();
			}

			p.pendingDuel.enemyId = enemyId;
			p.pendingDuel.win = false;
			// Range with int bounds excludes int.MaxValue from the result; the same value goes to
			// the field and the pending duel.
			randomId = p.pendingDuel.randomId = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			p.shouldSave = true;
			// The save runs with win already set to false and is awaited frame by frame, so the
			// saved record of the duel exists before the base class loads the battle.
			ISaveManagerSaveResult save = SaveManager.current.Save(p, true);
			while (!save.IsCompleted)
			{
				yield return null;
			}

			BattleScene.current.showEncountered = false;
			// The base coroutine is stepped by hand so its yields pass through this one; a null
			// base result is skipped.
			IEnumerator baseLoaded = base.OnLoaded();
			if (baseLoaded != null)
			{
				while (baseLoaded.MoveNext())
				{
					yield return baseLoaded.Current;
				}
			}
		}

		protected override IEnumerator OnShow()
		{
			IEnumerator baseShow = base.OnShow();
			if (baseShow != null)
			{
				while (baseShow.MoveNext())
				{
					yield return baseShow.Current;
				}
			}
			LeagueAnimation leagueAnimation = Instantiate(BattleScene.current.leagueAnimationPrototype);
			leagueAnimation.transform.position = new Vector3(0, 0, 5);
			leagueAnimation.league = league;
			// A destroyed Unity object converts to false, so this loop ends when the animation
			// destroys itself.
			while (leagueAnimation)
			{
				yield return null;
			}
		}

		protected override IEnumerator OnConfigureBattleResult()
		{
			IEnumerator baseConfigure = base.OnConfigureBattleResult();
			if (baseConfigure != null)
			{
				while (baseConfigure.MoveNext())
				{
					yield return baseConfigure.Current;
				}
			}
			// This path always reports an offline duel with rating counted and zero kills.
			IEnumerator enumerator =
				DuelBattleScript.ConfigureBattleResult(enemyId, randomId, false, false, 0);
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		public static IEnumerator ConfigureBattleResult(
			int enemyId,
			int pendingRandomId,
			bool online,
			bool ignoreRating,
			int kills)
		{
			var delta = default(int?);
			var prestigeDelta = default(int?);

			// Loss factor is the dead share of the enemy army's leadership, for example 300 dead
			// of 1200 gives 0.25; an army with no leadership gives 0 instead of dividing by zero.
			var full = BattleConfiguration.CalcFullLeadership(BattleScene.current.cpuPlayer.totalArmy);
			var enemyLossFactor = Mathf.Abs(full) > Mathf.Epsilon
				? BattleConfiguration.CalcDeadLeadership(BattleScene.current.cpuPlayer.totalArmy) / full
				: 0;
			
			Player p = Player.current;
			// All three keys must match, so a result for another enemy, mode or random id never
			// overwrites the pending duel.
			if (p.pendingDuel != null
			    && p.pendingDuel.enemyId == enemyId
			    && p.pendingDuel.isOnline == online
			    && p.pendingDuel.randomId == pendingRandomId)
			{
				p.pendingDuel.win = BattleResult.win;
				p.pendingDuel.ignoreRating = ignoreRating;
				p.pendingDuel.kills = kills;
				p.pendingDuel.enemyLossFactor = enemyLossFactor;
			}

			if (enemyId != 0)
			{
				LoadingPopup loading = LoadingPopup.Create(
					Localization.GetMessage("NewGameScreen.Connection"),
					0.5f,
					1f
				);

				using (RemoteRequestSecure request = Remote.current.EndDuel(
					       new RemoteEndDuelData
					       {
						       enemyId = enemyId,
						       win = BattleResult.win,
						       isOnline = online,
						       ignoreRating = ignoreRating,
						       kills = kills,
						       enemyLossFactor = enemyLossFactor
					       })
				      )
				{
					// The request is polled once per frame until it leaves the Working state.
					while (request.status == RemoteRequestStatus.Working)
					{
						yield return null;
					}

					if (request.status == RemoteRequestStatus.Success)
					{
						delta = request.result.IntOrNull("delta");
						prestigeDelta = request.result.IntOrNull("prestigeDelta");
					}

					// A server reply of "invalid_duel" clears the pending duel just like a
					// success; any other failure leaves it on the player.
					if (request.status == RemoteRequestStatus.Success
					    || (request.error != null && request.error.code == "invalid_duel"))
					{
						if (p.pendingDuel != null
						    && p.pendingDuel.enemyId == enemyId
						    && p.pendingDuel.isOnline == online
						    && p.pendingDuel.randomId == pendingRandomId)
						{
							p.pendingDuel = null;
						}
					}
				}

				// Waits until the popup object is destroyed before the deltas are published.
				loading.Close();
				while (loading)
				{
					yield return null;
				}
			}

			BattleResult.isPvpBattle = online;
			BattleResult.prestigeDelta = prestigeDelta;
			BattleResult.ratingDelta = delta;
			
			// Raid boss battles use the general end popup; all other duels use the duel popup.
			BattleResult.battleEndPopupPrototype = BattleScene.current.isRaidbossBattle
				? Resources.Load<BattleEndPopup>("Prefabs/BattleEndPopup")
				: Resources.Load<BattleEndPopup>("Prefabs/BattleEndDuelPopup");
		}
	}
}
