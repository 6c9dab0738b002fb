/*
 * Runs a dungeon battle against a challenge hero. FireUnlocked and StartProcessNotification both
 * run onConfigure when challengeHeroData is missing, so the data is filled whether the player taps
 * the node or a result arrives first. The battle configuration is built once, from the dungeon
 * data, hero data and enemy army, then handed to the start popup, which is awaited until it
 * closes. OnBattleFinish only fires the static win event, and EndProcessNotification returns no
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class ChallengeHeroEvent : DungeonEvent
	{
		[WorldMapEvent(typeof(ChallengeHeroEvent))]
		public string onConfigure;

		public ChallengeHeroBattleStartPopup challengeHeroBattleStartPopupPrototype;
		public ChallengeHeroData challengeHeroData;
		
		public float enemySkinScaleX;
		public float enemySkinScaleY;
		
		public static RalteNex.Event<bool> onReportBattleFinish = new RalteNex.Event<bool>();

		protected override IEnumerator FireUnlocked()
		{
			if (challengeHeroData == null && !string.IsNullOrEmpty(onConfigure))
			{
				yield return node.map.script.StartCoroutine(onConfigure, this);
			}
			
			EnsureBattleConfig();
			
			battleConfig.nodeName = node.name;
			battleConfig.eventName = name;
			
			ChallengeHeroBattleStartPopup battlePopup = (ChallengeHeroBattleStartPopup)Popup.Spawn(challengeHeroBattleStartPopupPrototype);
			
			battlePopup.battleConfig = battleConfig;
			battlePopup.challengeHeroData = challengeHeroData;
			// Scale values are applied as given, so 1 on both axes keeps the panel's size.
			battlePopup.playerPanel.transform.localScale = new Vector3(enemySkinScaleX,enemySkinScaleY);
			battlePopup.onCancel = () =>
			{
				stopExecution = true;
				node.map.StepBack();
			};
			
			while (battlePopup)
				yield return null;
		}

		public override string FillCooldownLog(JObject log)
		{
			log["node"] = node.name;

			return "battle.challengeHero.cooldown";
		}

		protected override IEnumerator StartProcessNotification(JValue notification)
		{
			if (challengeHeroData == null && !string.IsNullOrEmpty(onConfigure))
			{
				yield return node.map.script.StartCoroutine(onConfigure, this);
			}
		}

		protected override IEnumerator OnBattleFinish(JValue notification)
		{
			onReportBattleFinish.Fire(notification.Bool("win"));
			return null;
		}

		protected override IEnumerator EndProcessNotification(JValue notification)
		{
			return null;
		}

		/// <summary>
		/// Builds the configuration only when none exists and hero data is present, then reports
		/// whether one now exists. Later calls reuse the first configuration.
		/// </summary>
		private bool EnsureBattleConfig()
		{
			bool wasNull = battleConfig == null;
			if (wasNull && challengeHeroData != null)
			{
				battleConfig = new ChallengeHeroBattleConfiguration(dungeonData,challengeHeroData, this, _enemyArmy);
			}

			return battleConfig != null;
		}
		
		
	}
}
