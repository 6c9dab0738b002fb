/*
 * Keeps the client's list of available offers, parsed from JSON, along with sets of accepted,
 * rejected and ended offer ids. ReadJson replaces or extends that state and only sets a dirty
 * flag. Listeners on onChanged are told later, when the player's remote status changes, which is
 * why Initialize must hook RefreshOffers first. Acceptance wins over the other states: CheckOffer
 * tests accepted first, and reads skip rejected or ended ids that are already accepted. WriteJson
 * and ToJson write the full state back under the same keys that ReadJson replaces.
 */
using System;
using System.Collections.Generic;
using LitJson;
using RalteNex;
namespace BravelandOnline.Core
{
  public class OffersCache
  {
    /// <summary>
    /// Set by every ReadJson call and cleared by RefreshOffers, so a status change that follows no
    /// read fires nothing.
    /// </summary>
    private bool _changed;

    public readonly Event<OffersCache> onChanged = new Event<OffersCache>();

    private HashSet<int> _acceptedOffers = new HashSet<int>();
    private HashSet<int> _rejectedOffers = new HashSet<int>();
    private HashSet<int> _endedOffers = new HashSet<int>();

    public List<OfferInfoCache> offers { get; private set; }

    public OffersCache()
    {
      offers = new List<OfferInfoCache>();
    }

    public void Initialize(Player player)
    {
      player.onRemoteStatusChanged.AddListener(RefreshOffers);
    }

    public OfferStatus CheckOffer(int offerId)
    {
      if (_acceptedOffers.Contains(offerId))
      {
        return OfferStatus.Accepted;
      }
      if (_rejectedOffers.Contains(offerId))
      {
        return OfferStatus.Rejected;
      }
      if (_endedOffers.Contains(offerId))
      {
        return OfferStatus.Ended;
      }
      return OfferStatus.None;
    }

    public void Reset()
    {
      offers.Clear();
      _acceptedOffers.Clear();
      _rejectedOffers.Clear();
      _endedOffers.Clear();
    }

