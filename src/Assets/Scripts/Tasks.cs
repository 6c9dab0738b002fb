/*
 * Defines task assets loaded from the Resources folder "Tasks", picks one per slot at random by
 * weight, and pays out its gold or diamond reward. Each concrete task creates a nested Progress
 * object that holds the per-player state, while the asset keeps only settings, and each
 * CreateProgress call returns a new Progress. A Progress subscribes to player, battle or dungeon
 * events in Initialize, unsubscribes in Deactivate, counts matching events up to the asset's
 * target, and saves just that count or a completed flag to JSON. GetReward records single-use
 * tasks in player variables, and Condition reads that record to keep them out of later draws.
 */
using System;
using UnityEngine;
using BravelandOnline;
using BravelandOnline.Core;
using static BravelandOnline.Core.Tables;
using RalteNex;
using LitJson;

/// <summary>
/// The numbers are fixed on purpose: Unity saves enum fields in assets as their integer value, so
/// renumbering would change the reward currency of existing task assets.
/// </summary>
public enum TasksCostCurrency { Gold = 0, Diamonds = 1 };

public abstract class TasksBase : ScriptableObject {

	/// <summary>
	/// Cache of every task asset, filled on first use by EnsurePalette and shared by all lookups
	/// and draws.
	/// </summary>
	private static TasksBase[] _palette;

	/// <summary>
	/// Relative chance in GetRandomTasks; the task's share is weight divided by the sum over all
	/// eligible tasks of the same slot type, and a weight of 0 adds nothing to that sum.
	/// </summary>
	public int weight;
	/// <summary>
	/// Passed to AddStars in GetReward as the number of stars, not checked against the player's
	/// level here.
	/// </summary>
	public int level;
	public TasksCostCurrency rewardCurrency;
	/// <summary>
	/// Amount paid in the currency chosen by rewardCurrency.
	/// </summary>
	public int reward;
	/// <summary>
	/// When set, GetReward stores a true flag under className and the base Condition then excludes
	/// the task from every later draw.
	/// </summary>
	public bool singleUse;
	/// <summary>
	/// Slot type that GetRandomTasks matches exactly against its slotType argument.
	/// </summary>
	public int type;

	/// <summary>
	/// The asset name doubles as the task id: Find, the single-use variable key and the logged "id"
	/// all use it, so renaming an asset breaks saved references.
	/// </summary>
	public string className { get { return name; } }

	/// <summary>
	/// Loads all assets only once; a null cache means not loaded yet, and an empty result is cached
	/// as well, so assets added later are not picked up.
	/// </summary>
	private static TasksBase[] EnsurePalette() {
		if (_palette != null) {
			return _palette;
		}
		_palette = Resources.LoadAll<TasksBase>("Tasks");
		return _palette;
	}

	/// <summary>
	/// Draws one task for a slot: it keeps tasks whose type equals slotType, sums the weights of
	/// those that pass both Condition and filter, draws r, and walks the same list subtracting
	/// weights until r falls inside one. With eligible weights 3, 5, 2 (sum 10) and r = 4, the
	/// first is skipped (4 &gt;= 3, r becomes 1) and the second is returned (1 &lt; 5). Returns
	/// null when no task is eligible or r is not below the remaining weight.
	/// </summary>
	public static TasksBase GetRandomTasks(Predicate<TasksBase> filter, int slotType) {
		var availableTasks = EnsurePalette();
		TasksBase[] arr;
		int count = 0;
		int index = 0;

		// Two passes, counting and then copying, build an exact-size array of the tasks for this
		// slot.
		foreach (var t in availableTasks) {
			if (t.type == slotType)
				count++;
		}

		arr = new TasksBase[count];
		foreach (var t in availableTasks) {
			if (t.type == slotType)
				arr[index++] = t;
		}
		availableTasks = arr;

		int sum = 0;
		for (int i = 0; i < availableTasks.Length; ++i) {
			// Condition and filter run again in the second loop, so both must give the same answer
			// in each pass, or the weights walked will not match the sum drawn against.
			if (availableTasks[i].Condition() && filter(availableTasks[i])) {
				sum += availableTasks[i].weight;
			}
		}

		// r is drawn against the sum of eligible weights; the walk below relies on r lying inside
		// that total.
		int r = Player.current.GetRandomValue(5, 0, sum);
		for (int i = 0; i < availableTasks.Length; ++i) {
			if (availableTasks[i].Condition() && filter(availableTasks[i])) {
				if (r < availableTasks[i].weight) {
					return availableTasks[i];
				}
				r -= availableTasks[i].weight;
			}
		}
		return null;
	}

