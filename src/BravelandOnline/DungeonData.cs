/*
 * Reads dungeon parameters from the Data/Campaign text resource into plain objects.
 * DungeonData.FromData and DungeonSurvivalData.FromData each parse that asset, take its campaigns
 * object, step into the given campaign's dungeons object and pass the given dungeon's node to
 * their FromJson. Each class holds its parsed tree through its own weak reference, reusing it
 * while it is alive and parsing again once it has been collected. DungeonData also turns its
 * cooldown settings into a TimeSpan that grows with the player's level, while DungeonCreatureData
 * and DungeonLimitedData only hold fields.
 */
using System;
using BravelandOnline.Core;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    /// <summary>
    /// Параметры данжа
    /// </summary>
    public class DungeonData
    {
        /// <summary>
        /// Weak hold on the parsed campaigns object, so its memory can be reclaimed between
        /// lookups; DungeonSurvivalData keeps a separate one.
        /// </summary>
        private static WeakReference _json;
        public string campaignId, dungeonId;
        public int minStacks;
        public int maxStacks;
        public int minRangedStacks;
        public int maxRangedStacks;
        public int minStackLeadership;
        public int maxStackLeadership;
        public int leadershipBonus;
        public int minLevelClosed;
        public int leadershipWin;
        public int countWin;
        /// <summary>
        /// Computed on every read from the current player's level, in minutes: the base cooldown
        /// grows by incrementCooldown for each full levelIncrementCooldown levels and is capped at
        /// maxCooldown. For example cooldown 30, incrementCooldown 15, levelIncrementCooldown 10
        /// and maxCooldown 60 at level 25 give min(60, 30 + 2 * 15) = 60 minutes.
        /// </summary>
        public System.TimeSpan Cooldown
        {
            get
            {
                int levelCofEnc = 0;
                // A zero or negative step turns the level bonus off and avoids a division by zero.
                if (levelIncrementCooldown > 0)
                { 
                    levelCofEnc = (int)GlobalSingleton<Player>.current.level / levelIncrementCooldown;
                }
                return TimeSpan.FromMinutes(Mathf.Min(maxCooldown, cooldown + levelCofEnc * incrementCooldown));
            }
        }
        public int maxCooldown;
        public int incrementCooldown;
        public int levelIncrementCooldown;
        public List<DungeonCreatureData> creatures;
        public List<DayOfWeek> openedDays;
        public int cooldown;
        public ItemResourcesConfiguration loot;

        /// <summary>
        /// Also stores the two ids on the result, which FromJson alone leaves unset.
        /// </summary>
        public static DungeonData FromData(string campaignId, string dungeonId)
        {
            DungeonData result = null;

            JObject campaignsGlobal;
            // The assignment inside the condition runs only when the reference exists; a collected
            // target reads back as null and forces a reload.
            if (_json == null || (campaignsGlobal = ((JObject)_json.Target)) == null)
            {
                string str = Resources.Load<TextAsset>("Data/Campaign").text;
                // A missing campaigns key yields an empty object instead of null.
                campaignsGlobal = JValue.FromJson(str).Object("campaigns") ?? new JObject();
                // An existing WeakReference is retargeted rather than replaced.
                if (_json == null)
                {
                    _json = new WeakReference(campaignsGlobal);
                }
                else
                {
                    _json.Target = campaignsGlobal;
                }
            }

            var dungeon = campaignsGlobal.Object(campaignId).Object("dungeons").Object(dungeonId);
            result = FromJson(dungeon);

            result.campaignId = campaignId;
            result.dungeonId = dungeonId;
           
            return result;
        }

        /// <summary>
        /// Maps JSON keys onto differently named fields: minUnits and maxUnits become the stack
        /// limits, minShooters and maxShooters the ranged limits, and bonusLeadership becomes
        /// leadershipBonus.
        /// </summary>
        public static DungeonData FromJson(JValue json)
        {
            var result = new DungeonData();
            result.minStacks = json.Int("minUnits");
            result.maxStacks = json.Int("maxUnits");
            result.minRangedStacks = json.Int("minShooters");
            result.maxRangedStacks = json.Int("maxShooters");
            result.minStackLeadership = json.Int("minLeadership");
            result.maxStackLeadership = json.Int("maxLeadership");
            result.leadershipBonus = json.Int("bonusLeadership");
            //Minimal level player for opened dungeon
            result.minLevelClosed = json.Int("minLevelClosed");
            result.leadershipWin = json.Int("leadershipWin");

            var jCreatures = json.Array("units");
            // When units or days is absent the matching list stays null, so creatures and
            // openedDays must be checked before use.
            if (jCreatures != null)
            {
                int crCount = jCreatures.Count;
                result.creatures = new List<DungeonCreatureData>(crCount);
                for (int i = 0; i < crCount; i++)
                {

                    var cr = jCreatures[i].Object();
                    result.creatures.Add(new DungeonCreatureData(cr.String("name"), cr.Int("weight")));
                }
            }

            var jDays = json.Array("days");
            if( jDays != null)
            {
                int cDays = jDays.Count;
                result.openedDays = new List<DayOfWeek>(cDays);
                for (int i = 0; i < cDays; i++)
                {

                    var day = jDays[i].Object();
                    // Each day entry is an object whose id is cast to System.DayOfWeek, where 0 is
                    // Sunday.
                    result.openedDays.Add((DayOfWeek)day.Int("id"));
                }
            }
            result.cooldown = json.Int("cooldown");
            // Raised to at least the base cooldown, so the cap in Cooldown never pulls the value
            // below cooldown; maxCooldown 0 with cooldown 30 becomes 30.
            result.maxCooldown = Mathf.Max(result.cooldown, json.Int("maxCooldown"));
            result.incrementCooldown = json.Int("incrementCooldown");
            result.levelIncrementCooldown = json.Int("levelIncrementCooldown");

            result.loot = ItemResourcesConfiguration.FromJson(json.Object("loot"));
            return result;
        }

    }

    /// <summary>
    /// Pairs a creature class name with the weight read from one units entry.
    /// </summary>
    [System.Serializable]
    public class DungeonCreatureData
    {
        public string name;
        public int weight;

        public DungeonCreatureData()
        { }
        public DungeonCreatureData(string _name, int _weight)
        {
            this.name = _name;
            this.weight = _weight;
        }
    }

    /// <summary>
    /// Параметры данжа лимитированного типа
    /// </summary>
    public class DungeonLimitedData
    {
        public string typeClass;
        public CreatureProfession profession;
        public float goldCoeff;
        /// <summary>
        /// Min count necromancers, rangers and so on
        /// </summary>
        public int minCountType;
        /// <summary>
        /// Text if minCountType coun in range
        /// </summary>
        public string negativeText;
        /// <summary>
        /// Text if minCountType coun out range
        /// </summary>
        public string positiveText;
        public string translateProfession;
    }

    /// <summary>
    /// Survival dungeon settings read through the same campaign and dungeon node lookup as
    /// DungeonData, with a cached tree of its own.
    /// </summary>
    public class DungeonSurvivalData
    {
        private static WeakReference _json;

        /// <summary>
        /// Колличество всех юнитов при создании данжа
        /// </summary>
        public int startTotalCount;
        /// <summary>
        /// Колличество стрелков при создании данжа
        /// </summary>
        public int startShooterCount;
        /// <summary>
        /// Tакой-то процент золота от убранного юнита
        /// </summary>
        public float minFactorGoldKill, maxFactorGoldKill;
        /// <summary>
        /// Процент лидерства между min и max ,системой будет определен конкретный %.
        /// </summary>
        public float minFactorLeadership, maxFactorLeadership;
        /// <summary>
        /// Процент полученного золота во всех CalculateGoldKilledUnit
        /// </summary>
        public float commonFactorGold;
        /// <summary>
        /// Период перемешивание данжа (в минутах)
        /// </summary>
        public int shufflePeriod;
        /// <summary>
        /// Включено ли перемешивание данжа
        /// </summary>
        public bool shuffleOn; //On/Off

        /// <summary>
        /// Unlike DungeonData.FromData, this does not record the campaign and dungeon ids on the
        /// result.
        /// </summary>
        public static DungeonSurvivalData FromData(string campaignId, string dungeonId)
        {
            DungeonSurvivalData result = null;

            JObject campaignsGlobal;
            if (_json == null || (campaignsGlobal = ((JObject)_json.Target)) == null)
            {
                string str = Resources.Load<TextAsset>("Data/Campaign").text;
                campaignsGlobal = JValue.FromJson(str).Object("campaigns") ?? new JObject();
                if (_json == null)
                {
                    _json = new WeakReference(campaignsGlobal);
                }
                else
                {
                    _json.Target = campaignsGlobal;
                }
            }

            var dungeon = campaignsGlobal.Object(campaignId).Object("dungeons").Object(dungeonId);
            result = FromJson(dungeon);

         
            return result;
        }

        /// <summary>
        /// Each setting is read from the key with the same name as its field.
        /// </summary>
        public static DungeonSurvivalData FromJson(JValue json)
        {
            var result = new DungeonSurvivalData();
            result.startTotalCount = json.Int("startTotalCount");
            result.startShooterCount = json.Int("startShooterCount");
            result.commonFactorGold = json.Float("commonFactorGold");
            result.minFactorGoldKill = json.Float("minFactorGoldKill");
            result.maxFactorGoldKill = json.Float("maxFactorGoldKill");
            result.minFactorLeadership = json.Float("minFactorLeadership");
            result.maxFactorLeadership = json.Float("maxFactorLeadership");
            result.shufflePeriod = json.Int("shufflePeriod");
            result.shuffleOn = json.Bool("shuffleOn");
          
            return result;
        }

    }
}
