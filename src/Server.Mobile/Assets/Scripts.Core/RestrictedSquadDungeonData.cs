/*
 * Holds a dungeon's squad-size limit and gold bonus coefficient, read from the campaign data
 * asset, and answers which squad slots that limit leaves open. The parsed campaign data is held
 * through a weak reference, so it is parsed again only after the garbage collector has reclaimed
 * it.
 */
using LitJson;
using System;
using UnityEngine;

namespace BravelandOnline
{
    public class RestrictedSquadDungeonData
    {
        public int amountSquad;
        public float coeffBonusGold;

        public RestrictedSquadDungeonData(){}

        /// <summary>
        /// Locked slot indices for each squad amount; IsAvailableSlot uses row amountSquad for
        /// amounts 1 to 4.
        /// </summary>
        private static readonly int[][] s_lockedSlots = new int[][]
        {
            new int[]{ 3, 1, 0, 2, 4 },
            new int[]{ 3, 1, 2, 4 },
            new int[]{ 3, 0, 4 },
            new int[]{ 3, 4 },
            new int[]{ 0 }
        };

        private static WeakReference _json;

        public static RestrictedSquadDungeonData FromData(string campaignId, string dungeonId)
        {
            var data = default(RestrictedSquadDungeonData);

            var json = default(JObject);
            // Parses the asset when nothing is cached or the cached object has been collected; a
            // missing campaigns object becomes an empty one.
            if (_json == null || (json = (JObject)_json.Target) == null)
            {
                var campaignAsset = Resources.Load<TextAsset>("Data/Campaign");
                var campaignJson = campaignAsset.text;
                json = JValue.FromJson(campaignJson).Object("campaigns") ?? new JObject();
                if (_json == null)
                    _json = new WeakReference(json);
                else
                    _json.Target = json;
            }

            var dungeonJson = json.Object(campaignId).Object("dungeons").Object(dungeonId);
            data = FromJson(dungeonJson);

            return data;
        }
        
        public static RestrictedSquadDungeonData FromJson(JValue json)
        {
            return new RestrictedSquadDungeonData
            {
                amountSquad = json.Int("amountSquad"),
                coeffBonusGold = json.Float("coeffBonusGold")
            };
        }

        /// <summary>
        /// Amounts at or above the table length of 5 leave every slot open, and amounts of zero or
        /// less leave none. Otherwise a slot is open unless it is listed: amountSquad 2 locks 3, 0
        /// and 4, so indices 1 and 2 are open.
        /// </summary>
        public bool IsAvailableSlot(int index)
        {
            if (amountSquad >= s_lockedSlots.Length)
                return true;

            if (amountSquad <= 0)
                return false;

            var arr = s_lockedSlots[amountSquad];
            return Array.IndexOf(arr, index) < 0;
        }
    }
}