	/// <summary>
	/// Linear search by asset name; returns null for a null or empty name or when nothing matches,
	/// and the first match wins if two assets share a name.
	/// </summary>
	public static TasksBase Find(string name) {
		if (string.IsNullOrEmpty(name))
			return null;
		TasksBase[] tasks = EnsurePalette();
		for (int i = 0; i < tasks.Length; i++)
			if (tasks[i].className == name)
				return tasks[i];
		return null;
	}

	/// <summary>
	/// Pays out the reward to the current player and logs it. The single-use flag is written first,
	/// so the task drops out of draws even though the payout comes after it.
	/// </summary>
	public void GetReward() {
		var player = Player.current;

		if (singleUse) {
			player.variables[className] = true;
		}

		// The log entry carries the task id plus either a "diamonds" or a "gold" key, never both.
		var data = new JObject();
		data["id"] = className;

		if (rewardCurrency == TasksCostCurrency.Diamonds) {
			player.AddDiamonds(reward, "Task", className);
			data["diamonds"] = reward;
		} else {
			player.AddGold(reward);
			data["gold"] = reward;
		}

		// Clan stars are added only for players with a nonzero clan id whose role is not
		// Candidate; other players get just the currency.
		if (player.cache.clans.id != 0 && player.cache.clans.role != ClanRole.Candidate) {
			player.tasks.AddStars(level);
		}

		player.LogAction("task", data);
	}

	/// <summary>
	/// Returns the icon key that matches rewardCurrency: "diamond" for Diamonds, "gold" for
	/// everything else.
	/// </summary>
	public string GetIconCost() {
		if (rewardCurrency == TasksCostCurrency.Diamonds)
			return "diamond";
		return "gold";
	}

	/// <summary>
	/// Each task type returns a new Progress bound to this asset, starting at zero until ReadJson
	/// restores saved state.
	/// </summary>
	public abstract TasksProgress CreateProgress();

	/// <summary>
	/// Base eligibility: player level 7 or higher, and for single-use tasks no stored flag under
	/// className. Overrides can add further checks.
	/// </summary>
	protected virtual bool Condition() {
		return Player.current.level >= 7 && (!singleUse || !Player.current.variables.Bool(className));
	}

}

/// <summary>
/// Counts positive gains of any resource whose id appears in resources, up to target.
/// </summary>
public class TasksGetItemResources : TasksLevelCondition {
	[ItemResourceId]
	public string[] resources;
	public int target;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksGetItemResources _task;
		/// <summary>
		/// Progress so far, held between 0 and target by the Min in CheckResource; this is the only
		/// value saved.
		/// </summary>
		private int _count;

		public Progress(TasksGetItemResources task) {
			_task = task;
			_count = 0;
		}

		/// <summary>
		/// Initialize and Deactivate must be called in pairs, or the handler keeps counting on a
		/// player whose task is no longer active.
		/// </summary>
		public override void Initialize(Player p) {
			p.onItemResourcesChanged.AddListener(CheckResource);
		}

		public override void Deactivate(Player p) {
			p.onItemResourcesChanged.RemoveListener(CheckResource);
		}

