/*
 * Runs the pre-battle popup. OnConfigure builds the player and enemy panels from battleConfig,
 * lays out the icons of possible loot and wires the close, start, auto-battle and clan-battle
 * buttons. The player panel pages through presets 0 to 8 and is refreshed through a picked-units
 * listener, which is added in OnConfigure and removed in OnDestroy. A normal start needs a
 * non-empty preset and a star total of 15 or less. A clan battle runs as a chain of coroutines:
 * local checks, a server availability query, and optionally a paid cooldown reset before the
 * battle starts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using FTRuntime;
using System.Collections;
using LitJson;

using RalteNex;
using BravelandOnline.Core;
using System.Runtime.Versioning;

namespace BravelandOnline
{
	public class BattleStartPopup : Popup
	{
		public PPButtonBase closeButton;
		public PPButtonBase startButton;
		public BattleStartPanel panel5Prototype;
		public BattleStartPanel panel7Prototype;
		public Transform playerPanel;
		public Transform enemyPanel;
		public BattleStartUnit playerUnitPrototype;
		public BattleStartUnit enemyUnitPrototype;
		public PPTextMesh refillText;
		public PPTextMesh autoBattleCost;
		public PPTextMesh lootLabel;

		public PPTextMesh rewardLabel;

		public Shop2Popup shopPopupPrototype;
		public GameObject lootPanel;
		public PPSpriteBundle lootIconsBundle;
		public PPSprite lootDesign;
		public Transform lootIcons;
		public float lootIconsSpacing;

		public PPButtonBase autoButton;
		public AutoBattlePopup autoBattlePopupPrototype;
		public ArmySelectPopup armySelectPopupPrototype;

		public PPButtonBase clanBattleButton;

		[NonSerialized]
		public BattleConfiguration battleConfig;

		public Action onBeforeStartBattle;
		public Action onCancel;

		protected BattleStartPanel _playerPanel;
		protected BattleStartPanel _enemyPanel;

		/// <summary>
		/// Records whether the saved operation succeeded; ResetCooldown reads success after the
		/// save completes.
		/// </summary>
		class SaveResultHandler : ExchangeOperationSaveHandler
		{
			public bool success;

			public SaveResultHandler(ExchangeOperation op) : base(op)
			{
				success = false;
			}

			protected override void OnOperationSuccess(RemoteRequestSecure request, JObject obj)
			{
				success = true;
			}
		}

		protected virtual BattleStartPanel playerPanelPrototype
		{
			get
			{
				return panel5Prototype;
			}
		}

		protected override void OnConfigure()
		{
			ConfigureRefillText();
			ConfigurePlayerPanel();
			ConfigureEnemyPanel();
			ConfigureRewardLabel();

			// The item resources this battle can drop; an empty list hides the loot label and
			// shows lootDesign instead.
			List<string> drops = new List<string>();
			battleConfig.GetPossibleItemResources(drops);

			if(drops.Count > 0)
			{
				lootDesign.opacity = 0;
				lootLabel.opacity = 1;
				Vector3 pos = Vector3.zero;

				// Icons are placed right to left from x = 0, walking the list backwards so they
				// still read in list order. Example: a sprite area from -20 to 20 with spacing 5
				// puts the first icon at -20 and moves the cursor to -45, so the next identical
				// icon sits at -65.
				for (int i = drops.Count - 1; i >= 0; --i)
				{
					int itemIndex = Tables.FindItemResourceIndex(drops[i]);
					GameObject o = new GameObject(drops[i]);
					o.layer = base.gameObject.layer;
					Transform t = o.transform;
					t.parent = lootIcons;
					t.localScale = Vector3.one;
					PPSprite lootIcon = o.AddComponent<PPSprite>();
					lootIcon.spriteBundle = lootIconsBundle;
					lootIcon.startSprite = Tables.ItemResources[itemIndex].Icon;
					lootIcon.opacityController = this.opacityController;
					lootIcon.scale *= 0.85f;


					Rect spriteArea = lootIcon.GetSpriteArea();

					pos.x -= spriteArea.xMax;
					pos.x = Mathf.Round(pos.x);
					t.localPosition = pos;
					pos.x += spriteArea.xMin;
					pos.x -= lootIconsSpacing;
				}
			}
			else
			{
				lootLabel.opacity = 0;
				lootDesign.opacity = 1;
			}

			closeButton.Tap = (PPButtonBase b) =>
			{
				// `_playerPanel &&` uses Unity's object check; an empty preset blocks closing with
				// an alert.
				if (_playerPanel && _playerPanel.totalUnitsCount == 0)
				{
					AlertPopup.Create(RalteNex.Localization.GetMessage("ArmySelectPopup.EmptyPreset"));
					return;
				}

				if (onCancel != null)
				{
					onCancel();
				}

				Close();
			};

			startButton.Tap = (PPButtonBase b) =>
			{
				if (_playerPanel && _playerPanel.totalUnitsCount == 0)
				{
					AlertPopup.Create(RalteNex.Localization.GetMessage("ArmySelectPopup.EmptyPreset"));
					return;
				}

				// CheckUnitsPickedAtStars has already trimmed the squad when it returns false, so
				// closing the alert opens army selection for the player to rebuild the army.
				if (!CheckUnitsPickedAtStars())
				{
					AlertPopup.Create(RalteNex.Localization.GetMessage("BattleStartPopup.ArmyLimitStars")).onClose = (p) =>
					{
						Popup.Spawn(armySelectPopupPrototype);
					};
				}
				else
				{
					StartBattle();
				}
			};

			if (autoButton)
			{
				autoButton.IsEnabled = battleConfig.isAutoBattleAllowed;
				AutoBattleConfiguration autoConfig;
				if (autoBattleCost && battleConfig.GetAutoBattleConfiguration(out autoConfig))
					autoBattleCost.text = autoConfig.cost.ToString();

				autoButton.Tap = (PPButtonBase b) =>
				{
					if (!autoButton.IsEnabled)
						return;

					AutoBattlePopup popup = Popup.Spawn(autoBattlePopupPrototype) as AutoBattlePopup;
					popup.battleConfig = battleConfig;
					popup.onAutoBattle = (b1) =>
					{
						Close();
					};
				};
			}

			if (clanBattleButton)
			{
				// The clan button needs every one of these: no boss battle, level 7 or above, clan
				// help available, tutorial_spells set and a coop battle.
				clanBattleButton.IsEnabled = !battleConfig.IsBossBattle()
					&& Player.current.level >= 7
					&& Player.current.cache.vars.clanHelpAvailable
					&& Player.current.variables.Bool("tutorial_spells")
					&& battleConfig.isCoopBattle;

				clanBattleButton.Tap = OnClanBattleTap;
			}

			// RemoveListener in OnDestroy undoes this, so the player does not call back into a
			// destroyed popup.
			Player.current.onUnitsPickedChanged.AddListener(OnUnitsPickedChanged);
		}

		void OnClanBattleTap(PPButtonBase b)
		{
			StartCoroutine(TryStartBattle());
		}

		/// <summary>
		/// Each failed check shows its alert and stops, in this order: button disabled, no clan (id
		/// 0), candidate role, army stars. The server is queried only after all checks pass.
		/// </summary>
		IEnumerator TryStartBattle()
		{
			if (!clanBattleButton.IsEnabled)
				yield break;

			if (Player.current.cache.clans.id == 0)
			{
				AlertPopup.Create(Localization.GetMessage("BattleStartPopup.JoinClan"));
				yield break;
			}

			if (Player.current.cache.clans.role == ClanRole.Candidate)
			{
				AlertPopup.Create(Localization.GetMessage("BattleStartPopup.WaitJoin"));
				yield break;
			}

			if (!battleConfig.CheckArmyStars())
			{
				AlertPopup.Create(Localization.GetMessage("DuelStartPopup.NineStars"));
				yield break;
			}


			bool canStartRaidbossBattle = false;
			float seconds = 0f;
			string timeRemains = string.Empty;

			LoadingPopup loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"));

			using (RemoteRequestSecure r = Remote.current.CheckBossBattleAvailable())
			{
				while (r.status == RemoteRequestStatus.Working)
					yield return null;

				loader.Close();

				if (r.status == RemoteRequestStatus.Success)
				{
					canStartRaidbossBattle = r.result.Bool("canStartRaidbossBattle");

					DateTime current = r.result.DateTimeUtc("currentTime", DateTime.MinValue);
					DateTime available = r.result.DateTimeUtc("availableTime", DateTime.MinValue);
					// Seconds until the boss battle becomes available, measured on the server's
					// clock; a missing field falls back to DateTime.MinValue.
					seconds = (float)(available - current).TotalSeconds;
					timeRemains = RalteNex.Utilities.MakeTime((int)seconds);
				}
				else
				{
					AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
					yield break;
				}
			}

			if (!canStartRaidbossBattle)
			{
				yield return StartCoroutine(TryCooldown(timeRemains, seconds));
			}
			else
			{
				battleConfig.StartClanBattle();
			}
		}

		IEnumerator TryCooldown(string timeRemains, float seconds)
		{
			// The price rounds up: 600 seconds at 3 minutes per diamond gives 10 / 3 = 3.33, so 4
			// diamonds.
			int cost = Mathf.CeilToInt(seconds / 60 / Player.current.cache.vars.raidbossCooldownMinutesPerDiamond);
			string template = string.Format(Localization.GetMessage("RaidbossBattleStartPopup.Restart"), timeRemains);
			string msg = template + "\n" + string.Format(Localization.GetMessage("HeroItemsEnchantPopupButton.SpeedUp"),
							cost, cost.Decline(Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural")));

			PromptPopup prompt = PromptPopup.Create(-1, msg);
			// Any answer other than Yes ends the coroutine with nothing spent and the popup still
			// open.
			yield return prompt.WaitForResult();

			if (prompt.result == PromptPopupResult.Yes)
			{
				// A player who cannot afford the reset sees the not-enough notice, and the popup
				// then closes through the same path as a cancel.
				if (!Player.current.Check(new GameCost(GameCurrency.Diamonds, cost)))
				{
					DiamondShopPopup.ShowNotEnough();

					if (onCancel != null)
					{
						onCancel();
					}
					Close();
					yield break;
				}

				yield return StartCoroutine(ResetCooldown((int)seconds, cost));
			}
		}

		/// <summary>
		/// The server first reserves an exchange operation; the clan battle starts only after the
		/// player save also succeeds.
		/// </summary>
		IEnumerator ResetCooldown(int cooldown, int cost)
		{
			LoadingPopup loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"));

			RaidbossCooldownOperation operation =
				new RaidbossCooldownOperation(ExchangeOperation.GetTimestamp(), cooldown, cost, true);

			using (RemoteRequestSecure r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
			{
				while (r.status == RemoteRequestStatus.Working)
					yield return null;

				// An offline error shows the no-connection alert and any other error a generic
				// one; the loader closes on both before the coroutine stops.
				if (r.status != RemoteRequestStatus.Success)
				{
					if (r.error.CheckOffline())
						AlertPopup.Create(Localization.GetMessage("UnitRefill.NoConnection"));
					else
						AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));

					loader.Close();
					yield break;
				}

				// When the server returns its own copy of the operation, that copy replaces the
				// local one before it is added to the player.
				JObject receivedOperationJson = r.result.Object("exchangeOperation");
				if (receivedOperationJson != null)
				{
					operation = new RaidbossCooldownOperation(receivedOperationJson);
				}
			}

			Player.current.AddExchangeOperation(operation);
			SaveResultHandler handler = new SaveResultHandler(operation);
			SaveManager.current.OnStatusChanged += handler.StatusChangedHandler;
			var save = SaveManager.current.Save(Player.current);

			while (!save.IsCompleted)
			{
				yield return null;
			}

			loader.Close();

			// If the handler did not record success, the loader is closed and nothing else
			// happens.
			if (handler.success)
			{
				battleConfig.StartClanBattle();
			}
		}

		protected virtual void ConfigureEnemyPanel()
		{
			BattleStartPanel prototype = panel5Prototype;
			BattleSlotConfiguration config;

			// If enemy slot 5 or 6 is filled, panel7Prototype is used; config is only a probe here
			// and is then discarded.
			if (battleConfig.GetEnemySlot(5, out config) || battleConfig.GetEnemySlot(6, out config))
			{
				prototype = panel7Prototype;
			}

			_enemyPanel = GameObject.Instantiate<BattleStartPanel>(prototype);
			Transform t = _enemyPanel.transform;
			t.parent = enemyPanel;
			t.localScale = Vector3.one;
			t.localPosition = Vector3.zero;
			_enemyPanel.opacityController.opacityController = opacityController;
			// Enemy units are never clickable, and this panel hides the preset arrows and page
			// number.
			_enemyPanel.Configure(enemyUnitPrototype, false, true);
			_enemyPanel.Set(battleConfig.GetEnemySlot);
		}

		protected virtual void ConfigurePlayerPanel()
		{
			_playerPanel = GameObject.Instantiate<BattleStartPanel>(playerPanelPrototype);
			Transform t = _playerPanel.transform;
			t.parent = playerPanel;
			t.localScale = Vector3.one;
			t.localPosition = Vector3.zero;
			_playerPanel.selected = OnPlayerUnitTap;
			_playerPanel.opacityController.opacityController = opacityController;
			// Player units become clickable at level 3; their taps reach OnPlayerUnitTap.
			_playerPanel.Configure(playerUnitPrototype, Player.current.level >= 3, false);
			_playerPanel.Set(battleConfig.GetPlayerSlot);

			_playerPanel.leftButton.IsEnabled = Player.current.currentPreset > 0;
			_playerPanel.rightButton.IsEnabled = Player.current.currentPreset < 8;

			if (_playerPanel.leftButton != null)
			{
				_playerPanel.leftButton.Tap = (PPButtonBase b) => {
					// At preset 0 the label stays "1"; otherwise the preset is decremented and
					// shown one-based, so preset 3 becomes 2 and the label reads "3".
					_playerPanel.presetPage.text = Player.current.currentPreset == 0 ? "1" : (--Player.current.currentPreset + 1).ToString();
					_playerPanel.leftButton.IsEnabled = Player.current.currentPreset > 0;
					_playerPanel.rightButton.IsEnabled = Player.current.currentPreset < 8;

					_playerPanel.Set(battleConfig.GetPlayerSlot);

					OnChangePreset();
				};
			}

			if (_playerPanel.rightButton != null)
			{
				_playerPanel.rightButton.Tap = (PPButtonBase b) => {
					// This mirrors the left arrow: at preset 8 the label stays "9"; otherwise
					// preset 3 becomes 4 and the label reads "5".
					_playerPanel.presetPage.text = Player.current.currentPreset == 8 ? 9.ToString() : (++Player.current.currentPreset + 1).ToString();
					_playerPanel.leftButton.IsEnabled = Player.current.currentPreset > 0;
					_playerPanel.rightButton.IsEnabled = Player.current.currentPreset < 8;

					_playerPanel.Set(battleConfig.GetPlayerSlot);

					OnChangePreset();
				};
			}
		}

		protected virtual void ConfigureRefillText()
		{
			if( Player.current.level < 3 )
			{
				refillText.text = Localization.GetMessage("BattleStartPopup.EnterBattle");
			}
		}

		/// <summary>
		/// Subclass hook called after each arrow press, once the slots are refilled; the base does
		/// nothing.
		/// </summary>
		protected virtual void OnChangePreset()
		{
		}

		protected virtual void ConfigureRewardLabel()
		{
			if (rewardLabel)
			{
				rewardLabel.text = string.Empty;
			}
		}

		protected virtual void StartBattle()
		{
			if( onBeforeStartBattle != null )
			{
				onBeforeStartBattle();
			}

			BattleConfiguration.StartBattle( battleConfig );
		}

		protected override void OnDestroy()
		{
			onBeforeStartBattle = null;
			Player.current.onUnitsPickedChanged.RemoveListener(OnUnitsPickedChanged);
			base.OnDestroy();
		}

		/// <summary>
		/// Resyncs the slots, page label and arrows with Player.current's current preset.
		/// </summary>
		protected virtual void OnUnitsPickedChanged(Player player)
		{
			_playerPanel.Set(battleConfig.GetPlayerSlot);
			_playerPanel.presetPage.text = ((Player.current.currentPreset + 1).ToString());
			_playerPanel.leftButton.IsEnabled = Player.current.currentPreset > 0;
			_playerPanel.rightButton.IsEnabled = Player.current.currentPreset < 8;
		}

		void OnPlayerUnitTap( BattleStartPanel panel, BattleStartUnit unit )
		{
			// Below level 3 a unit tap does nothing; otherwise the shop opens, and a level-up
			// there closes this popup.
			if( Player.current.level >= 3 )
			{
				Shop2Popup popup = Popup.Spawn( shopPopupPrototype ) as Shop2Popup;
				popup.onLevelUp = OnLevelUp;
			}
		}

		void OnLevelUp()
		{
			Close();
		}

		/// <summary>
		/// Sums creature levels over picked slots 0 to 49, skipping creatures that are not found.
		/// If the sum is over 15, squad units are removed in slot order until it drops to 15 or
		/// less, and false is returned. Example: levels 5, 5, 4 and 3 sum to 17; removing the first
		/// leaves 12, so false.
		/// </summary>
		public static bool CheckUnitsPickedAtStars()
		{
			int stars = 0;

			for (int i = 0; i < 50; ++i)
			{
				var unitData = Player.current.GetPickedUnit(i);
				if (unitData == null) continue;

				CreatureMetadata creature = CreatureMetadata.Find(unitData.name);
				if (creature != null) stars += creature.level;
			}

			if (stars > 15)
			{
				for (int i = 0; i < 50 && stars > 15; ++i)
				{
					var unitData = Player.current.GetPickedUnit(i);
					if (unitData == null) continue;

					CreatureMetadata creature = CreatureMetadata.Find(unitData.name);
					if (creature == null) continue;

					Player.current.RemoveUnitFromSquad(unitData.name);

					stars -= creature.level;
				}

				return false;
			}

			return true;
		}
	}
}
