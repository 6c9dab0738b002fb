using System;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	// The battle resolved without being fought, for diamonds: won with the configuration's chance, rewarded as an
	// auto battle is; the battle's event on the map hears the result as after a fought battle.
	public class AutoBattlePopup : Popup
	{
		public PPButtonBase closeButton;
		public PPButtonBase startButton;
		public PPTextMesh costLabel;
		public PPTextMesh chanceLabel;

		public BattleConfiguration battleConfig;
		public Action<bool> onAutoBattle;

		AutoBattleConfiguration _config;

		protected override void OnConfigure()
		{
			battleConfig.GetAutoBattleConfiguration(out _config);
			costLabel.text = _config.cost.ToString();
			chanceLabel.text = Mathf.RoundToInt(_config.chance * 100) + "%";
			closeButton.Tap = CloseHandler;
			startButton.Tap = OnStartTap;
		}

		void OnStartTap(PPButtonBase b)
		{
			Player player = Player.current;
			if (!player.Spend(new GameCost(GameCurrency.Diamonds, _config.cost), "AutoBattle", battleConfig.category))
			{
				DiamondShopPopup.ShowNotEnough();
				return;
			}

			bool victory = UnityEngine.Random.value < _config.chance;
			AutoBattleReward reward;
			battleConfig.GetAutoBattleReward(victory, out reward);
			player.AddGold(reward.gold);
			player.AddXP(reward.xp);
			if (reward.itemResources != null)
				foreach (ItemResource resource in reward.itemResources)
					player.AddItemResource(resource);

			JObject log = new JObject { { "win", victory }, { "cost", _config.cost } };
			player.LogAction(battleConfig.FillAutoBattleLog(log), log);
			if (!string.IsNullOrEmpty(battleConfig.nodeName))
				WorldMap.NotifyEvent(battleConfig.nodeName, battleConfig.eventName, new JObject { { "win", victory }, { "auto", true }, { "finishedOn", DateTime.UtcNow } });
			player.Save(false);

			Close();
			if (onAutoBattle != null)
				onAutoBattle(victory);
			ShowResult(victory, reward);
		}

		// The outcome as the battle's end tells it: won or lost, and what a win brought.
		static void ShowResult(bool victory, AutoBattleReward reward)
		{
			string text = Localization.GetMessage(victory ? "BattleEnd.Victory" : "BattleEnd.Defeat");
			if (victory)
				text += "\n+" + new GameCost(GameCurrency.Gold, reward.gold) + "\n" + string.Format(Localization.GetMessage("BattleEnd.XP"), reward.xp);
			if (reward.itemResources != null)
				foreach (ItemResource resource in reward.itemResources)
					text += "\n+" + resource.amount + " " + Tables.ItemResources[Tables.FindItemResourceIndex(resource.id)].GetTitle();
			AlertPopup.Create(text);
		}
	}
}