		/// <summary>
		/// Only the count is saved and target comes from the asset, so lowering target in the asset
		/// below a saved count makes the task complete as soon as it is loaded.
		/// </summary>
		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		/// <summary>
		/// A null object resets to zero, and a missing "count" key also reads as zero.
		/// </summary>
		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		/// <summary>
		/// Puts "count/target" into the localized description at {0}, with the count highlighted:
		/// count 3 and target 10 give "&lt;color=#ffea00&gt;3&lt;/color&gt;/10".
		/// </summary>
		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		/// <summary>
		/// Non-positive amounts are ignored, so losing or spending resources never lowers the
		/// count.
		/// </summary>
		private void CheckResource(Player p, ItemResource item) {
			if (item.amount <= 0)
				return;
			for(int i = 0; i < _task.resources.Length; i++) {
				// The break stops after the first matching id, so listing a resource twice in the
				// asset still counts it once: count 8, target 10 and an amount of 5 give Min(13,
				// 10) = 10.
				if(_task.resources[i] == item.id) {
					_count = Mathf.Min(_count + item.amount, _task.target);
					break;
				}
			}
		}
	}
}

/// <summary>
/// Counts positive gains of every resource, whatever its id, up to target.
/// </summary>
public class TasksGetAnyResources : TasksLevelCondition {
	public int target;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksGetAnyResources _task;
		private int _count;

		public Progress(TasksGetAnyResources task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onItemResourcesChanged.AddListener(CheckResource);
		}

		public override void Deactivate(Player p) {
			p.onItemResourcesChanged.RemoveListener(CheckResource);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		/// <summary>
		/// Every positive change counts by its amount; non-positive changes are ignored.
		/// </summary>
		private void CheckResource(Player p, ItemResource item) {
			if (item.amount <= 0)
				return;
			_count = Mathf.Min(_count + item.amount, _task.target);
		}
	}
}

/// <summary>
/// Counts crafts of one amulet kind, one per craft event, up to target.
/// </summary>
public class TasksCraftAmulet : TasksLevelCondition {
	public int target;
	public AmuletKind amulet;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksCraftAmulet _task;
		private int _count;

		public Progress(TasksCraftAmulet task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onItemsCraft.AddListener(CheckItem);
		}

		public override void Deactivate(Player p) {
			p.onItemsCraft.RemoveListener(CheckItem);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		/// <summary>
		/// A null recipe is ignored, and both the recipe type and its result, cast to AmuletKind,
		/// must match before one is added.
		/// </summary>
		private void CheckItem(Player p, CraftingRecipeItemAmulet item) {
			if (item == null)
				return;
			if(_task.amulet == (AmuletKind)item.result && item.type == CraftingRecipeType.Amulet) {
				_count = Mathf.Min(_count + 1, _task.target);
			}
		}
	}
}

/// <summary>
/// Counts every craft event, one per call, up to target.
/// </summary>
public class TasksCraft : TasksLevelCondition {
	public int target;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksCraft _task;
		private int _count;

		public Progress(TasksCraft task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onItemsCraft.AddListener(CheckItem);
		}

		public override void Deactivate(Player p) {
			p.onItemsCraft.RemoveListener(CheckItem);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		/// <summary>
		/// The recipe is not checked, so any craft, including a null recipe, adds one.
		/// </summary>
		private void CheckItem(Player p, CraftingRecipe item) {
			_count = Mathf.Min(_count + 1, _task.target);
		}
	}
}

/// <summary>
/// After each battle, counts enemy stacks that are dead and died of magic, up to target.
/// </summary>
public class TasksKillMagic : TasksLevelCondition {
	public int target;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksKillMagic _task;
		private int _count;

		public Progress(TasksKillMagic task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onBattleEnd.AddListener(AfterBattle);
		}

		public override void Deactivate(Player p) {
			p.onBattleEnd.RemoveListener(AfterBattle);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		private void AfterBattle(BattleScene scene) {
			// Nothing is counted when the scene is missing, tasks are disabled for that battle, or
			// there is no computer side or army.
			if (!scene || scene.disableTasks || !scene.cpuPlayer || scene.cpuPlayer.totalArmy == null)
				return;


			// Counts stacks, not individual creatures: a dead stack of any size adds one.
			for (int i = 0; i < scene.cpuPlayer.totalArmy.Count; i++) {
				if (!scene.cpuPlayer.totalArmy[i].isDead || !scene.cpuPlayer.totalArmy[i].diedOfMagic)
					continue;
				_count++;
			}

			// The clamp comes after the loop, so during the loop the count may briefly pass
			// target.
			_count = Mathf.Min(_count, _task.target);
		}
	}
}

