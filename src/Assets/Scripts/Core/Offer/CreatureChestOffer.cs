/*
 * Reads, validates, saves and shows an offer for a creature chest that can be bought with diamonds
 * or gold. ReadRequest (a server response) and ReadJson (saved state) both pass the offer data to
 * ReadData. ReadData rejects out-of-range fields and then defers to CreatureOfferBase.ReadData;
 * WriteJson writes the same keys back. Both prices grow with amountBuy, the gold price also grows
 * with the player's level, and gold purchases are capped by goldMaxCount. Present opens a popup
 * configured with this offer.
 */
using System;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class CreatureChestOffer : CreatureOfferBase
    {
        public const string TypeId = "creatureChest";

        public UnitType unitType
        {
            get;
            private set;
        }

        public int diamondCostBase
        {
            get;
            private set;
        }

        public int diamondCostIncrement
        {
            get;
            private set;
        }

        public int goldCostBase
        {
            get;
            private set;
        }

        public int goldCostIncrement
        {
            get;
            private set;
        }

        public int goldCostIncrementLevel
        {
            get;
            private set;
        }

        public int goldMaxCount
        {
            get;
            private set;
        }

        public int minAmount
        {
            get;
            private set;
        }

        public int maxAmount
        {
            get;
            private set;
        }

        public float percent
        {
            get;
            private set;
        }
        
        public float primaryProbability
        {
            get;
            private set;
        }

        public float secondaryProbability
        {
            get;
            private set;
        }

        public override bool endOnPurchaseUnavailable
        {
            get { return false; }
        }

        public int diamondCost
        {
            // Example: diamondCostBase 50, diamondCostIncrement 10 and amountBuy 3 give 50 + 3*10
            // = 80.
            get { return diamondCostBase + amountBuy * diamondCostIncrement; }
        }

        public int goldCost
        {
            // Example: goldCostBase 1000, goldCostIncrement 200, amountBuy 2, player level 10 and
            // goldCostIncrementLevel 50 give 1000 + 400 + 500 = 1900.
            get { return goldCostBase + amountBuy * goldCostIncrement + Player.current.level * goldCostIncrementLevel; }
        }

        public bool availableBuyForGold
        {
            // A goldMaxCount of 0 turns gold buying off entirely. Otherwise gold stays available
            // until amountBuy reaches the cap.
            get { return goldMaxCount > 0 && amountBuy < goldMaxCount; }
        }

        public override bool ReadRequest(ref OfferInfoCache info, RemoteRequestSecure request)
        {
			if (!base.ReadRequest(ref info, request))
            {
                return false;
            }

            // Here maxAmount lives inside "data" and is read by ReadData, unlike in
            // ComplexItemOffer.
            JObject data = ((JObject)request.result).Object("data");
            if (!ReadData(data))
            {
                return false;
            }

            // Activation is logged only for offers received from the server, not for ones restored
            // through ReadJson. It reads creature, which is available once ReadData has succeeded.
            GlobalSingleton<PlatformExtrasManager>.current.LogOffer("creatureChest-" + creature.className, "activate");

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
            obj["minAmount"] = minAmount;
            obj["maxAmount"] = maxAmount;
            obj["diamondCostBase"] = diamondCostBase;
            obj["diamondCostIncrement"] = diamondCostIncrement;
            obj["goldCostBase"] = goldCostBase;
            obj["goldCostIncrement"] = goldCostIncrement;
            obj["goldCostIncrementLevel"] = goldCostIncrementLevel;
            obj["goldMaxCount"] = goldMaxCount;
            obj["primaryProbability"] = primaryProbability;
            obj["secondaryProbability"] = secondaryProbability;
            // Written as an int to match the integer read in ReadData.
            obj["unitType"] = (int)unitType;
        }

        protected override bool ReadData(JObject data)
        {
            if (data == null)
            {
                return false;
            }

            // The checks run in order, and the first failure returns false; fields assigned before
            // that point keep their new values.
            percent = data.Float("percent");
            if (percent <= 0)
            {
                return false;
            }

            diamondCostBase = data.Int("diamondCostBase");
            // The diamond base must be positive, while the gold base and every increment may be
            // zero.
            if (diamondCostBase <= 0)
            {
                return false;
            }

            diamondCostIncrement = data.Int("diamondCostIncrement");
            if (diamondCostIncrement < 0)
            {
                return false;
            }

            primaryProbability = data.Float("primaryProbability");
            // Both probabilities must lie in (0, 1]; zero is rejected.
            if (primaryProbability <= 0 || primaryProbability > 1)
            {
                return false;
            }
            
            secondaryProbability = data.Float("secondaryProbability");
            if (secondaryProbability <= 0 || secondaryProbability > 1)
            {
                return false;
            }

            minAmount = data.Int("minAmount");
            maxAmount = data.Int("maxAmount");
            // Requires 1 <= minAmount <= maxAmount.
            if (minAmount <= 0 || maxAmount <= 0 || minAmount > maxAmount)
            {
                return false;
            }

            goldCostBase = data.Int("goldCostBase");
            if (goldCostBase < 0)
            {
                return false;
            }

            goldCostIncrement = data.Int("goldCostIncrement");
            if (goldCostIncrement < 0)
            {
                return false;
            }

            goldCostIncrementLevel = data.Int("goldCostIncrementLevel");
            if (goldCostIncrementLevel < 0)
            {
                return false;
            }

            // A value of 0 is allowed and makes availableBuyForGold false.
            goldMaxCount = data.Int("goldMaxCount");
            if (goldMaxCount < 0)
            {
                return false;
            }

            // Data without a "unitType" key loads as PvE.
            unitType = (UnitType)data.Int("unitType", (int)UnitType.PvE);

            // The base class reads the remaining fields, and its result decides whether the whole
            // read succeeds.
            return base.ReadData(data);
        }

        public override void Present()
        {
            base.Present();

            // Spawns the popup from its prefab and passes this offer to it.
            CreatureChestOfferPopup popup = Popup.Spawn(UnityEngine.Resources.Load<Popup>("Prefabs/Offers/CreatureChestOfferPopup")) as CreatureChestOfferPopup;
            popup.Configure(this);
        }
    }
}
