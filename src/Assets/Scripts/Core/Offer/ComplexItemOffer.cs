/*
 * Reads, saves, prices and grants an offer that sells one bundle, whose contents come from a
 * ComplexBundleType subclass. ReadRequest handles a server response and ReadJson handles saved
 * state; each reads maxAmount and then calls ReadData. ReadData builds the bundle from "itemType",
 * lets it parse "itemData", checks the price type against whether a store product is set, reads
 * the prices, and finally calls ReadDataCompleted. WriteJson writes the same keys back so that
 * ReadJson can restore them. GetGameCost picks a growing, dynamic or percent-discounted price, and
 * Apply runs the bundle's coroutine and calls OnBuy when it succeeds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public sealed class ComplexItemOffer : Offer
    {
        public const string TypeId = "complexItem";

        /// <summary>
        /// Holds a fresh instance from ComplexBundleType.GetType; it stays null until ReadData
        /// resolves "itemType".
        /// </summary>
        public ComplexBundleType type;
        
        public TypePriceItem typePrice
        {
            get;
            private set;
        }

        public int priceValue
        {
            get;
            private set;
        }

        public int priceValueIncrement
        {
            get;
            private set;
        }

        public int priceUnavailableSpell
        {
            get;
            private set;
        }
                
        public int maxAmount
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled lazily by secondsLeft. While no active offer matches parentId, the search is
        /// repeated on every read.
        /// </summary>
        Offer _parentOffer;
        /// <summary>
        /// The raw "itemType" key is kept so that WriteJson writes back exactly what was read.
        /// </summary>
        string _typeId;

        public override double? secondsLeft
        {
            get
            {
                if (_parentOffer == null)
                {
                    ReadOnlyCollection<Offer> active = Player.current.offers.activeOffers;
                    for (int i = 0; i < active.Count; ++i)
                    {
                        if (active[i].id == parentId)
                        {
                            _parentOffer = active[i];
                            break;
                        }
                    }
                }

                // If no parent is found, or the parent has no time limit, this returns 0, so
                // isExpired reports true.
                return _parentOffer != null && _parentOffer.secondsLeft.HasValue ? _parentOffer.secondsLeft.Value : 0;
            }
        }

        int Cost
        {
            // A spell the player lacks uses the flat alternate price. Otherwise the price grows
            // with each purchase: priceValue 100, increment 20 and amountBuy 2 give 100 + 2*20 =
            // 140.
            get { return IsUnavailableSpell() ? priceUnavailableSpell : priceValue + amountBuy * priceValueIncrement; }
        }

        int dynamicCost
        {
            // Scales with the bundle's dynamicValue instead of amountBuy. The base dynamicValue is
            // 0, so the price equals priceValue unless a subclass overrides it.
            get { return IsUnavailableSpell() ? priceUnavailableSpell : (priceValue + (type == null ? 0 : type.dynamicValue) * priceValueIncrement); }
        }

        bool IsUnavailableSpell()
        {
            // True only for a spell bundle the player does not yet have and only when a positive
            // alternate price was read.
            return type is ComplexBundleSpell && Player.current.GetAvailableSpellNew(type.id) == null && priceUnavailableSpell > 0;
        }

        public override bool isExpired
        {
            get
            {
                double? secondsLeft = this.secondsLeft;
                return secondsLeft.HasValue && secondsLeft.Value <= 0;
            }
        }

        public override bool ReadRequest(ref OfferInfoCache info, RemoteRequestSecure request)
        {
			if (!base.ReadRequest(ref info, request))
            {
                return false;
            }

            // In a server response, maxAmount sits at the top of the result, while the bundle
            // fields sit under "data".
            maxAmount = ((JObject)request.result).Int("maxAmount");

            JObject data = ((JObject)request.result).Object("data");
            if (!ReadData(data))
            {
                return false;
            }

            return true;
        }

        public override bool ReadJson(LitJson.JObject obj, DateTime baseTimestampUtc)
        {
            if (!base.ReadJson(obj, baseTimestampUtc))
            {
                return false;
            }

            // Saved state keeps maxAmount and the bundle fields flat in one object, so the same
            // object goes to ReadData.
            maxAmount = obj.Int("maxAmount");
            if (!ReadData(obj))
            {
                return false;
            }
            return true;
        }

        public override void WriteJson(LitJson.JObject obj)
        {
            base.WriteJson(obj);
            obj["maxAmount"] = maxAmount;
            // Written as the enum name so that Enum.Parse in ReadData can read it back.
            obj["priceType"] = typePrice.ToString();
            obj["priceValue"] = priceValue;
            obj["itemType"] = _typeId;
            // Written for every bundle, but ReadData only reads it back for spell bundles.
            obj["priceValueNew"] = priceUnavailableSpell;
            if (type != null)
            {
                LitJson.JObject data = new LitJson.JObject();
                type.WriteData(data);
                obj["itemData"] = data;
            }
            // Uses the same four price types under which ReadData reads the increment.
            if (typePrice == TypePriceItem.DiamondPrice || typePrice == TypePriceItem.GoldPrice || typePrice == TypePriceItem.DynamicDiamondPrice || typePrice == TypePriceItem.DynamicGoldPrice)
            {
                obj["priceValueIncrement"] = priceValueIncrement;
            }
        }

        public override OfferBarSlot CreateSlot()
        {
            // Loads the default slot prefab and instantiates a copy, so the shared asset is never
            // changed.
            OfferBarSlot prefab = Resources.Load<OfferBarSlot>("Prefabs/Offers/DefaultSlot");
            prefab = UnityEngine.Object.Instantiate(prefab) as OfferBarSlot;
            SetSlotIcon(prefab.icon);

            return prefab;
        }

        void SetSlotIcon(PPSprite sprite)
        {
            sprite.Play("chest");
        }

        bool ReadData(JObject data)
        {
            if (data == null)
            {
                return false;
            }

            _typeId = data.String("itemType");
            // A missing or unregistered key makes GetType return null, and the read fails.
            type = ComplexBundleType.GetType(_typeId);
            if (type == null)
            {
                return false;
            }
            else
            {
                JObject itemData = data.Object("itemData");
                // The bundle receives this offer's id and its parent id; the suitable-item bundle
                // uses them to avoid repeating a sibling's pick.
                if (!type.ReadData(id, parentId, itemData))
                {
                    return false;
                }
            }
            
            string sPriceType = data.String("priceType");
            if (string.IsNullOrEmpty(sPriceType))
            {
                return false;
            }

            try
            {
                // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name;
                // the catch below turns that into a failed read.
                typePrice = (TypePriceItem)Enum.Parse(typeof(TypePriceItem), sPriceType);
                // A Purchase price requires a store product, and every other price type requires
                // no product.
                if ((typePrice == TypePriceItem.Purchase && string.IsNullOrEmpty(product)) || (typePrice != TypePriceItem.Purchase && !string.IsNullOrEmpty(product)))
                {
                    return false;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }

            priceValue = data.Int("priceValue");
            // Only spell bundles read an alternate price; other bundles keep the instance's
            // previous value, which is 0 on a new object.
            if (type is ComplexBundleSpell)
            {
                priceUnavailableSpell = data.Int("priceValueNew");
            }



            if (priceValue < 0)
            {
                return false;
            }

            // Only the four currency price types carry an increment. For other types, GetGameCost
            // treats priceValue as a percent discount instead.
            if (typePrice == TypePriceItem.DiamondPrice || typePrice == TypePriceItem.GoldPrice || typePrice == TypePriceItem.DynamicDiamondPrice || typePrice == TypePriceItem.DynamicGoldPrice)
            {
                priceValueIncrement = data.Int("priceValueIncrement");
                if (priceValueIncrement < 0)
                {
                    return false;
                }
            }

            // Runs only after every check has passed, so a bundle registers its pick only for an
            // offer that was accepted.
            type.ReadDataCompleted(id, parentId);

            return true;
        }

        public override void Present()
        {
        }

        public override void End()
        {
            Player.current.offers.EndOffer(id, amountBuy, isAccepted);
        }
        
        public GameCost? GetGameCost()
        {
            // Purchase counts as diamonds; every other non-diamond type counts as gold.
            GameCurrency currency = (typePrice == TypePriceItem.DiamondPrice || typePrice == TypePriceItem.Purchase || typePrice == TypePriceItem.DynamicDiamondPrice) ? GameCurrency.Diamonds : GameCurrency.Gold;

            if (typePrice == TypePriceItem.DiamondPrice || typePrice == TypePriceItem.GoldPrice)
            {
                GameCost cost = new GameCost(currency, Cost);
                return cost;
            }
            else if (typePrice == TypePriceItem.DynamicDiamondPrice || typePrice == TypePriceItem.DynamicGoldPrice)
            {
                GameCost cost = new GameCost(currency, dynamicCost);
                return cost;
            }

            // Every other price type falls back to the bundle's own cost in that currency. The
            // result is null when the bundle has none, as with spells.
            GameCost? preferredCost = type.GetPreferredCost(currency);
            if (preferredCost == null)
            {
                return null;
            }

            // priceValue is a discount in percent: a preferred cost of 200 with priceValue 25
            // gives round(0.75*200) = 150. Values above 100 would go negative and are clamped to
            // 0.
            preferredCost = new GameCost(preferredCost.Value.currency, Mathf.Max(0, Mathf.RoundToInt((1f - (priceValue / 100f)) * preferredCost.Value.value)));

            return preferredCost;
        }

        public IEnumerator Apply(ValueRef<bool> flag)
        {
            // Steps the bundle's coroutine by hand and forwards each yielded value, so the caller
            // waits until the bundle finishes.
            IEnumerator routine = type.Apply(GetGameCost(), flag, id);
            while(routine.MoveNext())
            {
                yield return routine.Current;
            }

            if (!flag.Value)
            {
                LitJson.JObject data = new LitJson.JObject();
                type.WriteData(data);
            }

            // OnBuy runs only when the bundle reports success through the flag.
            if (type != null && flag.Value)
            {
                OnBuy();
            }
        }

    }
}
