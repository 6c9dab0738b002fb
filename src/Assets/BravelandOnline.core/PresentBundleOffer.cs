/*
 * A time-limited offer of type "presentBundle" that carries a purchase limit and count, a minimum
 * diamond amount, an item list and an icon name. It is built either from a server request or from
 * saved JSON. Both paths go through ReadData, which rejects the offer when data is missing or the
 * items fail BundleOffer.FilterItems. WriteJson stores the fields flat on the object, which is why
 * ReadJson passes the top-level object to ReadData. Refresh updates the counters and remaining
 * time from a later server result, and CreateSlot and Present build the UI.
 */
using System;
using RalteNex;
using LitJson;
using UnityEngine;
namespace BravelandOnline.Core
{
  public sealed class PresentBundleOffer : TimeOffer
  {
    public const string TypeId = "presentBundle";

    public int minDiamonds { get; private set; }
    public int maxAmount { get; private set; }
    public int amount { get; private set; }
    public JArray items { get; private set; }
    public string icon { get; private set; }

    public override bool ReadRequest(ref OfferInfoCache info, RemoteRequestSecure request)
    {
      if (!base.ReadRequest(ref info, request))
      {
        return false;
      }

      // Negative limits from the server are clamped to 0, and a fresh offer starts with no
      // purchases counted.
      maxAmount = (int)Mathf.Max(0, request.result.Int("maxAmount"));
      amount = 0;
      var data = request.result.Object("data");
      if (!ReadData(data))
      {
        return false;
      }

      return true;
    }

    public override bool ReadJson(JObject obj, DateTime baseTimestampUtc)
    {
      if (!base.ReadJson(obj, baseTimestampUtc))
      {
        return false;
      }

      maxAmount = obj.Int("maxAmount");
      amount = obj.Int("amount");
      if (!ReadData(obj))
      {
        return false;
      }

      return true;
    }

    public override void WriteJson(JObject obj)
    {
      base.WriteJson(obj);

      // Zero, null and blank values are left out; reading them back gives the same defaults.
      if (maxAmount != 0)
      {
        obj["maxAmount"] = (JValue)maxAmount;
      }
      if (amount != 0)
      {
        obj["amount"] = (JValue)amount;
      }
      if (minDiamonds != 0)
      {
        obj["minDiamonds"] = (JValue)minDiamonds;
      }
      if (items != null)
      {
        obj["items"] = items;
      }
      if (!PPText.IsNullOrWhiteSpace(icon))
      {
        obj["icon"] = (JValue)icon;
      }
    }

    public override OfferBarSlot CreateSlot()
    {
      var prefab = Resources.Load<OfferBarSlot>("Prefabs/Offers/DefaultSlot");
      var slot = UnityEngine.Object.Instantiate(prefab);
      // Icon fallback order: play the icon name directly, then TryConfigureIcon, then the "chest"
      // animation.
      if (!String.IsNullOrEmpty(icon) && slot.icon.TryPlay(icon))
      {}
      else if (!OfferBarSlot.TryConfigureIcon(slot.icon, icon))
      {
        slot.icon.Play("chest");
      }
      return slot;
    }

    /// <summary>
    /// Missing keys keep the current maxAmount, amount and minDiamonds.
    /// </summary>
    public void Refresh(JObject result)
    {
      maxAmount = result.Int("maxAmount", maxAmount);
      amount = result.Int("amount", amount);

      var now = result.DateTimeUtc("now");
      var activeTo = result.DateTimeUtc("activeTo");
      var duration = result.Double("duration");
      // The remaining time is recomputed only when no duration is given and both times are
      // present. For example, now 12:00:00 and activeTo 12:10:00 give 600 seconds, and activeTo at
      // or before now gives 0, which expires the offer.
      if (duration == 0d && now > DateTime.MinValue && activeTo > DateTime.MinValue)
      {
        _seconds = activeTo > now ? Math.Max(0d, (activeTo - now).TotalSeconds) : 0d;
      }

      var data = result.Object("data");
      minDiamonds = (int)Mathf.Max(0, data.Int("minDiamonds", minDiamonds));
    }

    public override void Present()
    {
      base.Present();

      var popup = (PresentBundleOfferPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/Offers/PresentBundleOfferPopup"));
      popup.Configure(this);
    }

    #region Internals
    private bool ReadData(JObject data)
    {
      if (data == null)
      {
        return false;
      }

      minDiamonds = (int)Mathf.Max(0, data.Int("minDiamonds"));
      items = data.Array("items");
      if (!BundleOffer.FilterItems(id, items))
      {
        return false;
      }

      icon = data.String("icon");
      return true;
    }
    #endregion
  }
}