/// <summary>
/// After each battle, counts dead enemy stacks whose creature class name matches an entry in
/// creature.
/// </summary>
public class TasksKillingCreature : TasksLevelCondition {
	public int target;
	public CreatureName[] creature;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksKillingCreature _task;
		private int _count;

		public Progress(TasksKillingCreature task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onBattleEnd.AddListener(AfterBattle);
		}

		public override void Deactivate(Player p) {
			p.onBattleEnd.RemoveListener(AfterBattle);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		private void AfterBattle(BattleScene scene) {
			if (!scene || scene.disableTasks || !scene.cpuPlayer || scene.cpuPlayer.totalArmy == null)
				return;
			for (int i = 0; i < scene.cpuPlayer.totalArmy.Count; i++) {
				if (!scene.cpuPlayer.totalArmy[i].isDead)
					continue;
				CreatureStack s = scene.cpuPlayer.totalArmy[i];
				// Each matching entry adds one, so a creature listed twice in the asset counts
				// twice for each stack.
				for (int j = 0; j < _task.creature.Length; j++) {
					if (s.creature.metadata.className == _task.creature[j].name) {
						_count++;
					}
				}
			}
			_count = Mathf.Min(_count, _task.target);
		}
	}
}

/// <summary>
/// After each battle, counts dead enemy stacks whose creature profession equals profession, one per
/// stack.
/// </summary>
public class TasksKillingCreatureProfessions : TasksLevelCondition {
	public int target;
	public CreatureProfession profession;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksKillingCreatureProfessions _task;
		private int _count;

		public Progress(TasksKillingCreatureProfessions task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onBattleEnd.AddListener(AfterBattle);
		}

		public override void Deactivate(Player p) {
			p.onBattleEnd.RemoveListener(AfterBattle);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		private void AfterBattle(BattleScene scene) {
			if (!scene || scene.disableTasks || !scene.cpuPlayer || scene.cpuPlayer.totalArmy == null)
				return;
			for (int i = 0; i < scene.cpuPlayer.totalArmy.Count; i++) {
				if (!scene.cpuPlayer.totalArmy[i].isDead)
					continue;
				CreatureMetadata m = scene.cpuPlayer.totalArmy[i].creature.metadata;
				if (_task.profession == m.profession) {
					_count++;
				}
			}
			_count = Mathf.Min(_count, _task.target);
		}
	}
}

/// <summary>
/// After each battle, counts dead enemy stacks whose creature faction equals faction, one per
/// stack.
/// </summary>
public class TasksKillingCreatureFactions : TasksLevelCondition {
	public int target;
	public CreatureFaction faction;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksKillingCreatureFactions _task;
		private int _count;

		public Progress(TasksKillingCreatureFactions task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onBattleEnd.AddListener(AfterBattle);
		}

		public override void Deactivate(Player p) {
			p.onBattleEnd.RemoveListener(AfterBattle);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		private void AfterBattle(BattleScene scene) {
			if (!scene || scene.disableTasks || !scene.cpuPlayer || scene.cpuPlayer.totalArmy == null)
				return;
			for (int i = 0; i < scene.cpuPlayer.totalArmy.Count; i++) {
				if (!scene.cpuPlayer.totalArmy[i].isDead)
					continue;
				CreatureMetadata m = scene.cpuPlayer.totalArmy[i].creature.metadata;
				if (_task.faction == m.faction) {
					_count++;
				}
			}
			_count = Mathf.Min(_count, _task.target);
		}
	}
}

/// <summary>
/// After each battle, counts dead enemy stacks whose creature has the passive with the same id as
/// passive.
/// </summary>
public class TasksKillingCreaturePassives : TasksLevelCondition {
	public int target;
	public CreaturePassive passive;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksKillingCreaturePassives _task;
		private int _count;

