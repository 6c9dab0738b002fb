/*
 * Gives crafting a common view of the costs a recipe consumes, whether item resources or whole
 * items, with amount, icon, add, spend and log operations. Item resource costs are shared objects
 * cached per table index, while item costs wrap an Item. CraftingSession carries one crafting run:
 * it optionally consumes the cost up front, builds the craft coroutine for the caller to run, and
 * holds the log, the list popup, an item id and free-form per-run state that recipe steps can
 * share.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;
using LitJson;

namespace BravelandOnline {
/// <summary>
/// Abstract cost entry; subclasses decide where the available amount comes from and how adding,
/// spending and logging are done.
/// </summary>
public abstract class CraftingResource
{
	public abstract CraftingResourceType type { get; }
	public abstract string id { get; }
	public abstract string title { get; }
	public abstract bool notForPurchase { get; }	// contribute in "missing resources" alert popup

	/// <summary>
	/// Subclasses that return true here also override OnTap; the base coroutine is null.
	/// </summary>
	public virtual bool hasTapHandler { get { return false; } }
	public virtual IEnumerator OnTap () { return null; }

	public abstract int GetAvailableAmount ();
	public abstract void GetIcon (out PPSpriteBundle bundle, out string sprite, out float scale);

	public abstract void Add (int amount);
	public abstract bool Spend (int amount);

	public abstract void Log (LitJson.JObject log, int amount);

	// misc

	public void ConfigureSprite (PPSprite sprite) {
		PPSpriteBundle bundle;
		string sprName;
		float scale;
		GetIcon (out bundle, out sprName, out scale);
		sprite.ChangeBundle (bundle, sprName);
		sprite.scale = scale * sprite.startScale;
		if (sprName == "weapon_dagger_common" || sprName == "weapon_dagger_golden")
			sprite.transform.localPosition = new UnityEngine.Vector3 (sprite.transform.localPosition.x - 2f, sprite.transform.localPosition.y + 6f, sprite.transform.localPosition.z);
	}
}


public sealed class CraftingResourceItemResource : CraftingResource
{
	/// <summary>
	/// One wrapper per item resource table index, created on demand; the array is sized from the
	/// table on first use.
	/// </summary>
	private static CraftingResourceItemResource[] _resourcesCache;

	/// <summary>
	/// Returns null for ids missing from the table; repeated calls with the same id give the same
	/// instance.
	/// </summary>
	public static CraftingResourceItemResource Get (string id) {
		int index = Tables.FindItemResourceIndex (id);
		if (index < 0)
			return null;
		if (_resourcesCache == null)
			_resourcesCache = new CraftingResourceItemResource[Tables.ItemResources.Length];
		return _resourcesCache [index] ?? (_resourcesCache [index] = new CraftingResourceItemResource (index));
	}

	private CraftingResourceItemResource (int index) {
		this.index = index;
	}

	public override CraftingResourceType type { get { return CraftingResourceType.ItemResource; } }
	public override bool notForPurchase { get { return Tables.ItemResources [index].NotForPurchase; } }
	public override string id { get { return Tables.ItemResources [index].Id; } }
	public override string title { get { return Tables.ItemResources [index].GetTitle (); } }
	public int index { get; private set; }

	public override bool hasTapHandler { get { return true; } }

	public override int GetAvailableAmount () {
		// Reads the player's stock by table index, not by id.
		return Player.current.GetItemResource (index);
	}

	public override void GetIcon (out PPSpriteBundle bundle, out string sprite, out float scale) {
		bundle = PPSpriteBundle.Load ("ItemResources");
		sprite = Tables.ItemResources [index].Icon;
		scale = 1f;
	}

	public override IEnumerator OnTap () {
		// Tapping opens the purchase popup for this resource; the null return means there is
		// nothing to wait for.
		ItemResourcesBuyPopup.Spawn (index);
		return null;
	}

	public override void Add (int amount) {
		Player.current.AddItemResource (new ItemResource(Tables.ItemResources [index].Id, amount));
	}

	public override bool Spend (int amount) {
		return Player.current.SpendItemResource (new ItemResource (Tables.ItemResources [index].Id, amount));
	}

	/// <summary>
	/// Adds an id and amount entry to the "itemResources" array of the log, created by EnsureArray
	/// if needed.
	/// </summary>
	public override void Log (LitJson.JObject log, int amount) {
		var itemResources = log.EnsureArray ("itemResources");
		itemResources.Add (new LitJson.JObject (2) { { "id", Tables.ItemResources [index].Id }, { "amount", amount } });
	}
}


/// <summary>
/// Cost entry for a whole item, keyed by the item's name, and never marked as not for purchase.
/// </summary>
public sealed class CraftingResourceItem : CraftingResource
{
	public CraftingResourceItem (Item item) { this.item = item; }

	public override CraftingResourceType type { get { return CraftingResourceType.Item; } }
	public override string id { get { return item.name; } }
	public override bool notForPurchase { get { return false; } }
	public override string title { get { return item.GetTitle (null); } }

	public override bool hasTapHandler { get { return true; } }

	public override IEnumerator OnTap () {
		// Tapping shows an alert with the item's title instead of a purchase popup.
		AlertPopup.Create(-1f, string.Format(Localization.GetMessage("CraftingResource.CreateItem"), item.GetTitle(null, -1)));
		return null;
	}

	public Item item { get; private set; }

	public override int GetAvailableAmount () {
        var itemData = Player.current.GetItem(item);
		return itemData != null ? itemData.amount : 0;
	}

	public override void GetIcon (out PPSpriteBundle bundle, out string sprite, out float scale) {
        var itemData = Player.current.GetItem(item);
		bundle = item.iconBundle;
        sprite = item.GetIconSprite(itemData);
        scale = 0.65f;
    }

	public override void Add (int amount) {
		Player.current.AddItem (item, amount);
	}

	public override bool Spend (int amount) {
		return Player.current.SpendItem (item, amount);
	}

	public override void Log (LitJson.JObject log, int amount) {
		var items = log.EnsureArray ("items");
		items.Add (new LitJson.JObject (2) { { "id", item.className }, { "amount", amount } });
	}
}


/// <summary>
/// State of one crafting run; instances are made only through Craft.
/// </summary>
public class CraftingSession
{
	private Dictionary<object, object> _state;

	private CraftingSession (CraftingRecipe recipe) {
		this.recipe = recipe;
		this.rebuildCost = false;
	}

	public LitJson.JObject log { get; set; }

	public CraftingRecipe recipe { get; private set; }

	public bool rebuildCost { get; set; }

	public CraftItemsPopup itemsPopup { get; set;}

	public int itemId {get; set;}

	/// <summary>
	/// Shared key/value state for the steps of a run; the dictionary is created on the first Set,
	/// and Get reports false with a null value until then.
	/// </summary>
	public void Set (object key, object value) {
		if (_state == null)
			_state = new Dictionary<object, object> ();
		_state [key] = value;
	}

	public bool Get (object key, out object value) {
		if (_state == null) {
			value = null;
			return false;
		}
		return _state.TryGetValue (key, out value);
	}

	/// <summary>
	/// When the recipe spends immediately and the cost cannot be consumed, returns null with
	/// craftRoutine null and nothing crafted. Otherwise the returned session comes with a coroutine
	/// from CraftRecipe that the caller must run; refreshCost is set to false on every path here.
	/// </summary>
	public static CraftingSession Craft (CraftingRecipe recipe, List<CraftingResourceCost> cost, out IEnumerator craftRoutine, CraftItemsPopup popup, int _itemId, out bool refreshCost) {
		craftRoutine = null;
		refreshCost = false;
		if (recipe.spendImmediately && !CraftingRecipe.ConsumeResourcesCost (recipe, cost)) {
			refreshCost = false;
			return null;
		}
		var session = new CraftingSession (recipe);
		session.itemsPopup = popup;
		session.itemId = _itemId;
		craftRoutine = CraftingRecipe.CraftRecipe (session);
		return session;
	}
}

}
