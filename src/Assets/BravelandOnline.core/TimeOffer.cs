/*
 * Adds a countdown to an offer. _seconds holds the remaining time and drops with each Step, while
 * endsOnUtc keeps the absolute end for saving. A request uses the response duration and falls back
 * to activeTo minus now, rejecting the offer if neither is positive.
 */
using System;
using LitJson;
using UnityEngine;
namespace BravelandOnline.Core
{
  public abstract class TimeOffer : Offer
  {
    protected double _seconds;

    public DateTime endsOnUtc { get; private set; }

    public override double? secondsLeft
    {
      get { return _seconds; }
    }

    public override bool isExpired
    {
      get { return _seconds <= 0d; }
    }

    public override bool ReadRequest(ref OfferInfoCache info, RemoteRequestSecure request)
    {
      if (!base.ReadRequest(ref info, request))
      {
        return false;
      }

      var nowUtc = DateTime.UtcNow;
      _seconds = request.result.Double("duration");
      if (_seconds <= 0d && info.activeTo < DateTime.MaxValue)
      {
        _seconds = (info.activeTo - nowUtc).TotalSeconds;
      }

      if (_seconds <= 0d)
      {
        return false;
      }

      endsOnUtc = nowUtc.AddSeconds(_seconds);

      return true;
    }

    public override bool ReadJson(JObject obj, DateTime baseTimestampUtc)
    {
      if (!base.ReadJson(obj, baseTimestampUtc))
      {
        return false;
      }

      endsOnUtc = obj.DateTimeUtc("endsOn");
      // For example, endsOn 10:05 with base 10:00 gives 300 seconds; a past endsOn clamps to 0.
      _seconds = endsOnUtc < baseTimestampUtc ? 0d : (endsOnUtc - baseTimestampUtc).TotalSeconds;

      return true;
    }

    public override void WriteJson(JObject obj)
    {
      base.WriteJson(obj);

      obj["endsOn"] = (JValue)endsOnUtc;
    }

    /// <summary>
    /// Clamps at zero and returns whether time is left.
    /// </summary>
    public override bool Step(float dt)
    {
      if (_seconds > 0d)
      {
        _seconds -= dt;
        if (_seconds < 0d)
        {
          _seconds = 0d;
        }
      }
      return _seconds > 0d;
    }

    public override void End()
    {
      _seconds = 0d;
      // Records the id so CheckOffer reports Ended, unless it is already accepted or rejected.
      Player.current.cache.offers.MarkEnded(id);
    }
  }
}
