/*
 * Base class for an event that sells a fixed set of creatures in limited amounts. Configure
 * restores the slots from the "creatureShopEvent" array in saved settings. Fire asks the subclass
 * to fill slots through FillShop, opens the shop popup, and waits until the popup is gone.
 * RefreshState writes the current slots back into the settings.
 */
namespace BravelandOnline
{
    using System.Collections;
    using System.Collections.Generic;
    using LitJson;
    using PPTech;

    /// <summary>
    /// Ивент ходового узла, продается набор юнитов в определенном количестве
    /// </summary>
    public abstract class ShopEventBase : NodeEvent
    {
        public CreaturesShopPopup shopPopupPrototype;

        /// <summary>
        /// Slot array in which null entries are empty slots. Saving and isEmptyShop both allow
        /// nulls.
        /// </summary>
        protected InfoCreature[] _icreatures;

        public override void Configure(JObject config)
        {
            base.Configure(config);
            // Without a saved list, _icreatures keeps whatever it held, and FillShop decides the
            // slots.
            if (config.ContainsKey("creatureShopEvent"))
            {
                var jArray = config.Object("creatureShopEvent").Array("array");
                _icreatures = new InfoCreature[jArray.Count];
                for (int i = 0; i < jArray.Count; i++)
                {
                    var obj = jArray[i].Object();
                    // Entries without a name stay null, so the slot count still matches the saved
                    // array.
                    if (obj.String("name") != null)
                    {
                        _icreatures[i] = new InfoCreature()
                        {
                            creatureName = obj.String("name"),
                            amount = obj.Int("amount"),
                            startAmount = obj.Int("startAmount"),
                        };
                    }
                }
            }
        }

        public override IEnumerator Fire()
        {
            var popup = (CreaturesShopPopup)Popup.Spawn(shopPopupPrototype);
            FillShop();
            popup.creatures = _icreatures;
            popup.shopEvent = this;

            // A destroyed Unity object tests false, so the loop ends when the popup is destroyed.
            while (popup)
            {
                yield return null;
            }
        }

        protected abstract void FillShop();

        /// <summary>
        /// Null slots are saved with a null name and zero amounts, which Configure reads back as
        /// null slots.
        /// </summary>
        public void RefreshState()
        {
            var d = configW;
            var c = new JArray();
            foreach (var creature in _icreatures)
            {
                c.Add(
                    new JObject
                    {
                        { "name", creature != null ? creature.creatureName : null },
                        { "startAmount", creature != null ? creature.startAmount : 0 },
                        { "amount", creature != null ? creature.amount : 0 },
                    });
            }
            d["creatureShopEvent"] = new JObject() { { "array", c } };
        }

        /// <summary>
        /// Returns true when there are no slots, or when every slot is null or has an amount of 0
        /// or less.
        /// </summary>
        public bool isEmptyShop()
        {
            if (_icreatures == null || _icreatures.Length == 0)
            {
                return true;
            }

            for (int i = 0; i < _icreatures.Length; i++)
            {
                if (_icreatures[i] != null && _icreatures[i].amount > 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// amount is NonSerialized, so Unity serialization keeps only creatureName and startAmount. The
    /// saved settings carry all three.
    /// </summary>
    [System.Serializable]
    public class InfoCreature
    {
        [CreatureType]
        public string creatureName;
        public int startAmount;
        [System.NonSerialized]
        public int amount;
    }
}
