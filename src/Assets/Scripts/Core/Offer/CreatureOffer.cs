/*
 * Reads, saves and shows a creature offer. The offer is either a store purchase, when a product is
 * set, or is paid in game currency through costBase and costPerUnit. Both read paths pass the data
 * to ReadData, which validates it and then defers to CreatureOfferBase.ReadData. WriteJson writes
 * only the keys that ReadData accepts for that kind of offer.
 */
using System;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class CreatureOffer : CreatureOfferBase
    {
        public const string TypeId = "creature";

        public float percent
        {
            get;
            private set;
        }

        public int costBase
        {
            get;
            private set;
        }

        public int costPerUnit
        {
            get;
            private set;
        }

        public string icon
        {
            get;
            private set;
        }

        public override bool ReadRequest(ref OfferInfoCache info, RemoteRequestSecure request)
        {
			if (!base.ReadRequest(ref info, request))
            {
                return false;
            }

            JObject data = ((JObject)request.result).Object("data");
            if (!ReadData(data))
            {
                return false;
            }

            GlobalSingleton<PlatformExtrasManager>.current.LogOffer("creature-" + creature.className, "activate");
            return true;
        }

        public override bool ReadJson(LitJson.JObject obj, DateTime baseTimestampUtc)
        {
            if (!base.ReadJson(obj, baseTimestampUtc))
            {
                return false;
            }

            if (!ReadData(obj))
            {
                return false;
            }
            return true;
        }

        public override void WriteJson(LitJson.JObject obj)
        {
            base.WriteJson(obj);
            obj["percent"] = percent;
            // Costs are written only for non-purchase offers, because ReadData rejects them when a
            // product is set.
            if (string.IsNullOrEmpty(product))
            {
                obj["costBase"] = costBase;
                obj["costPerUnit"] = costPerUnit;
            }
            if (!RalteNex.PPText.IsNullOrWhiteSpace(icon))
            {
                obj["icon"] = icon;
            }
        }

        protected override bool ReadData(JObject data)
        {
            if (data == null)
            {
                return false;
            }

            percent = data.Float("percent");
            if (percent <= 0)
            {
                return false;
            }

            // Relies on product already being set by the base read that both callers run first.
            bool isPurchase = !string.IsNullOrEmpty(product);
            JValue temp;

            // Both cost keys are optional. A missing key leaves the field unchanged (0 on a new
            // instance); a key present on a purchase offer fails the read.
            if (data.TryGetValue("costBase", out temp))
            {
                if (isPurchase)
                {
                    return false;
                }

                costBase = temp.Int();
                if (costBase < 0)
                {
                    return false;
                }
            }

            if (data.TryGetValue("costPerUnit", out temp))
            {
                if (isPurchase)
                {
                    return false;
                }

                costPerUnit = temp.Int();
                if (costPerUnit < 0)
                {
                    return false;
                }
            }

            // The icon is optional; WriteJson writes it back only when it is not blank.
            icon = data.String("icon");

            return base.ReadData(data);
        }

        public override void Present()
        {
            base.Present();

            // Spawns the popup from its prefab and passes this offer to it.
            CreatureOfferPopup popup = Popup.Spawn(UnityEngine.Resources.Load<Popup>("Prefabs/Offers/CreatureOfferPopup")) as CreatureOfferPopup;
            popup.Configure(this);
        }
    }
}
