/*
 * A battle start popup for survival dungeons. It builds the enemy panel with a count and shows the
 * gold reward as a percentage range of the dungeon's gold.
 */
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class DungeonSurvivalBattleStartPopup : BattleStartPopup
	{
		public int count;
		
		protected override void ConfigureEnemyPanel()
		{
			// panel5Prototype must produce a DungeonSurvivalBattleStartPanel, since the direct
			// cast below throws otherwise.
			BattleStartPanel prototype5 = panel5Prototype as BattleStartPanel;
			_enemyPanel = Instantiate(prototype5) as BattleStartPanel;
			
			DungeonSurvivalBattleStartPanel panel = (DungeonSurvivalBattleStartPanel)_enemyPanel;
			// Set before Configure so that the labels show it.
			panel.count = count;
			
			Utilities.AttachTo(_enemyPanel.transform, enemyPanel.transform, Vector3.zero);
			_enemyPanel.opacityController.opacityController = opacityController;
			
			_enemyPanel.Configure(enemyUnitPrototype, false, true);
			_enemyPanel.Set(battleConfig.GetEnemySlot);
		}

		protected override void ConfigureRewardLabel()
		{
			int minGold = (battleConfig as DungeonSurvivalBattleConfiguration).GetPossibleMinGold();
			int maxGold = (battleConfig as DungeonSurvivalBattleConfiguration).GetPossibleMaxGold();
			int typeGold = (battleConfig as DungeonSurvivalBattleConfiguration).GetPossibleDungeonGold();
			
			// Both bounds are percentages of the dungeon gold and are passed through
			// Utilities.CeilTo with 10 before display. For example, 30 and 90 out of 120 give 25
			// and 75.
			int percentMinGold = Mathf.RoundToInt(100f * minGold / typeGold);
			int percentMaxGold = Mathf.RoundToInt(100f * maxGold / typeGold);
			
			percentMinGold = Utilities.CeilTo(percentMinGold ,10);
			percentMaxGold = Utilities.CeilTo(percentMaxGold,10);
			rewardLabel.text = string.Format(Localization.GetMessage("DungeonSurvivalBattleStartPopup.GoldPercent2"), percentMinGold, percentMaxGold);
		}

		private int GetRoundTen(int x)
		{
			if(x % 10 == 0)
				return x;
			else
				return x + (10 - x % 10);
		}
	}
}
