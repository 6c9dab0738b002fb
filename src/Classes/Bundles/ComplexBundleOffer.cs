/*
 * A time-limited offer that groups child bundle entries by integer id. ReadRequest and ReadJson
 * both run the base reader, then ReadData for isMultiple, icon and display, then ReadOtherData for
 * the "children" list. ReadRequest takes the first fields from the response's "data" object but
 * the children from the top-level result. WriteJson puts the children at the top level of obj,
 * beside the other keys. CreateSlot and Present build the UI from these fields.
 */
using System.Linq;
using BravelandOnline.Core;
using FTRuntime;
using LitJson;
using RalteNex;
using UnityEngine;
using UnityEngine.UI;

namespace BravelandOnline.Core
{
    public sealed class ComplexBundleOffer : TimeOffer
    {
        public const string TypeId = "complexBundle";

        public const string DisplayHoliday = "holiday";

        public static readonly string[] DisplayFaction = new[]
        {
            "week_knights", "week_academy",
            "week_pirates", "week_rogues",
            "week_undead", "week_orcs",
            "week_northern"
        };
        /// <summary>
        /// Child ids in the order given by "children"; after a successful read it is never null or
        /// empty.
        /// </summary>
        public int[] itemsId;
        public string display { get; private set; }
        public string icon { get; private set; }


        /// <summary>
        /// Read with a default of false when the key is absent.
        /// </summary>
        public bool isMultiple;

        public override bool ReadRequest(ref OfferInfoCache info, RemoteRequestSecure request)
        {
            if (!base.ReadRequest(ref info, request))
                return false;

            var data = request.result.Object("data");
            if (!ReadData(data, null))
                return false;

            if (!ReadOtherData(request.result))
                return false;

            return true;
        }

        public override bool ReadJson(JObject obj, System.DateTime baseTimestampUtc)
        {
            if (!base.ReadJson(obj, baseTimestampUtc))
                return false;

            if (!ReadData(obj, null))
                return false;

            if (!ReadOtherData(obj))
                return false;

            return true;
        }

        public override void WriteJson(JObject obj)
        {
            base.WriteJson(obj);

            obj["isMultiple"] = isMultiple;
            // The icon is written even when null, unlike display, which is skipped when empty.
            obj["icon"] = icon;

            if (!string.IsNullOrEmpty(display))
                obj["display"] = display;

            // Children are left out when there are none, and ReadOtherData rejects a missing or
            // empty list, so such a record does not read back.
            if (itemsId != null && itemsId.Length > 0)
            {
                var arr = new JArray(itemsId.Length);
                for (int i = 0; i < itemsId.Length; ++i)
                    arr.Add(itemsId[i]);

                obj["children"] = arr;
            }
        }


        public override OfferBarSlot CreateSlot()
        {
            var prefab = Resources.Load<OfferBarSlot>("Prefabs/Offers/DefaultSlot");
            var slot = UnityEngine.Object.Instantiate(prefab);
            SetSlotIcon(slot.icon);
            return slot;
        }

        void SetSlotIcon(PPSprite sprite)
        {
            // Same fallback order as the bundle offer slot: play the icon directly, then
            // TryConfigureIcon, then the "chest" animation.
            if (!string.IsNullOrEmpty(icon) && sprite.TryPlay(icon))
                return;

            if (!OfferBarSlot.TryConfigureIcon(sprite, icon))
                sprite.Play("chest");
        }

        private bool ReadOtherData(JObject data)
        {
            if (data == null)
                return false;

            var array = data.Array("children");
            if (array == null)
                return false;
            // An empty children array is rejected just like a missing one.
            if (array.Count <= 0)
                return false;

            itemsId = new int[array.Count];
            for (int i = 0; i < array.Count; i++)
            {
                // Each element is converted with Int() into the matching position.
                itemsId[i] = array[i].Int();
            }

            return true;
        }

        private bool ReadData(JObject data, string product)
        {
            if (data == null)
                return false;

            isMultiple = data.Bool("isMultiple", false);
            icon = data.String("icon");
            display = data.String("display");

            return true;
        }

        public override void Present()
        {
            base.Present();

            // The cast requires the loaded prefab's Popup to be a ComplexBundleOfferPopup.
            var popup =
                (ComplexBundleOfferPopup)
                    Popup.Spawn(Resources.Load<Popup>("Prefabs/Offers/ComplexBundleOfferPopup"));

            popup.Configure(this);
        }
    }
}
