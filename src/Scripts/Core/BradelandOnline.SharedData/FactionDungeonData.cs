/*
 * Loads one dungeon's settings (duration, gold bonus coefficient, allowed creature factions) from
 * the bundled campaign JSON, and picks a random faction from the allowed list. FromData finds the
 * dungeon under campaigns/campaignId/dungeons/dungeonId in a cached parse of the resource. It then
 * hands that object to FromJson, which fills a fresh instance.
 */
using System;
using UnityEngine;
using LitJson;
using BravelandOnline.Core;

namespace BravelandOnline
{
    public class FactionDungeonData
    {
        /// <summary>
        /// Weak handle on the parsed "campaigns" object, so repeated lookups reuse one parse while
        /// the garbage collector may still reclaim it. FromData parses again once Target has become
        /// null.
        /// </summary>
        private static WeakReference _json;
        public int durationMinutes;
        public float coeffBonusGold;
        public CreatureFaction[] availableFactions;

        public FactionDungeonData()
        {
        }

        public static FactionDungeonData FromData(string campaignId, string dungeonId)
        {
            FactionDungeonData fromJson = (FactionDungeonData) null;
            JObject o;
            if (_json == null || (o = (JObject) _json.Target) == null)
            {
                // A resource with no "campaigns" key yields an empty object, which is then cached
                // like a real one.
                o = JValue.FromJson(Resources.Load<TextAsset>("Data/Campaign").text).Object("campaigns") ?? new JObject();
                if (_json == null)
                    _json = new WeakReference(o);
                else
                    _json.Target = o;
            }
            JObject json = o.Object(campaignId).Object("dungeons").Object(dungeonId);
            fromJson = FromJson(json);
            return fromJson;
        }

        public static FactionDungeonData FromJson(JValue json)
        {
            FactionDungeonData factionDungeonData = new FactionDungeonData();
            factionDungeonData.durationMinutes = json.Int("durationMinutes");
            factionDungeonData.coeffBonusGold = json.Float("coeffBonusGold");
            // Without this key availableFactions is left null. Each element's string form must
            // equal a CreatureFaction member name, or Enum.Parse throws.
            JArray jarray = json.Array("availableFactions");
            if (jarray != null)
            {
                factionDungeonData.availableFactions = new CreatureFaction[jarray.Count];
                for (int index = 0; index < jarray.Count; ++index)
                {
                    string str = jarray[index].ToString();
                    factionDungeonData.availableFactions[index] = (CreatureFaction) System.Enum.Parse(typeof (CreatureFaction), str);
                }
            }
            return factionDungeonData;
        }

        /// <summary>
        /// Picks uniformly among the entries other than faction: it counts the others, draws an
        /// index among them, and shifts that index past the excluded slot. With [A,B,C] and B, the
        /// draw is 0 or 1, and 1 becomes 2, so A and C each come back half the time. If faction is
        /// not in the list, the draw indexes the whole list directly.
        /// </summary>
        public CreatureFaction GetRandomFaction(CreatureFaction faction)
        {
            int num1 = 0;
            int num2 = -1;
            for (int index = 0; index < this.availableFactions.Length; ++index)
            {
                if (this.availableFactions[index] != faction)
                    ++num1;
                else
                    num2 = index;
            }
            int index1 = UnityEngine.Random.Range(0, num1);
            if (num2 == -1)
                return this.availableFactions[index1];
            if (index1 >= num2)
                ++index1;
            return this.availableFactions[index1];
        }
    }
}
