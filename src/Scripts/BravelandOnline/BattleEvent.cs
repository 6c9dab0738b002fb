/*
 * Runs a story campaign battle from a world map node once its cooldown allows it. FireUnlocked
 * first checks an unlock variable and an optional onFire script, either of which can cancel and
 * step the hero back. Otherwise it builds a CampaignBattleConfiguration and waits while the battle
 * start popup is open. The result arrives later through ProcessNotification. A loss may set a
 * cooldown and can lead to a shop offer. A win runs onComplete and then ProcessComplete, which
 * disables this event unless stayEnabled is set and enables the listed nodes and events. SetActive
 * binds player events while the event is visible, and SetActive or OnDestroy unbinds them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using System;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class BattleEvent : CooldownEvent
	{
		public const int MinCompensationRound = 2;
		/// <summary>
		/// Shared by every BattleEvent; ShouldSkipBattle returns false whenever this is None.
		/// </summary>
		public static BattleEventSkipBattles skipBattles;
		
		/// <summary>
		/// World map script coroutine run instead of the battle while the unlockKey variable is not
		/// yet true.
		/// </summary>
		private const string unlockNode = "ChatComingSoon";

		/// <summary>
		/// Name of a world map script coroutine started with this event as argument before the
		/// battle popup; it may call Cancel to abort.
		/// </summary>
		[WorldMapEvent(typeof(BattleEvent))]
		public string onFire;

		/// <summary>
		/// Script run after a win; it may set processManual to true before its first yield so that
		/// ProcessComplete waits until the script ends.
		/// </summary>
		[WorldMapEvent(typeof(BattleEvent))]
		public string onComplete;

		public bool stayEnabled;
		public Node[] enableNodes;
		public NodeEvent[] enableEvents;

		public string campaignId;
		public string battleId;
		[BattleArena]
		public string arena;
		public float battlePower;
		public float battlePowerLight;

		/// <summary>
		/// Reset to false just before onComplete starts, so only the current run's script can
		/// postpone completion.
		/// </summary>
		public bool processManual { get; set; }
		public bool isBoss;
		public bool disableBattleIcon;
		public bool coopBattle = true;
		
		protected bool _promptIfDifficult = true;
		
		/// <summary>
		/// Player cache variable that must be true before the battle opens; an empty key means no
		/// requirement.
		/// </summary>
		public string unlockKey;
		
		protected PPSprite _battleIcon;
		/// <summary>
		/// Fired with the win flag for every processed battle notification, whether won or lost.
		/// </summary>
		public static RalteNex.Event<bool> onReportBattleFinish = new RalteNex.Event<bool>();

		/// <summary>
		/// Player whose events were bound, kept so that the same player is unbound later even if
		/// Player.current changes.
		/// </summary>
		private Player _eventHolder;
		private bool _cancel;
		/// <summary>
		/// Guards ProcessComplete so that its node and event changes are applied once per instance.
		/// </summary>
		private bool _processed;
		
		
		public void Cancel()
		{
			_cancel = true;
		}
		
		public override AdventureBattleInfo GetAdventureBattleInfo()
		{
			return new AdventureBattleInfo
			{
				battleId = battleId,
				campaignId = campaignId,
				type = AdventureBattleType.Story
			};
		}
	
		protected override IEnumerator FireUnlocked()
		{
			_cancel = false;

			// A locked key always cancels, so onFire is skipped and the hero steps back after the
			// unlock script ends.
			if (!string.IsNullOrEmpty(unlockKey) && !Player.current.cache.vars.Bool(unlockKey,false))
			{
				yield return WorldMap.current.script.StartCoroutine(unlockNode, this);
				_cancel = true;
			}
			
			if (!_cancel && !string.IsNullOrEmpty(onFire))
			{
				yield return WorldMap.current.script.StartCoroutine(onFire, this);
			}
			
			if (_cancel)
			{
				stopExecution = true;
				node.map.StepBack();
				yield break;
			}
			
			// Difficulty is taken from the world map for this node, so the same battle can differ
			// between nodes.
			CampaignBattleConfiguration battleConfig = new CampaignBattleConfiguration(campaignId, battleId, arena, WorldMap.current.GetNodeDifficulty(node));
			
			battleConfig.nodeName = node.name;
			battleConfig.eventName = name;
			battleConfig.isCoopBattle = coopBattle;

			BattleStartPopup battlePopup = (BattleStartPopup)Popup.Spawn(WorldMap.current.battleStartPopupPrototype);
			
			battlePopup.battleConfig = battleConfig;
			
			// Closing the popup without fighting undoes the hero's move to this node.
			battlePopup.onCancel = () =>
			{
				stopExecution = true;
				node.map.StepBack();
			};
			
			
			// A destroyed Unity object compares as false, so this loop yields each frame until the
			// popup is gone.
			while (battlePopup)
				yield return null;
		}
		
		public override string FillCooldownLog(JObject log)
		{
			log["campaign"] = campaignId;
			log["battle"] = battleId;

			return "battle.campaign.cooldown";
		}

		/// <summary>
		/// Handles the server result for this battle; the win flag decides between the loss path
		/// and the completion path.
		/// </summary>
		public override IEnumerator ProcessNotification(JValue notification)
		{
			onReportBattleFinish.Fire(notification.Bool("win"));

			if(!notification.Bool("win"))
			{
				// Losses only start a cooldown from level 7 up. For example, a finishedOn time of
				// 10:00 plus AdventureCooldown gives the unlock time; if that moment has already
				// passed, no lock is set. A missing finishedOn counts from now.
				if(Player.current.level >= 7)
				{
					DateTime now = DateTime.UtcNow;
					DateTime finishOn = notification.DateTimeUtc("finishedOn",now);
					DateTime newTime = finishOn + Tables.AdventureCooldown;
					if(newTime > now)
					{
						unlockTimeUtc = newTime;
					}
				}
				// Steps back only if the hero is still standing on this node.
				if(node.map.hero.node == node)
				{
					node.map.StepBack();
				}

				Player.current.Save(false);
				AfterBattleOffer(false);
				yield break;
			}
			processManual = false;
			Coroutine tmp = null;
			if (!string.IsNullOrEmpty(onComplete))
			{
				tmp = WorldMap.current.script.StartCoroutine(onComplete, this);
			}
			// Completion normally runs before the script's first yield. If the script set
			// processManual, it runs after the script finishes instead, and the _processed guard
			// turns the second call into a no-op.
			if (!processManual)
			{
				ProcessComplete();
			}
			if (tmp != null)
			{
				yield return tmp;
			}
			ProcessComplete();
			Player.current.Save(false);
		}

		public void ProcessComplete()
		{
			if (_processed) return;
			_processed = true;
			
			if (!stayEnabled)
				isEnabled = false;
			
			if (enableNodes != null)
			{
				foreach (var n in enableNodes)
				{
					if (n == null) continue;
					n.isEnabled = true;
				}
			}
			
			if (enableEvents != null)
			{
				foreach (NodeEvent e in enableEvents)
				{
					if (e == null) continue;
					e.isEnabled = true;
				}
			}
		}

		/// <summary>
		/// Binding follows visibility. The player is bound only once while the event is visible and
		/// unbound as soon as it is hidden.
		/// </summary>
		public override void SetActive(bool active)
		{
			base.SetActive(active);

			if (isVisible)
			{
				RefreshIcon();
				
				if (_eventHolder == null)
				{
					_eventHolder = Player.current;
					BindPlayerEvents(_eventHolder);
				}
			}
			else if (_eventHolder != null)
			{	
				UnbindPlayerEvents(_eventHolder);
				_eventHolder = null;
			}
		}

		public override string GetSpotSprite()
		{
			if(!string.IsNullOrEmpty(unlockKey) && !Player.current.cache.vars.Bool(unlockKey,false))
			{
				return "spot_active";
			}
			// An unlocked boss shows the boss spot, an unlocked battle shows the normal battle
			// spot, and an event on cooldown shows the active spot.
			return isUnlocked ? isBoss ? "spot_battle_boss" : "spot_battle" : "spot_active";
		}
		
		protected override void Awake()
		{
			// Creates an "Icon" child 90 units above the node and slightly in front of it on z.
			// The sprite is only added when disableBattleIcon is false, so RefreshIcon does
			// nothing without it.
			GameObject iconChild = new GameObject("Icon");
			Transform t = iconChild.transform;
			t.parent = transform;
			t.localPosition = new Vector3(0, 90, -0.01f);
			if (!disableBattleIcon)
			{
				_battleIcon = iconChild.AddComponent<PPSprite>();
				_battleIcon.scale = new Vector2(0.8f, 0.8f);
				_battleIcon.spriteBundle = WorldMap.current.objsBundle;
			}
			
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
			
			RefreshIcon();
			
			PPSprite sp = GetComponent<PPSprite>();
			if(sp)
			{
				// The node's own sprite is fully transparent until the unlock variable is set.
				if(!string.IsNullOrEmpty(unlockKey) && !Player.current.cache.vars.Bool(unlockKey,false))
				{
					sp.opacity = 0;
				}else
				{
					sp.opacity = 1;
				}
			}

		}
		
		protected virtual bool ShouldSkipBattle()
		{
			// Skipping needs both power values above zero and a skip mode other than None.
			return battlePower > 0 && battlePowerLight > 0 && skipBattles != BattleEventSkipBattles.None;
		}

		protected virtual float GetBattlePower()
		{
			return battlePower;
		}

		protected virtual void BindPlayerEvents(Player player)
		{
			
		}

		protected virtual void UnbindPlayerEvents(Player player)
		{
			
		}

		protected override void OnDestroy()
		{
			if (_eventHolder != null)
			{
				UnbindPlayerEvents(_eventHolder);
				_eventHolder = null;
			}
			
			base.OnDestroy();
		}

		private void OnEquippedArmyChanged(object sender, EventArgs e)
		{
			RefreshIcon();
		}

		/// <summary>
		/// Picks the first BattleDanger entry whose factor is at least the ratio in wid, and falls
		/// back to the last entry. For example, with factors 0.5, 1.2 and 2 and a ratio of 1, the
		/// 1.2 entry's icon plays. The last entry's factor is never tested.
		/// </summary>
		protected virtual void RefreshIcon()
		{
			if (_battleIcon)
			{
				if(string.IsNullOrEmpty(unlockKey) || Player.current.cache.vars.Bool(unlockKey,false))
				{
					float wid = 1;
					
					for(int i = 0;i < Tables.BattleDanger.Length - 1;++i)
					{
						if(wid <= Tables.BattleDanger[i].factor)
						{
							_battleIcon.Play(Tables.BattleDanger[i].icon);
							return;
						}
					}
					_battleIcon.Play(Tables.BattleDanger[Tables.BattleDanger.Length - 1].icon);
				}
			}
			
		}

		/// <summary>
		/// Suggests improving the army after a loss, for players of level 3 to 8 only. It also
		/// needs the camp shop node to exist, be enabled and have a non-empty shop, and at most one
		/// offer is made per hour.
		/// </summary>
		public static void AfterBattleOffer(bool win)
		{
			if (win || Player.current.level < 3 || Player.current.level > 8)
			{
				return;
			}

			Node nodeCamp = WorldMap.current.FindNode("1_7_1_shop");
			ShopEvent shopInCamp = WorldMap.current.FindEvent("1_7_1_shop", "Shop") as ShopEvent;
			if (nodeCamp == null || shopInCamp == null || shopInCamp.isEmptyShop() || !nodeCamp.isEnabled)
			{
				return;
			}
			
			if (Player.current.variables.ContainsKey("timeLastOpenWorldShop"))
			{
				DateTime timeLastOpenWorldShop = Player.current.variables.DateTime("timeLastOpenWorldShop");
				if ((DateTime.Now - timeLastOpenWorldShop).TotalSeconds <= 3600)
				{
					return;
				}
			}
			
			bool updated = false;
			
			// Scans picked unit slots 0 to 49. The offer is made if any unit has fewer creatures
			// than its metadata maximum.
			for (int i = 0; i < 50; i++)
			{
				PlayerUnitData unit = Player.current.GetPickedUnit(i);
				if (unit == null) continue;
				CreatureMetadata meta = CreatureMetadata.Find(unit.name);
				if (meta != null && unit.amount < meta.GetMaxCreatures())
				{
					updated = true;
				}
			}

			if (!updated)
			{
				return;
			}

			// The time is stored before the prompt appears, so declining still blocks another
			// offer for an hour.
			Player.current.variables["timeLastOpenWorldShop"] = DateTime.Now;
			
			PromptPopup prompt = PromptPopup.Create(Localization.GetMessage("BattleEvent.ImproveArmy"), 1f, 1f);

			prompt.onResult = pop =>
			{
				if (pop.result == PromptPopupResult.Yes)
				{
					WorldMap.current.TapNode(nodeCamp, false);
				}
			};
		}
	}
}
