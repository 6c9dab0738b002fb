/*
 * Shows the level-up reward screen and grants the reward. OnConfigure fills the texts from the
 * level table for the next level, applies the pending level-up and saves; OnOpen plays the sound
 * and hooks up the button. On tap, players at level 8 or above get a chest rolled locally by
 * ConsumeChest. When that roll holds an Elite or Legend creature, it is sent to the server
 * instead, and an offline creature is used if the server is unreachable. Lower-level players may
 * instead reload the main scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using LitJson;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class LevelUpPopup : Popup
	{
		public PPTextMesh level;
		public PPTextMesh leadership;
		public PPTextMesh comment;

		[PPSoundAlias]
		public string sound;

		public PPButtonBase button;
		public PPTextMesh buttonText;

		public Shop2ChestResultPopup chestResultPopupPrototype;

		private PPSound _sound;
		private bool _locked;
		private bool _goToCity;

		/// <summary>
		/// Holds the chest rewards from the last roll. It is null after a server exchange or an
		/// error, which stops DoTap from spawning the result popup.
		/// </summary>
		private List<ChestResult> _chestResult;

		protected override void OnConfigure()
		{
			base.OnConfigure();

			Player player = Player.current;

			// The texts are filled before LevelUp runs, so the level about to be reached is shown,
			// capped at 50.
			int nextLevel = Mathf.Min(player.level+1, 50);

			this.level.text = nextLevel.ToString();

			if (!string.IsNullOrEmpty(Tables.Levels[nextLevel].SpecialButton))
			{
				this.buttonText.text = PPText.WrapRich(Localization.GetMessage("LevelUp." + Tables.Levels[nextLevel].SpecialButton), 14);
				// A special button moves the player to the city on tap unless the row sets
				// skipCity.
				this._goToCity = !Tables.Levels[nextLevel].skipCity;
			}

			if (!string.IsNullOrEmpty(Tables.Levels[nextLevel].Message))
			{
				this.comment.text = Localization.GetMessage("LevelUp." + Tables.Levels[nextLevel].Message);
			}

			this.leadership.text = Localization.GetMessageFormat("LevelUp.Leadership", 50.ToString());

			// The level changes only when ShouldLevelUp reports a pending level; the save runs in
			// either case.
			if (player.ShouldLevelUp() > 0)
			{
				player.LevelUp();
			}
			player.Save(false);

			// The sound is requested here and released in OnDestroy.
			this._sound = PPSoundManager.current.RequestSound(this.sound);
		}

		protected override void OnOpen()
		{
			base.OnOpen();

			PPSoundManager.current.PlaySound(this._sound);

			this.button.Tap = this.OnButtonTap;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			PPSoundManager.current.ReleaseSound(this._sound);
		}

		protected override void OnAppear()
		{
			base.OnAppear();
		}

		private void OnButtonTap(PPButtonBase button)
		{
			StartCoroutine(this.DoTap(button));
		}

		private IEnumerator DoTap(PPButtonBase button)
		{
			if (this._locked) {
				yield break;
			}
			// The flag stays set, so any later tap returns at once.
			this._locked = true;

			// The level read here is already the one raised by OnConfigure.
			if (Player.current.level >= 8) {
				yield return StartCoroutine( this.ConsumeChest() );

				// A null result means the server took the roll or the request failed, so no popup
				// is shown.
				if (this._chestResult != null) {
					Shop2ChestResultPopup popup = (Shop2ChestResultPopup)Popup.Spawn(chestResultPopupPrototype);
					popup.results = this._chestResult;

					Player.current.Save(false);
				}
			}
			else if (CityScreen.current || (this._goToCity && !CityScreen.current))
			{
				// This runs when a city screen exists or the level row asked for the city; the
				// scene reload takes the place of Close.
				Loader.LoadLevel("main");
				yield break;
			}

			this.Close();
		}

		const int CommonWeight = 1000;
		const int RareWeight = 200;
		const int EliteWeight = 40;
		const int LegendWeight = 4;

		private IEnumerator ConsumeChest() {
			var result = new List<ChestResult>();

			Player player = Player.current;

			// A cached value of zero counts as unset. With the defaults, level 10 gives -3000 +
			// 500 × 10 = 2000 gold, and level 5 gives -500, which is raised to 500.
			int goldBase = (player.cache.goldLevelUpBase != 0)?player.cache.goldLevelUpBase:-3000;
			int goldStep = (player.cache.goldLevelUpStep != 0)?player.cache.goldLevelUpStep:500;
			int gold = goldBase + goldStep * player.level;
			if (gold < 0) {
				gold = 500;
			}
			result.Add(new ChestResultGold(gold));

			var resourcesType = new Tables.ChestResourcesType() {id = "Small", countSlots = 2 };
			var resourceResult = Tables.GenerateChestResources(player, resourcesType, false);
			foreach(var r in resourceResult)
				result.Add(r);

			// The list is sorted ascending by rareness, so each rarity forms one contiguous run
			// that the binary searches below can bound.
			var availableCreatures = CreatureMetadata.FindFilterSortUnlocked(c => c.minLevel <= player.level && player.GetFaction(c.faction) != null && c.rareness <= CreatureRareness.Legend, (a, b) => (int)a.rareness - (int)b.rareness);

			// 1244 is the sum of the four weights. For example, r2 = 1100 fails the Common test,
			// becomes 100 and lands in Rare; r2 = 1243 becomes 3 after both subtractions and falls
			// through to Legend.
			int r2 = player.GetRandomValue(4, 0, 1244);
			int rarity;
			if (r2 < CommonWeight)
				rarity = (int)CreatureRareness.Common;
			else if ((r2 -= CommonWeight) < RareWeight)
				rarity = (int)CreatureRareness.Rare;
			else if ((r2 -= RareWeight) < EliteWeight)
				rarity = (int)CreatureRareness.Elite;
			else
				rarity = (int)CreatureRareness.Legend;

			// If no creature of the rolled rarity is unlocked, the loop steps down one rarity at a
			// time; if none is found at all, no unit is added.
			for(; rarity >= (int)CreatureRareness.Common; --rarity)
			{
				int start = Utilities.BinarySearchFirst(availableCreatures, rarity, (CreatureMetadata c, int v) => (int)c.rareness - v);
				if (start < 0)
					continue;

				// A negative result is the complement of the insertion point, so ~end gives the
				// index just past the run when no higher rarity is present.
				int end = Utilities.BinarySearchFirst(availableCreatures, rarity + 1, (CreatureMetadata c, int v) => (int)c.rareness - v);
				if (end < 0)
					end = ~end;

				if (end <= start)
					continue;

				int j = Player.current.GetRandomValue(4, start, end);
				CreatureMetadata creature = availableCreatures[j];

				result.Add(new ChestResultUnit(creature, 1));
				break;
			}

			_chestResult = new List<ChestResult>(result);

			for (int i = 0; i < this._chestResult.Count; ++i) {
				ChestResultUnit unit = this._chestResult[i] as ChestResultUnit;
				if (unit != null && unit.creature != null) {
					if (unit.creature.rareness == CreatureRareness.Elite || unit.creature.rareness == CreatureRareness.Legend) {
						// Elite and Legend rolls are not applied locally; the whole list is sent
						// as an exchange operation and ConsumeChest ends here.
						yield return Player.current.hostBehaviour.StartCoroutine(this.GenerateRemoteChestResult());
						yield break;
					}
				}
			}

			// On the local path, every reward is applied, logged under the id levelup and then
			// saved.
			for (int i = 0; i < result.Count; ++i) {
				this._chestResult[i].Apply();
			}
			JObject log = new JObject(2);
			log.Add("id", "levelup");
			log.Add("level", player.level);
			Core.Chest.FillLog(log, result);
			Player.current.LogAction("chest", log);
			Player.current.Save(false);
		}

		public IEnumerator GenerateRemoteChestResult() {
			LoadingPopup loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"), 0f, 1f);
			GameCost cost = new GameCost(GameCurrency.Gold, 0);
			// The rolled list is wrapped with a zero gold cost and a fresh timestamp.
			ChestOperation operation = new ChestOperation(ExchangeOperation.GetTimestamp(), ChestType.LevelUp, cost, 2, -1, this._chestResult);

			using (RemoteRequestSecure r = Remote.current.ReserveExchangeOperation(operation.ToJson())) {
				while (r.status == RemoteRequestStatus.Working) {
					yield return null;
				}
				if (r.status != RemoteRequestStatus.Success) {
					// An offline error keeps the roll but swaps the Elite and Legend creatures
					// locally; any other error drops the reward and shows an alert.
					if (r.error.CheckOffline()) {
						this.GenerateOfflineSlot();
					} else {
						this._chestResult = null;
						AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
					}
					loader.Close();
					yield break;
				}

				// When the server returns an operation, it replaces the local one before being
				// stored.
				JObject receivedOperationJson = r.result.Object("exchangeOperation");
				if (receivedOperationJson != null) {
					operation = new ChestOperation(receivedOperationJson);
				}
			}

			this._chestResult = null;

			Player.current.AddExchangeOperation(operation);
			// The loader stays open until the save task completes.
			var save = SaveManager.current.Save(Player.current, false);
			while (!save.IsCompleted) {
				yield return null;
			}

			loader.Close();
		}

		/// <summary>
		/// Each Elite or Legend unit is replaced with a creature from GenerateOfflineCreature, then
		/// the whole list is applied and logged as on the local path. _chestResult stays set, so
		/// DoTap shows the result popup.
		/// </summary>
		private void GenerateOfflineSlot() {
			for (int i = 0; i < this._chestResult.Count; ++i) {
				ChestResultUnit unit = this._chestResult[i] as ChestResultUnit;
				if (unit != null && unit.creature != null) {
					if (unit.creature.rareness == CreatureRareness.Elite || unit.creature.rareness == CreatureRareness.Legend) {
						this._chestResult[i] = new ChestResultUnit(Tables.GenerateOfflineCreature(), 1);
					}
				}
			}

			for (int i = 0; i < this._chestResult.Count; ++i) {
				this._chestResult[i].Apply();
			}
			JObject log = new JObject(2);
			log.Add("id", "levelup");
			log.Add("level", Player.current.level);
			Core.Chest.FillLog(log, this._chestResult);
			Player.current.LogAction("chest", log);
			Player.current.Save(false);
		}
	}
}
