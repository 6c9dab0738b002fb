/*
 * Base for chests, plus shared static helpers that turn chest results into logs, append xp results
 * and apply results to the player. GetResultsLog builds one log entry per result and, when a
 * top-level log is passed, also adds each entry's gold, diamonds and xp into it.
 */
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;
using RalteNex;

namespace BravelandOnline.Core
{
	public abstract class Chest
	{
		public abstract string id { get; }

		public abstract string GetAdjective();

		public virtual void Step(float dt)
		{
		}

		public virtual void WriteJson(JObject data)
		{
		}

		public virtual void ReadJson(JObject data)
		{
		}

		public static void FillLog(JObject log, List<ChestResult> results)
		{
			log["results"] = GetResultsLog(results, log);
		}

		public static JArray GetResultsLog(List<ChestResult> results, JObject topLevelLog = null)
		{
			var array = new JArray(results.Count);
			for (int i = 0; i < results.Count; ++i)
			{
				var entry = results[i].GetLog();
				array.Add(entry);
				if (topLevelLog != null)
				{
					int a = entry.Int("gold");
					if (a != 0)
						topLevelLog["gold"] = ((JValue)topLevelLog).Int("gold") + a;
					a = entry.Int("diamonds");
					if (a != 0)
						topLevelLog["diamonds"] = ((JValue)topLevelLog).Int("diamonds") + a;
					a = entry.Int("xp");
					if (a != 0)
						topLevelLog["xp"] = ((JValue)topLevelLog).Int("xp") + a;
				}
			}
			return array;
		}

		/// <summary>
		/// Xp is the sum of amount * leadership * leadToExp over unit results only; for example, 10
		/// units of leadership 5 at 0.5 give 25 before the battle recalculation.
		/// </summary>
		public static void AddXPResult(List<ChestResult> result, float leadToExp)
		{
			float xpValue = 0;
			for (int i = 0; i < result.Count; ++i)
			{
				var unit = result[i] as ChestResultUnit;
				if (unit == null)
					continue;
				xpValue += unit.amount * unit.creature.leadership * leadToExp;
			}
			int xp = BattleScene.RecalculateBattleResultXP(Mathf.RoundToInt(xpValue));
			result.Add(new ChestResultXP(xp));
		}

		public static void AddPremiumXPResult(List<ChestResult> result, float coef)
		{
			int level = GlobalSingleton<Player>.current.level;
			// Needs a previous level in the table. At level 2, with Levels[1].XP 400, Levels[2].XP
			// 1000 and coef 1, 600/200 rounds up to 3, giving 300. Otherwise this falls back to
			// unit-based xp at 0.5.
			if (0 < level && level < Tables.Levels.Length)
			{
				float xpRequired = Tables.Levels[level].XP - Tables.Levels[level - 1].XP;
				float xpValue = Mathf.Ceil(xpRequired * coef / (level * 100)) * 100;
				int xp = BattleScene.RecalculateBattleResultXP(Mathf.RoundToInt(xpValue));
				result.Add(new ChestResultXP(xp));
			}
			else
				AddXPResult(result, 0.5f);
		}

		public static void ApplyChestResult(List<ChestResult> list)
		{
			if (list == null)
				return;
			for (int k = 0; k < list.Count; ++k)
				list[k].Apply();
		}
	}
}
