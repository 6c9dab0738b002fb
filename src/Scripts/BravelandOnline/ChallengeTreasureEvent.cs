/*
 * Runs a chain of treasure challenge battles from one node. Progress is the count of won battles
 * in _numberBattle, which is saved as "numberBattle" in the config and restored by Configure. Fire
 * shows an alert and steps back once terminatorNode is enabled; otherwise the cooldown logic
 * applies. FireUnlocked and ProcessNotification both make sure challengeData exists, running
 * onConfigure and loading loot from the Data/Campaign resource. A win advances the count and,
 * after the last challenge, disables the event and runs OnComplete. A loss sets a cooldown.
 */
using System;
using System.Collections;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class ChallengeTreasureEvent : CooldownEvent
	{
		[WorldMapEvent(typeof(ChallengeTreasureEvent))]
		public string onConfigure;

		[WorldMapEvent(typeof(ChallengeTreasureEvent))]
		public string OnComplete;


		[WorldMapEvent(typeof(ChallengeTreasureEvent))]
		public string help;

		/// <summary>
		/// When this node is enabled the challenge counts as terminated; a null node never
		/// terminates it.
		/// </summary>
		public Node terminatorNode;

		[BattleArena]
		public string arena;
		
		public string nameTrophySprite;
		
		public Shop2ChestResultPopup resultPopupPrototype;

		public PPSpriteBundle bundleTreasure;
		
		public ChallengeTreasureBattleStartPopup challengeBattleStartPopupPrototype;

		/// <summary>
		/// Added to the finish time of a lost battle to get the next unlock time.
		/// </summary>
		public TimeSpan coolDown { get; set; }

		public ChallengeTreasureData challengeData { get; set; }

		public string campaignId;
		public string dungeonId;
		public bool autoStepBack = true;
		public string coinNameSprite;

		public override string coinSprite
		{
			get { return coinNameSprite; }
		}

		private ChallengeTreasureBattleConfiguration _battleConfig;
		/// <summary>
		/// Number of battles won so far, which is also the index of the next challenge.
		/// </summary>
		private int _numberBattle;

		public bool IsTerminated()
		{
			return terminatorNode && terminatorNode.isEnabled;
		}
		
		public override void Configure(JObject config)
		{
			base.Configure(config);
			_numberBattle = config.Int("numberBattle");
		}

		/// <summary>
		/// Termination is checked before the cooldown, so a terminated event shows its alert even
		/// while locked.
		/// </summary>
		public override IEnumerator Fire()
		{
			if (IsTerminated())
			{
				return TerminatedCoroutine();
			}

			return base.Fire();
		}

		private IEnumerator TerminatedCoroutine()
		{
			AlertPopup popup = AlertPopup.Create(Localization.GetMessage("ChallengeTreasureEvent.NewEnemiesNewLands"));
			while (popup) yield return null;
			node.map.StepBack();
		}

		protected override IEnumerator FireUnlocked()
		{
			if (challengeData == null && !string.IsNullOrEmpty(onConfigure))
			{
				// The onConfigure script is expected to assign challengeData; loot is attached
				// only on this path.
				yield return node.map.script.StartCoroutine(onConfigure, this);
				challengeData.loot = GetLootFromJson(campaignId, dungeonId);
			}

			if (challengeData == null)
			{
				throw new InvalidOperationException("No challenge data provided");
			}
			
			// Once every challenge is won, firing opens nothing.
			if (_numberBattle < challengeData.challenge.Length)
			{
				EnsureBattleConfig();
				
				_battleConfig.nodeName = node.name;
				_battleConfig.eventName = name;
			
				ChallengeTreasureBattleStartPopup battlePopup = (ChallengeTreasureBattleStartPopup)Popup.Spawn(challengeBattleStartPopupPrototype);
			
				battlePopup.battleConfig = _battleConfig;
				// The configuration is dropped when a battle starts, so the next fire rebuilds it
				// with the updated battle index.
				battlePopup.onBeforeStartBattle = OnBattleStart;
				battlePopup.countWinBattle = _numberBattle;
				battlePopup.challengeData = challengeData;
				battlePopup.NameTrophySprite = nameTrophySprite;
				
				battlePopup.onCancel = () =>
				{
					stopExecution = true;
					node.map.StepBack();
				};
				battlePopup.OnHelp = () =>
				{
					node.map.script.StartCoroutine(help, this);
				};					
				while (battlePopup)
					yield return null;
			}
		}

		public override string FillCooldownLog(JObject log)
		{
			log["node"] = node.name;
			log["num"] = _numberBattle;

			return "battle.campaign.treasure.cooldown";
		}

		public override IEnumerator ProcessNotification(JValue notification)
		{
			if (challengeData == null && !string.IsNullOrEmpty(onConfigure))
			{
				yield return node.map.script.StartCoroutine(onConfigure, this);
				challengeData.loot = GetLootFromJson(campaignId, dungeonId);
			}

			if (challengeData == null)
			{
				throw new InvalidOperationException("No challenge data provided");
			}
			
			// On a win, for example with three challenges and two already won, the count becomes 3
			// and the event is disabled. OnComplete is started without waiting for it.
			if(notification.Bool("win"))
			{
					configW["cleared"] = true;
					++_numberBattle;
					configW["numberBattle"] = _numberBattle;
					
					if (_numberBattle >= challengeData.challenge.Length)
					{
						isEnabled = false;
						
						if (!string.IsNullOrEmpty(OnComplete))
						{
							node.map.script.StartCoroutine(OnComplete, this);
						}
					}
					
			}
			else
			{
				// A missing finishedOn counts from now. The lock and the "notifyDungeon" flag are
				// set only if the new unlock time is still ahead.
				DateTime now = DateTime.UtcNow;
				DateTime finishOn = notification.DateTimeUtc("finishedOn",now);
				DateTime newTime = finishOn + coolDown;
				if(newTime > now)
				{
					unlockTimeUtc = newTime;
					configW["notifyDungeon"] = true;
				}
				WorldMap map = node.map;
				if (map.hero.node == node)
				{
					map.StepBack();
				}
			}
			
			Core.Player.current.Save(false);
			BattleEvent.AfterBattleOffer(notification.Bool("win"));
		}
		public override string GetSpotSprite()
		{
			// A terminated event shows the common spot, an unlocked one the battle spot, and a
			// locked one the active spot.
			return IsTerminated() ? "spot_common" : isUnlocked ? "spot_battle" : "spot_active";
		}
		/// <summary>
		/// Unlike the hero variant, this rebuilds the configuration on every call while data
		/// exists, so it always carries the current battle index.
		/// </summary>
		private bool EnsureBattleConfig()
		{
			if (challengeData != null)
			{
				_battleConfig = new ChallengeTreasureBattleConfiguration(challengeData, this, _numberBattle);
			}

			return _battleConfig != null;
		}
		
		private void OnBattleStart()
		{
			_battleConfig = null;
		}

		/// <summary>
		/// Reads the Data/Campaign text asset and follows campaigns, then campaignId, then
		/// dungeons, then dungeonId, then loot. The asset is loaded and parsed on each call.
		/// </summary>
		private ItemResourcesConfiguration GetLootFromJson(string campaignId, string dungeonId)
		{
			WeakReference dataW = null;
			JObject data;
			if (dataW == null || (data = (JObject) dataW.Target) == null)
			{
				string json = Resources.Load<TextAsset>("Data/Campaign").text;
				// A file without "campaigns" yields an empty object.
				data = JValue.FromJson(json).Object("campaigns") ?? new JObject();
				if(dataW == null) dataW = new WeakReference(data);
				else dataW.Target = data;
			}

			JObject camp = data.Object(campaignId);
			
			JObject dun = camp.Object("dungeons").Object(dungeonId);

			ItemResourcesConfiguration db = ItemResourcesConfiguration.FromJson(dun.Object("loot"));
			
			return db;
		}
	}
}
