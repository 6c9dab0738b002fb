using System;
using RalteNex;
using UnityEngine;
using LitJson;
using BravelandOnline.Core;

namespace BravelandOnline
{
  /// <summary>
  /// Настройки генерации случайного уровня
  /// </summary>
  public class RandomDungeonData
  {
    // дополнительное количество стрелков
    public int amountPlayerShooter;
    // коэффициент бонусного золота
    public float coeffBonusGold;
    // процент веротности боковых ветвей
    public float sideProbability;
    // процент заполнения доступных областей
    public float fullnessPercent;
    /// <summary>
    /// задает количество попыток до того как генератор пересоздает структуру полностью
    /// (грубо, это занет выполнение)
    /// </summary>
    public int regenerationCount;

    public RandomDungeonData()
    {
      
    }

    /// <summary>
    /// The parsed campaign data is held only weakly. The GC may reclaim it, and the next call then
    /// reloads and reparses the resource.
    /// </summary>
    private static WeakReference _json = null;
    public static RandomDungeonData FromData(string campaignId, string dungeonId)
    {
      RandomDungeonData randomData = null;
      JObject campaigns;
      if (_json == null || (campaigns = (JObject)_json.Target) == null)
      {
        string textCampaigns = Resources.Load<TextAsset>("Data/Campaign").text;
        // A missing "campaigns" key is cached as an empty object instead of null.
        campaigns = (JValue.FromJson(textCampaigns)).Object("campaigns") ?? new JObject();
        // The first load creates the WeakReference. Later reloads retarget the existing one.
        if (_json == null)
          _json = new WeakReference(campaigns);
        else
          _json.Target = campaigns;
      }
      JObject dungeonData = campaigns.Object(campaignId).Object("dungeons").Object(dungeonId);
      randomData = FromJson(dungeonData);
      return randomData;
    }

    public static RandomDungeonData FromJson(JValue json)
    {
      return new RandomDungeonData()
      {
        amountPlayerShooter = json.Int("amountPlayerShooter"),
        coeffBonusGold = json.Float("coeffBonusGold"),
        sideProbability = json.Float("sideProbability"),
        fullnessPercent = json.Float("fullnessPercent"),
        regenerationCount = json.Int("regenerationCount"),
      };
    }
  }
}
