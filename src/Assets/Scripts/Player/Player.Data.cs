/*
 * Turns the player's state into a JObject save and back, and keeps the queues that wait on the
 * server. WriteJson builds the save from every field. ReadJson first calls Clear and then refills
 * from the save, coping with several optional sections that may be absent. The action log and the
 * consumed-parcel ids are handed out by Dump methods that return a count cookie; the matching
 * DumpClear drops just that many entries, and Recover merges older ones back. Exchange operations
 * are applied locally and kept until a completed or failed list removes them. Parcels from a
 * status are consumed one at a time by a coroutine guarded by _consumingParcels, which then saves;
 * random values come from per-key xorshift states kept in the save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	// The save: what Player writes for SaveManager and reads back, the action log, parcels, exchange operations and random keys.
	public partial class Player
	{
		/// <summary>
		/// CheckJson refuses saves stamped with a higher version than this, and WriteJson stamps
		/// every save with it.
		/// </summary>
		public const int SaveVersion = 1;

		/// <summary>
		/// Operations applied on this client but not yet answered; written to every save and
		/// rebuilt through CreateExchangeOperation on read.
		/// </summary>
		readonly List<ExchangeOperation> _exchangeOperations = new List<ExchangeOperation>();
		/// <summary>
		/// Xorshift state per key for NextRandom; saved with the key as a decimal string and the
		/// state as a long.
		/// </summary>
		readonly Dictionary<uint, uint> _random = new Dictionary<uint, uint>();
		readonly List<Parcel> _parcels = new List<Parcel>();
		/// <summary>
		/// Logged actions not yet handed out; LogDump and LogDumpClear drain it by count.
		/// </summary>
		JArray _log = new JArray();
		/// <summary>
		/// Ids of parcels already taken; IsParcelConsumed checks incoming parcels against it.
		/// </summary>
		JArray _consumedParcels = new JArray();
		/// <summary>
		/// Raised by exchange operations and parcels; read and reset through the IsImportantDump
		/// methods.
		/// </summary>
		bool _isImportant;
		/// <summary>
		/// Keeps a second ConsumeParcels coroutine from starting while one runs.
		/// </summary>
		bool _consumingParcels;

		// Resets every state to that of no game at all.
		void Clear()
		{
			gold = diamonds = runes = xp = 0;
			level = 0;
			_goldSpent = _goldEarned = _diamondsSpent = _diamondsEarned = 0;
			_resourcesSpent = _resourcesEarned = _itemsSpent = _itemsEarned = 0;
			// Sized to Tables.ItemResources so that index i matches resource i in both WriteJson
			// and ReadJson.
			_itemResources = new int[Tables.ItemResources.Length];
			_factions.Clear();
			factions = _factions.AsReadOnly();
			currentFaction = null;
			_units.Clear();
			unitsAvailable = _units.AsReadOnly();
			_items.Clear();
			Array.Clear(_equipped, 0, _equipped.Length);
			_spells.Clear();
			allCountSlice = 0;
			// PresetCount squads, each SquadSize long with every name null; ReadJson writes into
			// these arrays in place.
			_presets = new string[PresetCount][];
			for (int i = 0; i < PresetCount; i++)
				_presets[i] = new string[SquadSize];
			_currentPreset = 0;
			_enchantCooldown = 0;
			_enchantTimestamp = 0;
			variables = new JObject();
			worldMapData = new JObject();
			_exchangeOperations.Clear();
			_random.Clear();
			_parcels.Clear();
			_log = new JArray();
			_consumedParcels = new JArray();
			_isImportant = false;
			for (int i = 0; i < _chests.Count; i++)
				_chests[i].ReadJson(null);
			for (int i = 0; i < _plugins.Count; i++)
				_plugins[i].ReadJson(null, DateTime.UtcNow);
			blessing.ReadJson(null);
			unitRefill.ReadJson(null);
			duelSettings.ReadJson(null);
			pendingDuel = null;
			lastReadTextMessageId = reachedMaxLevel = chestToCollect = medalsReported = 0;
			lastTimeSaveUtc = DateTime.UtcNow;
		}

		// A new game: what Data/Tables gives a player at the start.
		void NewGame()
		{
			// The newGame section is read from the Data/Tables text asset on each call.
			var start = ((JObject)JValue.FromJson(Resources.Load<TextAsset>("Data/Tables").text)).Object("newGame");
			level = 1;
			gold = start.Int("gold");
			diamonds = start.Int("diamonds");
			// Enum.Parse throws if the table's faction name is not a CreatureFaction member.
			var first = AddFaction((CreatureFaction)Enum.Parse(typeof(CreatureFaction), start.String("faction")), true);
			// Runes start at the value GetMaxRunes returns, read after AddFaction has run.
			runes = this.GetMaxRunes();
			foreach (JObject unit in start.Array("units"))
			{
				var m = CreatureMetadata.Find(unit.String("id"));
				AddUnits(m, unit.Int("count"));
				AddUnitToSquad(m);
			}
			currentFaction = first;
			// This time seeds every random key that has no saved state yet, so it fixes the
			// sequences of the new game.
			cache.newGameTimeUtc = DateTime.UtcNow;
			LogAction("newGame", new JObject(1) { { "faction", first.faction.ToString() } });
		}

		public static PlayerReadResult CheckJson(JObject json)
		{
			// No save, or a level of 0 or below, counts as empty; for example {"level":0} gives
			// Empty.
			if (json == null || json.Int("level") <= 0)
				return PlayerReadResult.Empty;
			// A save from a newer version, e.g. version 2 while SaveVersion is 1, is refused
			// rather than read.
			if (json.Int("version") > SaveVersion)
				return PlayerReadResult.VersionTooBig;
			return PlayerReadResult.OK;
		}

		public JObject WriteJson()
		{
			var j = new JObject();
			j["version"] = SaveVersion;
			j["timestamp"] = DateTime.UtcNow;
			j["level"] = level;
			j["xp"] = xp;
			j["gold"] = gold;
			j["diamonds"] = diamonds;
			j["runes"] = runes;
			// Eight counters in this fixed order; ReadJson takes the array only when it holds
			// exactly eight entries.
			j["spendings"] = new JArray(8) { _goldSpent, _goldEarned, _diamondsSpent, _diamondsEarned, _resourcesSpent, _resourcesEarned, _itemsSpent, _itemsEarned };
			var resources = new JObject();
			// Only positive amounts are written, keyed by the resource's Id.
			for (int i = 0; i < _itemResources.Length; i++)
				if (_itemResources[i] > 0)
					resources[Tables.ItemResources[i].Id] = _itemResources[i];
			j["itemResources"] = resources;
			// Null when there is no current faction; ReadJson then falls back to the first faction
			// read.
			j["faction"] = currentFaction != null ? currentFaction.faction.ToString() : null;
			var factionsJson = new JArray(_factions.Count);
			foreach (var f in _factions)
				factionsJson.Add(new JObject(5) { { "id", f.faction.ToString() }, { "skin", f.currentSkinId }, { "skins", f.SkinsToJson() }, { "bought", f.isBought }, { "activated", f.isActivated } });
			j["factions"] = factionsJson;
			var units = new JArray(_units.Count);
			foreach (var u in _units)
				units.Add(new JObject(3) { { "id", u.name }, { "count", u.amount }, { "gifted", u.giftedAmount } });
			j["units"] = units;
			var presets = new JArray(PresetCount);
			foreach (var squad in _presets)
			{
				var s = new JArray(SquadSize);
				foreach (var name in squad)
					s.Add(name);
				presets.Add(s);
			}
			j["presets"] = presets;
			j["preset"] = _currentPreset;
			var items = new JArray(_items.Count);
			foreach (var it in _items)
			{
				// The equipped flag comes from finding this same ItemData in _equipped; ReadJson
				// puts it back in the slot of item.slot.
				var item = new JObject(4) { { "id", it.name }, { "count", it.amount }, { "level", it.level }, { "equipped", Array.IndexOf(_equipped, it) >= 0 } };
				if (it.enchants != null)
				{
					var enchants = new JArray(it.enchants.Length);
					foreach (var e in it.enchants)
						enchants.Add(new JObject(3) { { "slot", e.name }, { "timestamp", e.clientTimestamp }, { "time", e.timeLeft } });
					item["enchants"] = enchants;
				}
				items.Add(item);
			}
			j["items"] = items;
			j["enchantCooldown"] = new JObject(2) { { "time", _enchantCooldown }, { "timestamp", _enchantTimestamp } };
			var spellsJson = new JArray(_spells.Count);
			foreach (var s in _spells)
				spellsJson.Add(new JObject(2) { { "id", s.name }, { "slices", s.sliceCount } });
			j["spells"] = spellsJson;
			j["variables"] = variables;
			j["worldMap"] = worldMapData;
			var random = new JObject(_random.Count);
			foreach (var kv in _random)
				random[kv.Key.ToString()] = (long)kv.Value;
			j["random"] = random;
			var chests = new JObject(_chests.Count);
			foreach (var c in _chests)
			{
				var data = new JObject();
				c.WriteJson(data);
				chests[c.id] = data;
			}
			j["chests"] = chests;
			// Plugin data sits at the top level under each plugin's id, sharing that key space
			// with the fixed fields.
			foreach (var p in _plugins)
			{
				var data = new JObject();
				p.WriteJson(data);
				j[p.id] = data;
			}
			j["blessing"] = Write(blessing.WriteJson);
			j["unitRefill"] = Write(unitRefill.WriteJson);
			j["duelSettings"] = Write(duelSettings.WriteJson);
			j["pendingDuel"] = pendingDuel != null ? pendingDuel.ToJson() : null;
			var ops = new JArray(_exchangeOperations.Count);
			foreach (var op in _exchangeOperations)
				ops.Add(op.ToJson());
			// Written as null when empty; ReadJson skips a null array.
			j["exchangeOperations"] = ops.Count > 0 ? ops : null;
			j["misc"] = new JObject
			{
				{ "lastReadTextMessageId", lastReadTextMessageId },
				{ "reachedMaxLevel", reachedMaxLevel },
				{ "chestToCollect", chestToCollect },
				{ "medalsReported", medalsReported },
				{ "timeWatchingBoss", timeWatchingBoss },
				{ "timeRefreshAmulet", timeRefreshAmulet },
				{ "timeRefreshAmuletIron", timeRefreshAmuletIron },
			};
			return j;
		}

		/// <summary>
		/// Lets a component's WriteJson(JObject) fill a fresh object so its result can be stored
		/// inline.
		/// </summary>
		static JObject Write(Action<JObject> write)
		{
			var j = new JObject();
			write(j);
			return j;
		}

		public void ReadJson(JObject j, out DateTime timeStart)
		{
			// Clear first, so any field the save lacks keeps its empty-game value.
			Clear();
			// The write time of the save; plugins get it, and so does the caller through
			// timeStart.
			timeStart = j.DateTimeUtc("timestamp");
			level = j.Int("level");
			xp = j.Int("xp");
			gold = j.Int("gold");
			diamonds = j.Int("diamonds");
			runes = j.Int("runes");
			var spendings = j.Array("spendings");
			// A spendings array of any other length leaves all eight counters at the zero Clear
			// set.
			if (spendings != null && spendings.Count == 8)
			{
				_goldSpent = spendings[0].Long(); _goldEarned = spendings[1].Long();
				_diamondsSpent = spendings[2].Long(); _diamondsEarned = spendings[3].Long();
				_resourcesSpent = spendings[4].Long(); _resourcesEarned = spendings[5].Long();
				_itemsSpent = spendings[6].Long(); _itemsEarned = spendings[7].Long();
			}
			var resources = j.Object("itemResources");
			for (int i = 0; i < _itemResources.Length; i++)
				_itemResources[i] = resources.Int(Tables.ItemResources[i].Id);
			foreach (JObject f in j.Array("factions"))
			{
				var id = (CreatureFaction)Enum.Parse(typeof(CreatureFaction), f.String("id"));
				var data = new PlayerFactionData(id, f.String("skin"), f.Bool("bought"), f.Bool("activated"));
				data.SkinsFromJson(f.Array("skins"));
				_factions.Add(data);
				// The current faction is found by comparing the enum name with the saved faction
				// string.
				if (id.ToString() == j.String("faction"))
					currentFaction = data;
			}
			foreach (JObject u in j.Array("units"))
				_units.Add(new PlayerUnitData(u.String("id"), u.Int("count"), u.Int("gifted")));
			var presets = j.Array("presets");
			// Bounded by PresetCount, SquadSize and the saved lengths: extra saved entries are
			// ignored and missing ones stay null.
			for (int i = 0; i < PresetCount && presets != null && i < presets.Count; i++)
				for (int k = 0; k < SquadSize && k < presets[i].Array().Count; k++)
					_presets[i][k] = presets[i].Array()[k].String();
			// An out-of-range saved index is clamped, e.g. -1 becomes 0.
			_currentPreset = Mathf.Clamp(j.Int("preset"), 0, PresetCount - 1);
			foreach (JObject it in j.Array("items"))
			{
				var item = Item.Find(it.String("id"));
				// Items whose id no longer resolves are skipped together with their enchants and
				// equipped flag.
				if (!item)
					continue;
				var data = new ItemData(item, it.Int("count"), it.Int("level"));
				var enchants = it.Array("enchants");
				if (enchants != null)
					foreach (JObject e in enchants)
						data.SetEnchant(e.String("slot"), e.Long("timestamp"), e.Float("time"));
				_items.Add(data);
				if (it.Bool("equipped"))
					_equipped[Array.IndexOf(Tables.ItemSlots, item.slot)] = data;
			}
			var enchant = j.Object("enchantCooldown");
			// The cooldown goes through SetItemsEnchantCooldown rather than being set on the
			// fields.
			SetItemsEnchantCooldown(enchant.Float("time"), enchant.Long("timestamp"));
			foreach (JObject s in j.Array("spells"))
			{
				var spell = new SpellData(s.String("id"), s.Int("slices"));
				_spells.Add(spell);
				// allCountSlice, zeroed by Clear, is rebuilt as the sum of every spell's slices.
				allCountSlice += spell.sliceCount;
			}
			variables = j.Object("variables") ?? new JObject();
			worldMapData = j.Object("worldMap") ?? new JObject();
			var random = j.Object("random");
			if (random != null)
				foreach (var kv in random)
					_random[uint.Parse(kv.Key)] = (uint)kv.Value.Long();
			var chests = j.Object("chests");
			foreach (var c in _chests)
				c.ReadJson(chests.Object(c.id));
			foreach (var p in _plugins)
				p.ReadJson(j.Object(p.id), timeStart);
			blessing.ReadJson(j.Object("blessing"));
			unitRefill.ReadJson(j.Object("unitRefill"));
			duelSettings.ReadJson(j.Object("duelSettings"));
			if (j.Object("pendingDuel") != null)
			{
				pendingDuel = new PlayerPendingDuel();
				pendingDuel.FromJson(j.Object("pendingDuel"));
			}
			var operations = j.Array("exchangeOperations");
			if (operations != null)
				foreach (JObject op in operations)
				{
					var operation = CreateExchangeOperation(op);
					// An unknown type id gives null from CreateExchangeOperation, and that
					// operation is dropped.
					if (operation != null)
						_exchangeOperations.Add(operation);
				}
			var misc = j.Object("misc");
			lastReadTextMessageId = misc.Long("lastReadTextMessageId");
			reachedMaxLevel = misc.Int("reachedMaxLevel");
			chestToCollect = misc.Int("chestToCollect");
			medalsReported = misc.Int("medalsReported");
			timeWatchingBoss = misc.DateTimeUtc("timeWatchingBoss");
			timeRefreshAmulet = misc.DateTimeUtc("timeRefreshAmulet");
			timeRefreshAmuletIron = misc.DateTimeUtc("timeRefreshAmuletIron");
			// When no saved faction matched the faction string, the first faction read becomes
			// current.
			if (currentFaction == null && _factions.Count > 0)
				currentFaction = _factions[0];
		}

		// What the server counts apart from the save: the stars the tasks have earned, the level and xp, and the army's strength.
		public JObject WriteExtraJson()
		{
			// The army strength is truncated to int.
			return new JObject(4) { { "stars", tasks.GetPendingStars() }, { "level", level }, { "xp", xp }, { "totalArmyStrength", (int)CalculateTotalStrengthArmy() } };
		}

		public void LogAction(string action, JObject data)
		{
			_log.Add(new JObject(3) { { "action", action }, { "time", DateTime.UtcNow }, { "data", data } });
			// Every logged action asks for a save.
			shouldSave = true;
		}

		public string LogDump(out int cookie)
		{
			// The cookie is the count at dump time; after a dump of 3 and 2 more actions,
			// LogDumpClear(3) keeps just the 2 new ones.
			cookie = _log.Count;
			return _log.Count > 0 ? _log.ToJson() : null;
		}

		public void LogDumpClear(int cookie)
		{
			_log = Tail(_log, cookie);
		}

		public void LogRecover(string log)
		{
			if (string.IsNullOrEmpty(log))
				return;
			// Recovered older entries go first, then the current ones, so the log keeps its order.
			var old = (JArray)JValue.FromJson(log);
			for (int i = 0; i < _log.Count; i++)
				old.Add(_log[i]);
			_log = old;
		}

		public JValue ConsumedParcelsDump(out int cookie)
		{
			cookie = _consumedParcels.Count;
			// Returns the live array itself; the cookie lets the later clear drop just these
			// entries.
			return _consumedParcels.Count > 0 ? _consumedParcels : null;
		}

		public void ConsumedParcelsDumpClear(int cookie)
		{
			_consumedParcels = Tail(_consumedParcels, cookie);
		}

		public void ConsumedParcelsRecover(JValue data)
		{
			// Only an array is merged, appended after the current ids; anything else is ignored.
			if (data == null || data.ValueType != JValueType.Array)
				return;
			var recovered = (JArray)data;
			for (int i = 0; i < recovered.Count; i++)
				_consumedParcels.Add(recovered[i]);
		}

		public bool IsImportantDump() { return _isImportant; }
		public void IsImportantDumpClear() { _isImportant = false; }
		/// <summary>
		/// OR keeps a flag that was raised after the dump.
		/// </summary>
		public void IsImportantDumpRecover(bool important) { _isImportant |= important; }

		static JArray Tail(JArray array, int from)
		{
			// Math.Max keeps the capacity at zero or above; e.g. from 5 with 3 entries gives an
			// empty array.
			var rest = new JArray(Math.Max(0, array.Count - from));
			for (int i = from; i < array.Count; i++)
				rest.Add(array[i]);
			return rest;
		}

		// Applies an operation to the player; it stays (and goes with every save) until the server answers it.
		public bool AddExchangeOperation(ExchangeOperation operation)
		{
			// If Apply fails, nothing is kept and no save is asked for.
			if (!operation.Apply())
				return false;
			_exchangeOperations.Add(operation);
			_isImportant = true;
			shouldSave = true;
			return true;
		}

		public ExchangeOperation FindExchangeOperationByJson(JObject json)
		{
			// The first operation whose IdentifiedByJson matches wins.
			for (int i = 0; i < _exchangeOperations.Count; i++)
				if (_exchangeOperations[i].IdentifiedByJson(json))
					return _exchangeOperations[i];
			return null;
		}

		public void ConsumeExchangeOperations(JArray completed)
		{
			foreach (JObject json in completed)
			{
				var op = FindExchangeOperationByJson(json);
				// An operation stays queued when Consume returns false.
				if (op != null && op.Consume(json))
					_exchangeOperations.Remove(op);
			}
		}

		public void RollbackExchangeOperations(JArray failed)
		{
			foreach (JObject json in failed)
			{
				var op = FindExchangeOperationByJson(json);
				if (op == null)
					continue;
				// Rolled back and then dropped; failed entries with no matching operation are
				// skipped.
				op.Rollback();
				_exchangeOperations.Remove(op);
			}
		}

		static ExchangeOperation CreateExchangeOperation(JObject json)
		{
			// The saved type number picks the class by matching each class's TypeId.
			switch (json.Int("type"))
			{
				case ResourceSendOperation.TypeId: return new ResourceSendOperation(json);
				case ResourceReceiveOperation.TypeId: return new ResourceReceiveOperation(json);
				case EnchantItemOperation.TypeId: return new EnchantItemOperation(json);
				case EnchantItemCooldownOperation.TypeId: return new EnchantItemCooldownOperation(json);
				case CraftItemOperation.TypeId: return new CraftItemOperation(json);
				case CreatureChestOperation.TypeId: return new CreatureChestOperation(json);
				case ChestOperation.TypeId: return new ChestOperation(json);
				case CraftItemAmuletOperation.TypeId: return new CraftItemAmuletOperation(json);
				case UnitRefillOperation.TypeId: return new UnitRefillOperation(json);
				case ClanChestOperation.TypeId: return new ClanChestOperation(json);
				case RaidbossCooldownOperation.TypeId: return new RaidbossCooldownOperation(json);
				case ClanCreatureSendOperation.TypeId: return new ClanCreatureSendOperation(json);
				case ClanCreatureReceiveOperation.TypeId: return new ClanCreatureReceiveOperation(json);
			}
			return null;
		}

		// The next value of the key's own sequence, in [min, max); the states are saved, so a value comes once.
		public int GetRandomValue(uint key, int min, int max)
		{
			uint value = NextRandom(key);
			// Example: min 2, max 5, state 10 gives 2 + 10 % 3 = 3; when max <= min it returns min
			// but still advances the key.
			return max > min ? min + (int)(value % (uint)(max - min)) : min;
		}

		public int GetRandomValue(int key, int min, int max) { return GetRandomValue((uint)key, min, max); }

		public int GetRandomValue(GameRandomType type, int min, int max) { return GetRandomValue((uint)type, min, max); }

		// A value in [0, 1) from the key's sequence.
		public float GetRandomValue(uint key) { return (NextRandom(key) >> 8) / 16777216f; }

		public float GetRandomValue(int key) { return GetRandomValue((uint)key); }

		public float GetRandomValue(GameRandomType type) { return GetRandomValue((uint)type); }

		uint NextRandom(uint key)
		{
			uint x;
			// First use of a key: newGameTimeUtc ticks mixed with the key times a constant; OR 1
			// makes the seed non-zero, since xorshift from 0 stays 0.
			if (!_random.TryGetValue(key, out x))
				x = (uint)(cache.newGameTimeUtc.Ticks ^ (key * 2654435761u)) | 1u;
			// Three xorshift steps (13, 17, 5); the new state is stored so the next call continues
			// the sequence.
			x ^= x << 13;
			x ^= x >> 17;
			x ^= x << 5;
			_random[key] = x;
			return x;
		}

		void ReadParcels(JObject status)
		{
			// A missing status or parcels array leaves the list as it is; a present array replaces
			// it.
			var parcels = status != null ? status.Array("parcels") : null;
			if (parcels == null)
				return;
			_parcels.Clear();
			foreach (JObject json in parcels)
			{
				var parcel = new Parcel(json);
				// Ids already taken are dropped, so a status that still lists a parcel does not
				// give it twice.
				if (!IsParcelConsumed(parcel.id))
					_parcels.Add(parcel);
			}
		}

		bool IsParcelConsumed(int id)
		{
			for (int i = 0; i < _consumedParcels.Count; i++)
				if (_consumedParcels[i].Int() == id)
					return true;
			return false;
		}

		public void PingParcels()
		{
			// A background check runs only when parcels wait, none are being consumed and
			// hasContent holds.
			if (_parcels.Count > 0 && !_consumingParcels && hasContent)
				CheckParcels(false);
		}

		// Consumes the parcels the server has sent; shown when asked.
		public void CheckParcels(bool notify)
		{
			if (_parcels.Count == 0 || _consumingParcels)
				return;
			// Set before the coroutine starts; ConsumeParcels clears it when it finishes.
			_consumingParcels = true;
			hostBehaviour.StartCoroutine(ConsumeParcels(notify ? ParcelConsumedResultDisplayMode.ForegroundPurchase : ParcelConsumedResultDisplayMode.Background, null));
		}

		public IParcelOrderChecker ScanParcels(string orderId)
		{
			var checker = new ParcelOrderChecker { orderId = orderId };
			// While another consumption runs, the checker is returned Pending and this call never
			// updates it.
			if (_consumingParcels)
				return checker;
			_consumingParcels = true;
			hostBehaviour.StartCoroutine(ConsumeParcels(ParcelConsumedResultDisplayMode.BackgroundPurchase, checker));
			return checker;
		}

		IEnumerator ConsumeParcels(ParcelConsumedResultDisplayMode mode, ParcelOrderChecker checker)
		{
			var results = new List<ParcelConsumedResult>();
			// An order's parcel comes with the server's status after the purchase.
			if (checker != null)
				using (var r = Remote.current.RefreshStatus())
					while (r.status == RemoteRequestStatus.Working)
						yield return null;
			// Takes the front parcel each time until the list is empty.
			while (_parcels.Count > 0)
			{
				var parcel = _parcels[0];
				_parcels.RemoveAt(0);
				// Taken before its items, whose saves bring the status that would else give it again.
				_consumedParcels.Add(parcel.id);
				var log = new JObject { { "id", parcel.id } };
				// Each item's Consume runs to its end before the next, adding its outcomes to
				// results.
				yield return hostBehaviour.StartCoroutine(parcel.item.Consume(parcel, this, log, results));
				if (parcel.extraItems != null)
					foreach (var extra in parcel.extraItems)
						yield return hostBehaviour.StartCoroutine(extra.Consume(parcel, this, log, results));
				_isImportant = true;
				LogAction("parcel", log);
				// A parcel belongs to the order when the orderId in its extra data matches the
				// checker's.
				if (checker != null && parcel.extra.String("orderId") == checker.orderId)
					checker.status = ParcelOrderStatus.Consumed;
			}
			// A single save after all parcels; the coroutine waits for it to finish.
			var save = Save();
			while (!save.IsCompleted)
				yield return null;
			if (checker != null)
			{
				checker.results = results;
				// Only a consumed order moves on, to Saved or NotSaved according to the save;
				// otherwise it stays Pending.
				if (checker.status == ParcelOrderStatus.Consumed)
					checker.status = save.IsSuccessful ? ParcelOrderStatus.Saved : ParcelOrderStatus.NotSaved;
			}
			// Cleared before the results are shown, so a new consumption can start meanwhile.
			_consumingParcels = false;
			// Results are shown when there is no checker, or when the checker asks for it.
			if (checker == null || checker.shouldNotify)
				foreach (var r in results)
					yield return hostBehaviour.StartCoroutine(r.Display(mode));
		}

		class ParcelOrderChecker : IParcelOrderChecker
		{
			public string orderId;
			/// <summary>
			/// Pending until ConsumeParcels meets a parcel of this order.
			/// </summary>
			public ParcelOrderStatus status { get; set; } = ParcelOrderStatus.Pending;
			public List<ParcelConsumedResult> results { get; set; } = new List<ParcelConsumedResult>();
			public bool shouldNotify { get; set; }
			// It holds nothing that a release would free.
			public IRefCountObject Retain() { return this; }
			public void Release() { }
		}
	}
}
