/*
 * Shows the player's level and experience, and crops a fill sprite to show progress within the
 * current level using the Tables.Levels thresholds. A level change also refreshes the experience
 * display.
 */
using System;
using LitJson;
using PPTech;
using UnityEngine;
using BravelandOnline.Core;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

namespace BravelandOnline
{
	public class PlayerXPBar : MonoBehaviour
	{
		private const int MaxSize = 6;

		public TextMesh levelText;
		public TextMesh xpText;
		public PPCroppedSprite xpFill;

		private void Start()
		{
			HandleXPChanged(Player.current);
			HandleLevelChanged(Player.current);
		}

		private void OnEnable()
		{
			Player.current.onXPChanged.AddListener(HandleXPChanged);
			Player.current.onLevelChanged.AddListener(HandleLevelChanged);
		}

		private void OnDisable()
		{
			Player.current.onXPChanged.RemoveListener(HandleXPChanged);
			Player.current.onLevelChanged.RemoveListener(HandleLevelChanged);
		}

		private void HandleLevelChanged(Player p)
		{
			levelText.text = p.level.ToString();
			HandleXPChanged(p);
		}

		private void HandleXPChanged(Player p)
		{
			// Both numbers are cumulative totals. Reading Levels[level - 1] expects the level to
			// be at least 1.
			xpText.text = ChangeTextXp(p.xp.ToString()) + "/" + ChangeTextXp(Tables.Levels[p.level].XP.ToString());

			int maxXp = Tables.Levels[p.level].XP - Tables.Levels[p.level - 1].XP;
			int xp = Mathf.Max(0, Mathf.Min(maxXp, p.xp - Tables.Levels[p.level - 1].XP));

			var area = xpFill.GetSpriteArea();
			// Progress is clamped to the level's span and the unearned part is cropped from the
			// right, e.g. width 200, span 100 and progress 25 crop 150.
			xpFill.crop.right = Mathf.FloorToInt(area.width * (maxXp - xp) / maxXp);
			xpFill.UpdateCrop();
		}

		/// <summary>
		/// Strings over six characters lose their last three digits and gain "K", truncating rather
		/// than rounding: "1234567" becomes "1234K".
		/// </summary>
		public static string ChangeTextXp(string text)
		{
			if (text.Length > MaxSize)
			{
				return text.Substring(0, text.Length - 3) + "K";
			}
			return text;
		}


	}

}