    /// <summary>
    /// Keys missing from obj leave that part of the state as it was. "accepted" is read before
    /// "rejected" so the rejected filter checks the new accepted set.
    /// </summary>
    public void ReadJson(JObject obj, bool update)
    {
      JValue jValue;

      if (obj.TryGetValue("available", out jValue))
      {
        offers.Clear();
        // A lambda that returns false drops the entry. Entries with id <= 0 or an empty type are
        // dropped. The defaults mark a missing parent (-1) and an open-ended active window.
        jValue.Array().Fill(offers, (JValue v, out OfferInfoCache cache) =>
        {
          cache.id = v.Int("id");
          cache.v = v.Int("v");
          cache.type = v.String("type");
          cache.priority = v.Int("priority", 5);
          cache.parentId = v.Int("parentId", -1);
          cache.productId = v.String("product");
          cache.force = v.Bool("force");
          cache.activeFrom = v.DateTimeUtc("from", DateTime.MinValue);
          cache.activeTo = v.DateTimeUtc("to", DateTime.MaxValue);

          if (cache.id <= 0 || String.IsNullOrEmpty(cache.type))
          {
            cache = default(OfferInfoCache);
            return false;
          }

          // The source object is kept so WriteJson can write the entry back unchanged.
          cache.raw = (JObject)v;
          return true;
        });

        // Bubble sort that moves the smallest priority toward the front. On equal priority, an
        // entry with no parent moves ahead of one that has a parent. For example, [A(p5, parent
        // 3), B(p5, parent -1)] swaps to [B, A]. Stops after the first pass with no swap.
        for (int pass = 0; pass < offers.Count; ++pass)
        {
          bool swapped = false;
          for (int index = offers.Count - 1; index > pass; --index)
          {
            if (offers[index - 1].priority > offers[index].priority)
            {
              // swap
            }
            else if (offers[index - 1].priority == offers[index].priority)
            {
              if (offers[index - 1].parentId == -1)
              {
                continue;
              }
              if (offers[index].parentId != -1)
              {
                continue;
              }
              // swap
            }
            else
            {
              continue;
            }

            var info = offers[index - 1];
            offers[index - 1] = offers[index];
            offers[index] = info;
            swapped = true;
          }

          if (!swapped)
          {
            break;
          }
        }
      }

      if (obj.TryGetValue("accepted", out jValue))
      {
        _acceptedOffers.Clear();
        jValue.Array().Fill(_acceptedOffers, (JValue v, out int offerId) =>
        {
          if (v != null && v.ValueType == JValueType.Int)
          {
            offerId = v.Int();
            return true;
          }

          offerId = 0;
          return false;
        });
      }

      if (obj.TryGetValue("rejected", out jValue))
      {
        _rejectedOffers.Clear();
        jValue.Array().Fill(_rejectedOffers, (JValue v, out int offerId) =>
        {
          if (v != null && v.ValueType == JValueType.Int)
          {
            var id = v.Int();
            if (!_acceptedOffers.Contains(id))
            {
              offerId = id;
              return true;
            }
          }

          offerId = 0;
          return false;
        });
      }

      // Incremental form: adds ids without clearing, and an acceptance takes the id out of the
      // rejected set.
      if (obj.TryGetValue("acceptedAdd", out jValue))
      {
        jValue.Array().Fill(_acceptedOffers, (JValue v, out int offerId) =>
        {
          if (v != null && v.ValueType == JValueType.Int)
          {
            var id = v.Int();
            _rejectedOffers.Remove(id);
            offerId = id;
            return true;
          }

          offerId = 0;
          return false;
        });
      }

      // Incremental form: ids already accepted are not added.
      if (obj.TryGetValue("rejectedAdd", out jValue))
      {
        jValue.Array().Fill(_rejectedOffers, (JValue v, out int offerId) =>
        {
          if (v != null && v.ValueType == JValueType.Int)
          {
            var id = v.Int();
            if (!_acceptedOffers.Contains(id))
            {
              offerId = id;
              return true;
            }
          }

          offerId = 0;
          return false;
        });
      }

      // Never cleared here, so ended ids build up across reads until Reset. Ids already accepted
      // or rejected are skipped.
      if (obj.TryGetValue("ended", out jValue))
      {
        jValue.Array().Fill(_endedOffers, (JValue v, out int offerId) =>
        {
          if (v != null && v.ValueType == JValueType.Int)
          {
            var id = v.Int();
            if (!_acceptedOffers.Contains(id) && !_rejectedOffers.Contains(id))
            {
              offerId = id;
              return true;
            }
          }
          offerId = 0;
          return false;
        });
      }

      _changed = true;
    }

    /// <summary>
    /// Follows the same rule as the "ended" read: an accepted or rejected id is never also marked
    /// ended.
    /// </summary>
    public void MarkEnded(int id)
    {
      if (_acceptedOffers.Contains(id) || _rejectedOffers.Contains(id))
      {
        return;
      }
      _endedOffers.Add(id);
    }

    /// <summary>
    /// Writes the full sets under the replacing keys, so ReadJson on this output rebuilds the same
    /// state. Offers are written as their stored raw objects.
    /// </summary>
    public void WriteJson(JObject obj)
    {
      obj["available"] = new JArray().AddRange(offers, (OfferInfoCache cache, out JValue v) => { v = cache.raw; return true; });
      obj["accepted"] = new JArray().AddRange(_acceptedOffers, (int id, out JValue v) => { v = id; return true; });
      obj["rejected"] = new JArray().AddRange(_rejectedOffers, (int id, out JValue v) => { v = id; return true; });
      obj["ended"] = new JArray().AddRange(_endedOffers, (int id, out JValue v) => { v = id; return true; });
    }

    public JObject ToJson()
    {
      var obj = new JObject(4);
      WriteJson(obj);
      return obj;
    }

    #region Internals
    /// <summary>
    /// The flag is cleared before firing, so a listener that calls ReadJson again leaves it set for
    /// the next status change.
    /// </summary>
    private void RefreshOffers(Player p)
    {
      if (_changed)
      {
        _changed = false;

        onChanged.Fire(this);
      }
    }
    #endregion
  }
}