		public Progress(TasksKillingCreaturePassives task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onBattleEnd.AddListener(AfterBattle);
		}

		public override void Deactivate(Player p) {
			p.onBattleEnd.RemoveListener(AfterBattle);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		private void AfterBattle(BattleScene scene) {
			if (!scene || scene.disableTasks || !scene.cpuPlayer || scene.cpuPlayer.totalArmy == null)
				return;
			for (int i = 0; i < scene.cpuPlayer.totalArmy.Count; i++) {
				if (!scene.cpuPlayer.totalArmy[i].isDead)
					continue;
				CreatureMetadata m = scene.cpuPlayer.totalArmy[i].creature.metadata;
				// Counts once per matching entry in passives, so a creature carrying the passive
				// twice adds two.
				for (int j = 0; j < m.passives.Length; j++) {
					if (_task.passive.id == m.passives[j].id) {
						_count++;
					}
				}
			}
			_count = Mathf.Min(_count, _task.target);
		}
	}
}

/// <summary>
/// After each battle, counts every dead enemy stack, of any kind, up to target.
/// </summary>
public class TasksKillingCreatureSquads : TasksLevelCondition {
	public int target;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksKillingCreatureSquads _task;
		private int _count;

		public Progress(TasksKillingCreatureSquads task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onBattleEnd.AddListener(AfterBattle);
		}

		public override void Deactivate(Player p) {
			p.onBattleEnd.RemoveListener(AfterBattle);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		private void AfterBattle(BattleScene scene) {
			if (!scene || scene.disableTasks || !scene.cpuPlayer || scene.cpuPlayer.totalArmy == null)
				return;
			for (int i = 0; i < scene.cpuPlayer.totalArmy.Count; i++) {
				if (scene.cpuPlayer.totalArmy[i].isDead)
					_count++;
			}
			_count = Mathf.Min(_count, _task.target);
		}
	}
}

/// <summary>
/// Counts units of one profession gained by the player, by the amount of each increase, up to
/// target.
/// </summary>
public class TasksGetCreatureProfession : TasksLevelCondition {
	public CreatureProfession profession;
	public int target;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksGetCreatureProfession _task;
		private int _count;

		public Progress(TasksGetCreatureProfession task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onUnitsCountChanged.AddListener(CheckCreature);
		}

		public override void Deactivate(Player p) {
			p.onUnitsCountChanged.RemoveListener(CheckCreature);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		/// <summary>
		/// Skipped when the unit name has no metadata, the unit's amount is not positive, or the
		/// change is not an increase. An increase of 4 with count 7 and target 10 gives Min(11, 10)
		/// = 10.
		/// </summary>
		private void CheckCreature(Player p, PlayerUnitsCountChangedEventData data) {
			var m = CreatureMetadata.Find(data.unit.name);
			if (m == null || data.unit.amount <= 0 || data.amountDelta <= 0)
				return;
			if (m.profession == _task.profession) {
				_count = Mathf.Min(_count + data.amountDelta, _task.target);
			}
		}
	}
}

/// <summary>
/// Counts battles won with an army where every non-summoned stack belongs to faction; countWin is
/// the target.
/// </summary>
public class TasksFaction : TasksLevelCondition {
	public CreatureFaction faction;
	public int countWin;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksFaction _task;
		private int _count;

		public Progress(TasksFaction task) {
			_task = task;
			_count = 0;
		}

		public override void Initialize(Player p) {
			p.onBattleEnd.AddListener(AfterBattle);
		}

		public override void Deactivate(Player p) {
			p.onBattleEnd.RemoveListener(AfterBattle);
		}

