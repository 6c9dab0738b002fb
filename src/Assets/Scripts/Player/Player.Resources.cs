/*
 * Keeps the player's gold, diamonds, runes, experience, level and item resources, along with
 * lifetime totals of what was earned and spent. Each add or spend checks the amount, changes the
 * balance and its total, then fires the matching change event. Diamond moves and level-ups are
 * also written to the action log. Spends refuse without changing anything when the balance is
 * short. ReturnCost undoes a Spend by restoring the balance and lowering the spent total. Item
 * resources are stored at the index Tables gives their id.
 */
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
	// Gold, diamonds, runes, experience and item resources, with what was spent and earned.
	public partial class Player
	{
		public int gold { get; private set; }
		public int diamonds { get; private set; }
		public int runes { get; private set; }
		public int xp { get; private set; }
		public int level { get; private set; }

		/// <summary>
		/// Lifetime totals are kept as long, and the Total...Spendings methods hand them out
		/// through out parameters.
		/// </summary>
		long _goldSpent, _goldEarned, _diamondsSpent, _diamondsEarned;
		long _resourcesSpent, _resourcesEarned, _itemsSpent, _itemsEarned;
		/// <summary>
		/// Count for each item resource, indexed as Tables.FindItemResourceIndex numbers their ids.
		/// </summary>
		int[] _itemResources;

		public void AddGold(int amount)
		{
			if (amount <= 0)
				return;
			gold += amount;
			_goldEarned += amount;
			onGoldChanged.Fire(this);
		}

		public bool SpendGold(int amount)
		{
			// Negative amounts are refused. Zero passes the check, changes nothing, still fires
			// the event and returns true.
			if (amount < 0 || gold < amount)
				return false;
			gold -= amount;
			_goldSpent += amount;
			onGoldChanged.Fire(this);
			return true;
		}

		public void AddDiamonds(int amount, string category, string detail)
		{
			if (amount <= 0)
				return;
			diamonds += amount;
			_diamondsEarned += amount;
			LogAction("diamonds.add", new JObject(3) { { "diamonds", amount }, { "category", category }, { "detail", detail } });
			onDiamondsChanged.Fire(this);
		}

		public bool SpendDiamonds(int amount, string category, string detail)
		{
			if (amount < 0 || diamonds < amount)
				return false;
			diamonds -= amount;
			_diamondsSpent += amount;
			LogAction("diamonds.spend", new JObject(3) { { "diamonds", -amount }, { "category", category }, { "detail", detail } });
			onDiamondsChanged.Fire(this);
			return true;
		}

		public bool Check(GameCost cost)
		{
			// Gold is checked against gold, and any other currency is checked against diamonds. A
			// zero cost always passes.
			return cost.currency == GameCurrency.Gold ? gold >= cost.value : diamonds >= cost.value;
		}

		public bool Spend(GameCost cost, string category, string detail)
		{
			return cost.currency == GameCurrency.Gold ? SpendGold(cost.value) : SpendDiamonds(cost.value, category, detail);
		}

		// Gives back a cost spent for an operation the server refused.
		public void ReturnCost(GameCost cost)
		{
			// Zero and negative costs are ignored. Otherwise the balance goes back up and the
			// spent total is lowered by the same value, so the totals read as if the spend never
			// happened.
			if (cost.value <= 0)
				return;
			if (cost.currency == GameCurrency.Gold)
			{
				gold += cost.value;
				_goldSpent -= cost.value;
				onGoldChanged.Fire(this);
			}
			else
			{
				diamonds += cost.value;
				_diamondsSpent -= cost.value;
				onDiamondsChanged.Fire(this);
			}
		}

		public void TotalGoldSpendings(out long spent, out long earned)
		{
			spent = _goldSpent;
			earned = _goldEarned;
		}

		public void TotalDiamondsSpendings(out long spent, out long earned)
		{
			spent = _diamondsSpent;
			earned = _diamondsEarned;
		}

		public void TotalResourceSpendings(out int spent, out int earned)
		{
			spent = (int)_resourcesSpent;
			earned = (int)_resourcesEarned;
		}

		public void TotalItemSpendings(out int spent, out int earned)
		{
			spent = (int)_itemsSpent;
			earned = (int)_itemsEarned;
		}

		public void AddRunes(int amount)
		{
			// Unlike the other adds, this one accepts negative amounts, clamped so runes never
			// drop below zero: 3 runes plus -5 gives 0.
			if (amount == 0)
				return;
			runes = Mathf.Max(0, runes + amount);
			onRunesChanged.Fire(this);
		}

		public bool SpendRunes(int amount)
		{
			if (amount < 0 || runes < amount)
				return false;
			runes -= amount;
			onRunesChanged.Fire(this);
			return true;
		}

		public void AddXP(int amount)
		{
			if (amount <= 0)
				return;
			xp += amount;
			onXPChanged.Fire(this);
		}

		// How many levels the experience has earned that are not taken yet.
		public int ShouldLevelUp()
		{
			// The level cannot pass the level cap or the number of rows in Tables.Levels. The row
			// at index level holds the XP the next level needs. For example, level 2 with xp 500,
			// where rows 2 and 3 need 300 and 600, stops at target 3 and returns 1.
			int max = Mathf.Min(this.GetMaxLevel(), Tables.Levels.Length);
			int target = level;
			while (target < max && xp >= Tables.Levels[target].XP)
				target++;
			return target - level;
		}

		public void LevelUp()
		{
			// Raises one level per call even when several are earned, so getting all of them means
			// calling until ShouldLevelUp returns zero. RefreshFactions runs before the log and
			// the event.
			if (ShouldLevelUp() <= 0)
				return;
			level++;
			RefreshFactions();
			LogAction("levelUp", new JObject(2) { { "level", level }, { "xp", xp } });
			onLevelChanged.Fire(this);
		}

		public int GetItemResource(int index)
		{
			// An index out of range, a negative one included, reads as zero.
			return index >= 0 && index < _itemResources.Length ? _itemResources[index] : 0;
		}

		public int GetItemResource(string id)
		{
			return GetItemResource(Tables.FindItemResourceIndex(id));
		}

		public void AddItemResource(ItemResource resource)
		{
			int index = Tables.FindItemResourceIndex(resource.id);
			// Ids with no table index and non-positive amounts are dropped without any event.
			if (index < 0 || resource.amount <= 0)
				return;
			_itemResources[index] += resource.amount;
			_resourcesEarned += resource.amount;
			onItemResourcesChanged.Fire(this, resource);
		}

		public bool SpendItemResource(ItemResource resource)
		{
			int index = Tables.FindItemResourceIndex(resource.id);
			// A negative amount, an unknown id or a short balance refuses with no change. Zero
			// passes and only fires the event.
			if (index < 0 || resource.amount < 0 || _itemResources[index] < resource.amount)
				return false;
			_itemResources[index] -= resource.amount;
			_resourcesSpent += resource.amount;
			onItemResourcesChanged.Fire(this, resource);
			return true;
		}
	}
}
