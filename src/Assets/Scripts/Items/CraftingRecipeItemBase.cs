/*
 * Defines the crafting recipes whose product is an equipment item or an item resource, plugging
 * them into the shared CraftingRecipe flow. Craft grants the product to the current player and
 * writes the recipe name and result into the session log. AfterCraft then shows popups one after
 * another, each waiting until the previous popup object is gone. Item recipes can also prompt the
 * player to equip the new item when it beats the one equipped in that slot. The triggered subclass
 * links an item to a trigger recipe and supports converting the item back into the trigger's item.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline {

/// <summary>
/// Recipe wrapping a single Item; the item may be unset, so most members test it before use and
/// fall back to empty or null values.
/// </summary>
public abstract class CraftingRecipeItemBase : CraftingRecipe
{
    public Item	item;

    /// <summary>
    /// Indexed by the integer value of the item's slot, so an item whose slot value is 2 is listed
    /// as a Belt recipe; the order must follow the slot enumeration.
    /// </summary>
    public static readonly CraftingRecipeType[] ItemSlotMap = new CraftingRecipeType[] { CraftingRecipeType.Weapon, CraftingRecipeType.Armor, CraftingRecipeType.Belt, CraftingRecipeType.Boots, CraftingRecipeType.Amulet, CraftingRecipeType.Ring };

    protected CraftingRecipeItemBase() {
    }

	public override string title {
		get { return item ? item.GetTitle (null) : string.Empty; }
	}
    public override string GetDescription {
        get {
            if (!item)
                return string.Empty;
            return item.GetDescriptionItemEffects (0, true);
        }
    }

    public override CraftingRecipeType type {
		// Slot values outside the map, or a missing item (index -1), give Unknown instead of
		// throwing.
		get { int i = item ? (int)item.slot : -1; return (i >= 0 && i < ItemSlotMap.Length) ? ItemSlotMap [i] : CraftingRecipeType.Unknown; }
	}

    public override GameCost cost {
        // Keeps the currency of the base cost but recomputes the amount for the current player and
        // this recipe.
        get { return new GameCost { currency = baseCost.currency, value = Core.PlayerExtensions.UpdateCostItem(Player.current, this)}; }
    }

    public override bool hasHint {
		get { return item; }
	}

    /// <summary>
    /// Searches only the recipes of the category mapped from the item's slot and matches by class
    /// name, so a different Item instance with the same name still finds its recipe; returns null
    /// when nothing matches.
    /// </summary>
    public static CraftingRecipeItemBase FindRecipe (Item item) {
        if (!item)
            return null;

        var iter = EnumerateRecipes (ItemSlotMap [(int)item.slot]);
        while (iter.MoveNext()) {
            var itembase = iter.current as CraftingRecipeItemBase;
            if (itembase != null && itembase.item && itembase.item.className == item.className)
                return itembase;
        }
        return null;
    }

	public override IEnumerator Craft(CraftingSession session) {
		var player = Player.current;
		// The item is granted at once; returning null means the crafting coroutine has no further
		// steps.
		player.AddItem(item, 1);

		// The log object is created on first use so other steps can add to the same object.
		if (session.log == null) session.log = new LitJson.JObject();
		session.log ["recipe"] = name;
		session.log ["result"] = new LitJson.JObject(2) { { "type", "item" }, { "id", item.className } };

		return null;
	}

	public override IEnumerator AfterCraft (CraftingSession session) {
		// Each popup is polled once per frame until it is closed and destroyed, so the equip
		// prompt appears only after the success alert is dismissed.
		var popup = AlertPopup.Create(string.Format (Localization.GetMessage ("CraftingRecipeItemBase.SuccessCreate"), item.GetTitle (null, -1)));
		while (popup) yield return null;
		var popup2 = PromptEquip(item, session);
		while (popup2) yield return null;
	}

    /// <summary>
    /// Returns null, so callers wait for nothing, when the player holds no data for the item or
    /// when the equipped item is at least as good. An equipped item is better if its current min
    /// level is higher, or equal with an equal or higher cost currency. Example: crafted level 5
    /// against equipped level 7 gives no prompt.
    /// </summary>
    protected static Popup PromptEquip(Item item, CraftingSession session)
	{
        var itemData = Player.current.GetItem(item);
		if (itemData == null || itemData.amount < 0)
			return null;
		var equipped = Player.current.GetEquippedItem(itemData.item.slot);
		if (equipped != null) {
			if (itemData.GetCurrentMinLevel() < equipped.GetCurrentMinLevel() || (itemData.GetCurrentMinLevel() == equipped.GetCurrentMinLevel() && itemData.item.costCurrency <= equipped.item.costCurrency))
				return null;
		}
		var popup = PromptPopup.Create (Localization.GetMessage("AdventureWorldMapScript.ChallengeTreasure2Complete.2"), 1f, 1f);
        // On Yes the item is equipped in its own slot, the hero popup opens, and the crafting list
        // popup stored on the session is closed.
        popup.onResult = (PromptPopup p) => {
			if (p.result == PromptPopupResult.Yes) {
				Player.current.SetEquippedItem(itemData.item.slot, itemData);
				HeroPopup.Spawn();
				session.itemsPopup.Close ();
			}
		};
		return popup;
	}


    /// <summary>
    /// The sprite name depends on the player's data for the item; the large icon uses scale 1
    /// against 0.5 for the small one.
    /// </summary>
    public override void GetLargeIcon (out PPSpriteBundle bundle, out string sprite, out float scale) {
		scale = 1f;
		if (item) {
            var itemData = Player.current.GetItem(item);
			bundle = item.iconBundle;
            sprite = item.GetIconSprite(itemData);
		} else {
			bundle = null;
			sprite = null;
		}
	}

	public override void GetSmallIcon(out PPSpriteBundle bundle, out string sprite, out float scale) {
        scale = 0.5f;
        if (item)
        {
            var itemData = Player.current.GetItem(item);
            bundle = item.iconBundle;
            sprite = item.GetIconSprite(itemData);
        }
        else
        {
            bundle = null;
            sprite = null;
        }
    }

    public override void ShowHint (){
        if (!item)
            return;

        var playeritem = BravelandOnline.Core.Player.current.GetItem(item);
        // Players who own at least one copy get the conversion popup, which receives this recipe
        // so it can call the conversion members below; others only see item info.
        if (playeritem != null && playeritem.amount > 0)
            CommonUI.current.MakeItemConversionPopup(item, 0, this);
        else
            CommonUI.current.MakeItemInfoPopup(null, item, 0, true);
	}

	public override int GetProductAmount() {
        var playeritem = BravelandOnline.Core.Player.current.GetItem(item);
        // Amount the player currently owns of the product, 0 when there is no data for it.
        return playeritem != null ? playeritem.amount	: 0;
	}


	// inherit from this class to get item conversion support

	public virtual string textConversionButton {
		get { return string.Empty; }
	}

    public virtual string MessageConversion1 () {
		return string.Empty;
	}

	public virtual string MessageConversion2 () {
		return string.Empty;
	}

	public virtual void ApplyConversion () {
	}

	public virtual string GetConversionResult () {
		return string.Empty;
	}

    public virtual void FillAttributeIcons(List<ItemAttributeIcon> target, PlayerItemData data) {
        item.FillAttributeIcons (target, data);
    }
}


/// <summary>
/// Recipe for an item linked to a trigger recipe with a chance between 0 and 1; it takes its min
/// level from the trigger and can be converted back into the trigger's item.
/// </summary>
public class CraftingRecipeItemTriggered : CraftingRecipeItemBase
{
    public CraftingRecipeItem trigger;	// could be null, in case trigger item was deleted
    [Range (0, 1)] public float probability;

	public override int minLevel {
		get { return trigger ? trigger.minLevel : 0; }
	}

	/// <summary>
	/// Registers this recipe in the trigger's list of triggered recipes, creating the list on first
	/// registration, so the trigger recipe can reach every recipe linked to it.
	/// </summary>
	protected override void Initialize () {
		if (trigger) {
			var triggered = trigger.triggered ?? (trigger.triggered = new List<CraftingRecipeItemTriggered>());
			triggered.Add (this);
		}
	}

	public override IEnumerator AfterCraft (CraftingSession session)
	{
		// Only the equip prompt is shown, without the success alert used by the base class.
		var popup = PromptEquip(item, session); // item and not trigger.item!
		while (popup) yield return null;
    }

    public override void SetDescription (PPTextMesh description) {
		// The chance text is written only when a trigger exists and the player has reached its
		// level; otherwise the description object is left as it was.
		if (trigger && Player.current.level >= minLevel) {
			description.transform.gameObject.SetActive (true);
			var sc = Utilities.ChanceToString (probability);
			// Accumulated triggers show the raw percentage, e.g. probability 0.25 becomes "25%",
			// instead of the chance text formatted by Utilities.
			if (trigger.isAccumulated) {
				sc = string.Format ("{0}%", ((probability) * 100f).ToString());
			}
			description.text = PPText.WrapRich (string.Format (Localization.GetMessage ("CraftingRecipeItemTriggered.Chance"), sc, this.trigger.title), 55);
        }
	}

	public override void SetDescriptionEffect (PPTextMesh description) {
        description.transform.gameObject.SetActive (true);
		description.color = CommonUI.current.uiDarkColor;
        if (Player.current.level >= minLevel)
        {   
            var builder = new StringBuilder();
            builder.Append(GetDescription);
            // A newline is appended only after non-empty effect text, then the text is wrapped at
            // 60.
            if (!string.IsNullOrEmpty(builder.ToString()))
                builder.Append("\n");
            description.text = PPText.WrapRich(builder.ToString(), 60);
         }
        else 
            base.SetDescriptionEffect(description);
    }

	// conversion

	public override string textConversionButton {
		get { return Localization.GetMessage ("RewardItemConversionPopup.ConversionContentText0"); }
	}

    public override string MessageConversion1 () {
        var result = GetConversionResult();
        return string.Format(Localization.GetMessage("CraftingRecipeItemTriggered.SimplifyAndGet"), title, result);
	}

    public override string MessageConversion2 () {
        var result = GetConversionResult ();
		return string.Format (Localization.GetMessage ("CraftingRecipeItemTriggered.DestroyAndGet"), title, result);
    }

	/// <summary>
	/// The conversion result is the trigger's title, which both conversion messages insert next to
	/// this recipe's title.
	/// </summary>
	public override string GetConversionResult () {
        var cost = trigger ? trigger.title : string.Empty;
        return cost;
    }

    public override void ApplyConversion () {
        // The trigger item is granted and the action logged only after one copy of this item was
        // spent successfully.
        if (trigger && Player.current.SpendItem (item, 1)) {
            Player.current.AddItem(trigger.item);
            Player.current.LogAction("item.conversion", new LitJson.JObject(2) { { "from", item.className }, { "to", trigger.item.className } });
        }
    }
}



/// <summary>
/// Recipe that produces an amount of an item resource from other item resources, gated by a fixed
/// player level.
/// </summary>
public class CraftingRecipeResource : CraftingRecipe
{
	public int level;
	public ItemResource target;
	public ItemResource[] resources;

	public override string title {
		get {
			// Resolves the display title through the item resource table by the target's id.
			int index = Tables.FindItemResourceIndex (target.id);
			return Tables.ItemResources [index].GetTitle ();
		}
	}

	public override CraftingRecipeType type {
		get { return CraftingRecipeType.ItemResource; }
	}

	public override int minLevel {
		get { return level; }
	}

	public override void ConfigureLargeSprite (PPSprite sprite) {
		int index = Tables.FindItemResourceIndex (target.id);
		sprite.ChangeBundle (Resources.Load<PPSpriteBundle> ("SpriteBundles/ItemResources"), Tables.ItemResources [index].Icon);
		sprite.scale	= 1f * Vector2.one;
	}

	/// <summary>
	/// Capacity is reserved for every listed entry, but ids unknown to the table and amounts of
	/// zero or less are skipped, so fewer costs may be added.
	/// </summary>
	public override void FillResourcesCost (ICraftingCostContainer costContainer) {
		int count = resources != null ? resources.Length : 0;
		costContainer.EnsureCapacity (count);
		if (resources != null) {
			for (int i = 0; i < resources.Length; i++) {
				var resource = CraftingResourceItemResource.Get (resources [i].id);
				if (resource == null || resources [i].amount <= 0)
					continue;
				costContainer.AddCost (resource, resources [i].amount);
			}
		}
	}

	public override IEnumerator Craft (CraftingSession session) {
		var player = Player.current;
		player.AddItemResource (target);

		if (session.log == null) session.log = new LitJson.JObject();
		session.log ["recipe"] = name;
		session.log ["result"] = new LitJson.JObject (2) { { "type", "itemResource" }, { "id", target.id }, { "amount", target.amount } };

		return null;
	}

	public override IEnumerator AfterCraft (CraftingSession session) {
		// The amount suffix is added only above one, e.g. amount 3 gives " (x3)" after the title.
		var popup = AlertPopup.Create (string.Format(Localization.GetMessage("CraftingRecipeItemBase.SuccessCreate"), title + (target.amount > 1 ? string.Format (" (x{0})", target.amount) : string.Empty)));
		while (popup) yield return null;
	}
}

}