		public override bool isCompleted { get { return _count >= _task.countWin; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.countWin;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}

		private void AfterBattle(BattleScene scene) {
			// Only wins count; missing scene or army, or tasks disabled for that battle, also skip
			// it.
			if (!scene || scene.disableTasks || !BattleResult.win || !scene.userPlayer || scene.userPlayer.totalArmy == null)
				return;

			// Summoned stacks are exempt, and a single non-summoned stack of another faction fails
			// the battle. An army with no non-summoned stacks keeps complete true and counts.
			bool complete = true;
			for (int i = 0; i < scene.userPlayer.totalArmy.Count; i++) {
				if (!scene.userPlayer.totalArmy[i].isSummoned && scene.userPlayer.totalArmy[i].creature.metadata.faction != _task.faction) {
					complete = false;
					break;
				}
			}
			if (complete) {
				_count = Mathf.Min(_count + 1, _task.countWin);
			}
		}
	}
}

/// <summary>
/// Adds the number reported when a dungeon survival battle finishes, up to target.
/// </summary>
public class TasksKillingUnitSurvival : TasksLevelCondition {
	public int target;

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksKillingUnitSurvival _task;
		private int _count;

		public Progress(TasksKillingUnitSurvival task) {
			_task = task;
			_count = 0;
		}

		/// <summary>
		/// The event is static on the battle configuration rather than on the player, so the player
		/// argument is not used here.
		/// </summary>
		public override void Initialize(Player p) {
			DungeonSurvivalBattleConfiguration.onReportBattleFinish.AddListener(CheckBattle);
		}

		public override void Deactivate(Player p) {
			DungeonSurvivalBattleConfiguration.onReportBattleFinish.RemoveListener(CheckBattle);
		}

		private void CheckBattle(int count) {
			// Zero or negative reports are ignored.
			if (count > 0) _count = Mathf.Min(_count + count, _task.target);
		}

		public override bool isCompleted { get { return _count >= _task.target; } }
		public override TasksBase task { get { return _task; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_count = 0;
				return;
			}
			_count = obj.Int("count", 0);
		}

		public override void WriteJson(JObject obj) {
			obj["count"] = _count;
		}

		public override string GetDescription() {
			string count = "<color=#ffea00>" + _count.ToString() + "</color>/" + _task.target;
			string description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
			return description;
		}
	}
}

/// <summary>
/// Completes once the current player has a nonzero clan id. It derives straight from TasksBase, so
/// only the base Condition applies.
/// </summary>
public class TasksCreateOrJoinClan : TasksBase {

	public override TasksProgress CreateProgress() {
		return new Progress(this);
	}

	private class Progress : TasksProgress {
		private TasksCreateOrJoinClan _tasks;
		private bool _isCompleted;

		public Progress(TasksCreateOrJoinClan task) {
			_tasks = task;
			_isCompleted = false;
		}

		/// <summary>
		/// The getter also checks the clan id on each read and latches: once true it stays true,
		/// even if the player later leaves the clan.
		/// </summary>
		public override bool isCompleted {
			get {
				return _isCompleted ? true : _isCompleted = Player.current.cache.clans.id != 0;
			}
		}

		public override TasksBase task { get { return _tasks; } }

		public override void ReadJson(JObject obj) {
			if (obj == null) {
				_isCompleted = false;
				return;
			}
			// Restores the latched flag, so a task completed in an earlier session stays completed
			// after loading.
			_isCompleted = obj.Bool("isCompleted");
		}

		public override void WriteJson(JObject obj) {
			obj["isCompleted"] = _isCompleted;
		}

		public override string GetDescription() {
			return Localization.GetMessage("Tasks." + id + ".Description");
		}

		/// <summary>
		/// Same check as the getter, run when the remote status changes; it never sets the flag
		/// back to false.
		/// </summary>
		private void Update(Player p) {
			if (!_isCompleted)
				_isCompleted = p.cache.clans.id != 0;
		}

		/// <summary>
		/// Subscribes on Player.current rather than on p, so the player that Deactivate
		/// unsubscribes from must be the same current player.
		/// </summary>
		public override void Initialize(Player p) {
			Player.current.onRemoteStatusChanged.AddListener(Update);
		}

		public override void Deactivate(Player p) {
			Player.current.onRemoteStatusChanged.RemoveListener(Update);
		}
	}
}
