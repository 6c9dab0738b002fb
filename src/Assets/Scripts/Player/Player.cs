/*
 * Holds the player's whole game state as a global instance, with a helper component that loads the
 * cache on start and steps every timed part each frame once content exists. The constructor builds
 * the cache, plugins, blessing, unit refill, duel settings and the ordered chest list, and DoAwake
 * initializes the plugins and then clears. Login waits for Load, clears, then reads the local
 * save, the server's save, or starts a new game, and saves the cache before reporting OK. Logout
 * and Restart drop the state through Clear and the SaveManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	// The player: resources, army, items, chests and plugins, saved through SaveManager.
	public partial class Player : GlobalSingleton2<Player, Player.Behaviour>, IPlayerProvider
	{
		/// <summary>
		/// Unity component that hosts the player. Start waits for the cache load, and Update steps
		/// the player with the frame's time, but only while a login has set hasContent.
		/// </summary>
		public class Behaviour : GlobalSingletonHelper2<Player, Player.Behaviour>
		{
			IEnumerator Start()
			{
				yield return StartCoroutine(GlobalSingleton<Player>.current.Load());
			}

			void Update()
			{
				var player = GlobalSingleton<Player>.current;
				if (player.hasContent)
					player.Step(Time.deltaTime, false);
			}
		}

		/// <summary>
		/// Wraps the login coroutine as IPlayerLoginOperation. Driving it by iteration runs the
		/// process, and IsCompleted turns true once the process is exhausted. Result is set inside
		/// the process before it ends. Reset does nothing, so an operation can't be run again.
		/// </summary>
		class LoginOperation : IPlayerLoginOperation
		{
			public IEnumerator process;
			public bool IsCompleted { get; private set; }
			public PlayerLoginResult Result { get; set; }
			public object Current { get { return process.Current; } }

			public bool MoveNext()
			{
				if (process.MoveNext())
					return true;
				IsCompleted = true;
				return false;
			}

			public void Reset()
			{
			}
		}

		public readonly Event<Player> onGoldChanged = new Event<Player>();
		public readonly Event<Player> onDiamondsChanged = new Event<Player>();
		public readonly Event<Player> onRunesChanged = new Event<Player>();
		public readonly Event<Player> onXPChanged = new Event<Player>();
		public readonly Event<Player> onLevelChanged = new Event<Player>();
		public readonly Event<Player> onRemoteStatusChanged = new Event<Player>();
		public readonly Event<Player> onUnitsPickedChanged = new Event<Player>();
		public readonly Event<Player, PlayerUnitsCountChangedEventData> onUnitsCountChanged = new Event<Player, PlayerUnitsCountChangedEventData>();
		public readonly Event<Player, ItemResource> onItemResourcesChanged = new Event<Player, ItemResource>();
		public readonly Event<Player, PlayerItemData> onItemsChanged = new Event<Player, PlayerItemData>();
		public readonly Event<Player, PlayerItemData> onItemUpgraded = new Event<Player, PlayerItemData>();
		public readonly Event<Player, CraftingRecipeItemAmulet> onItemsCraft = new Event<Player, CraftingRecipeItemAmulet>();
		public readonly Event<Player> onCraftPopupOpen = new Event<Player>();
		public readonly Event<Player> onBuyHero = new Event<Player>();
		public readonly Event<string> onCustomMessageSend = new Event<string>();

		public PlayerCache cache { get; private set; }
		public Task tasks { get; private set; }
		public Offers offers { get; private set; }
		public BLessing blessing { get; private set; }
		public UnitRefill unitRefill { get; private set; }
		public PlayerDuelSettings duelSettings { get; private set; }
		public PlayerPendingDuel pendingDuel { get; set; }

		public ChestFree chestFree { get; private set; }
		public ChestNormal chestNormal { get; private set; }
		public ChestPremiumSmall chestPremiumSmall { get; private set; }
		public ChestPremium chestPremium { get; private set; }
		public ChestDuels chestDuels { get; private set; }
		public ChestClan chestClan { get; private set; }
		public ChestPrison chestPrison { get; private set; }
		public ChestRandom chestRandom { get; private set; }
		public ScrollFree scrollFree { get; private set; }
		public ScrollNormal scrollNormal { get; private set; }
		public ScrollPremium scrollPremium { get; private set; }
		/// <summary>
		/// Read-only view of the list built in the constructor. chestRandom is not in it, so Step
		/// does not advance it.
		/// </summary>
		public ReadOnlyCollection<Chest> activeChests { get; private set; }

		public JObject variables { get; private set; }
		public JObject worldMapData { get; private set; }

		public bool isLoaded { get; private set; }
		public bool isOnline { get; private set; }
		public bool hasContent { get; private set; }
		public bool shouldSave { get; set; }
		public bool refreshStatus { get; set; }
		public bool isCheatMana { get; set; }
		public DateTime lastTimeSaveUtc { get; set; }

		public bool needCheckNode { get; set; }
		public bool lastBattleWin { get; set; }
		public bool leftArmy { get; set; }
		public bool arenaAvailable { get; set; }
		public bool isGlobalTop { get; set; }
		public bool isRaidbossHost { get; set; }
		public bool onlineArenaBattle { get; set; }
		public int onlineArenaId { get; set; }
		public int chestToCollect { get; set; }
		public int medalsReported { get; set; }
		public int reachedMaxLevel { get; set; }
		public long lastReadTextMessageId { get; set; }
		public DateTime timeWatchingBoss { get; set; }
		public DateTime timeRefreshAmulet { get; set; }
		public DateTime timeRefreshAmuletIron { get; set; }

		public int userId
		{
			get
			{
				int id;
				// The cache holds the id as text. A missing or non-numeric id gives 0.
				return int.TryParse(cache.userId, out id) ? id : 0;
			}
		}

		public MonoBehaviour hostBehaviour { get { return _helper; } }

		readonly List<Chest> _chests = new List<Chest>();
		readonly List<IPlayerPlugin> _plugins = new List<IPlayerPlugin>();

		public Player()
		{
			cache = new PlayerCache(this);
			tasks = new Task();
			offers = new Offers();
			// Tasks and offers are the plugins that DoAwake initializes and Step advances.
			_plugins.Add(tasks);
			_plugins.Add(offers);
			blessing = new BLessing();
			unitRefill = new UnitRefill();
			duelSettings = new PlayerDuelSettings();
			// The order added here is the order Step advances the chests in.
			_chests.Add(chestFree = new ChestFree());
			_chests.Add(chestNormal = new ChestNormal());
			_chests.Add(chestPremiumSmall = new ChestPremiumSmall());
			_chests.Add(chestPremium = new ChestPremium());
			_chests.Add(chestDuels = new ChestDuels());
			_chests.Add(chestClan = new ChestClan());
			_chests.Add(chestPrison = new ChestPrison());
			_chests.Add(scrollFree = new ScrollFree());
			_chests.Add(scrollNormal = new ScrollNormal());
			_chests.Add(scrollPremium = new ScrollPremium());
			chestRandom = new ChestRandom();
			activeChests = _chests.AsReadOnly();
		}

		protected override void DoAwake()
		{
			// Plugins get their owner before the first Clear runs.
			for (int i = 0; i < _plugins.Count; i++)
				_plugins[i].Initialize(this);
			Clear();
		}

		protected override Behaviour AddHelper(GameObject obj)
		{
			return obj.AddComponent<PlayerBehaviour>();
		}

		// Reads the cache kept beside the save: the account the game continues with.
		public IEnumerator Load()
		{
			// Waits on the SaveManager's cache read. isLoaded is what LoginProcess polls before it
			// starts.
			var r = GlobalSingleton<SaveManager>.current.LoadCache(this);
			while (!r.IsCompleted)
				yield return null;
			isLoaded = true;
		}

		public void Step(float dt, bool offline)
		{
			// Advances every timed part by dt seconds. offline reaches only the unit refill, as
			// when ReadRemoteSave catches up time in one step. The enchant cooldown counts down
			// and stops at zero.
			for (int i = 0; i < _chests.Count; i++)
				_chests[i].Step(dt);
			for (int i = 0; i < _plugins.Count; i++)
				_plugins[i].Step(dt);
			blessing.Step(dt);
			duelSettings.Step(dt);
			unitRefill.Step(dt, offline);
			if (_enchantCooldown > 0)
				_enchantCooldown = Mathf.Max(0f, _enchantCooldown - dt);
		}

		public ISaveManagerSaveResult Save(bool isLocalSave = false)
		{
			return GlobalSingleton<SaveManager>.current.Save(this, isLocalSave);
		}

		/// <summary>
		/// Applies a server status to the cache, takes the parcels it carries, then notifies
		/// listeners.
		/// </summary>
		public void UpdateRemoteStatus(JObject status, bool update)
		{
			cache.StatusFromJson(status, update);
			ReadParcels(status);
			onRemoteStatusChanged.Fire(this);
		}

		// Continues the game from the local save (or starts a new one without it) once the server has answered.
		public IPlayerLoginOperation Login(ISaveManagerLoadResult saveData, RemoteRequestUnsecure request)
		{
			var op = new LoginOperation();
			op.process = LoginProcess(op, saveData, request);
			return op;
		}

		IEnumerator LoginProcess(LoginOperation op, ISaveManagerLoadResult saveData, RemoteRequestUnsecure request)
		{
			// A login started before Load has finished waits here.
			while (!isLoaded)
				yield return null;
			Clear();
			// The server's save counts only when the request succeeded and its result holds a save
			// object.
			var remoteSave = request != null && request.status == RemoteRequestStatus.Success ? request.result.Object("save") : null;
			if (saveData != null && saveData.HasData || remoteSave != null)
			{
				// A local save wins when both exist. VersionTooBig becomes UpdateRequired and any
				// other failure becomes ReadError. In both cases the process ends with hasContent
				// still false and the cache unsaved.
				var read = saveData != null && saveData.HasData ? saveData.RecoverPlayer(this, request) : ReadRemoteSave(remoteSave, request.result);
				if (read != PlayerReadResult.OK)
				{
					op.Result = read == PlayerReadResult.VersionTooBig ? PlayerLoginResult.UpdateRequired : PlayerLoginResult.ReadError;
					yield break;
				}
			}
			else
			{
				NewGame();
			}
			// Online only on a successful request. A request that failed still gets its status
			// applied to the player.
			isOnline = request != null && request.status == RemoteRequestStatus.Success;
			if (request != null)
				request.UpdateStatus(this, true);
			hasContent = true;
			// The cache is written, and waited on, before OK is reported.
			var cacheSave = GlobalSingleton<SaveManager>.current.SaveCache(this);
			while (!cacheSave.IsCompleted)
				yield return null;
			op.Result = PlayerLoginResult.OK;
		}

		// Continues from the account's progress as the server last saved it, when the device has no save of the account.
		PlayerReadResult ReadRemoteSave(JObject save, JObject login)
		{
			// A save that the JSON check refuses is returned as is, before anything is read.
			var read = CheckJson(save);
			if (read != PlayerReadResult.OK)
				return read;
			DateTime timeStart;
			ReadJson(save, out timeStart);
			// Catches up the time since the save's start time in one offline step: a save stamped
			// an hour ago steps 3600 seconds. A missing time (MinValue) or one in the future skips
			// the step.
			var seconds = (DateTime.UtcNow - timeStart).TotalSeconds;
			if (timeStart != DateTime.MinValue && seconds > 0)
				Step((float)seconds, true);
			// Takes the save time from the login response, or now when it has none.
			lastTimeSaveUtc = login.DateTimeUtc("lastTimeSaveUtc", DateTime.UtcNow);
			return PlayerReadResult.OK;
		}

		// Leaves the game: the state is dropped and, as asked, the save and the cache with it.
		public IEnumerator Logout(RemoveMode mode)
		{
			var saveManager = GlobalSingleton<SaveManager>.current;
			// hasContent goes false first, so Behaviour.Update stops stepping the player.
			hasContent = false;
			isOnline = false;
			Clear();
			cache.StatusReset();
			if (mode == RemoveMode.SaveCacheDelete)
				cache.Reset();
			// RemoveMode compares by order: SaveDelete and any mode after it delete the save, and
			// lesser modes only save the cache. SaveCacheDelete also resets the cache before this
			// and deletes it afterwards.
			ISaveManagerResult r = mode >= RemoveMode.SaveDelete ? saveManager.Delete(this) : saveManager.SaveCache(this);
			while (!r.IsCompleted)
				yield return null;
			if (mode == RemoveMode.SaveCacheDelete)
			{
				r = saveManager.DeleteCache(this);
				while (!r.IsCompleted)
					yield return null;
			}
		}

		// Saves what is pending and loads the account anew, as at the start.
		public IEnumerator Restart()
		{
			// Pending progress is saved locally first. shouldSave is cleared beforehand so the
			// same changes are not saved twice.
			if (hasContent && shouldSave)
			{
				shouldSave = false;
				var save = Save(true);
				while (!save.IsCompleted)
					yield return null;
			}
			hasContent = false;
			isOnline = false;
			isLoaded = false;
			Clear();
			cache.Reset();
			var load = Load();
			// Load runs inline, passing on what it yields, so Restart finishes only once the cache
			// is loaded again.
			while (load.MoveNext())
				yield return load.Current;
		}
	}
}
