/*
 * Static holder for the outcome of the last battle; Reset returns every field, including the popup
 * prototype and the PvP flag, to its default.
 */
using System.Collections.Generic;
using UnityEngine;
using BravelandOnline.Core;

public static class BattleResult
{
  public static bool win;
  public static BattleWinMode winMode;
  public static int goldPlus;
  public static int goldMinus;
  public static int xp;
  public static List<ItemResource> itemResources;
  public static int? ratingDelta;
  public static int? prestigeDelta;
  public static bool isConfigured = false;
  public static void Reset()
  {
    isConfigured = false;
    win = false;
    winMode = BattleWinMode.None;
    goldPlus = 0;
    goldMinus = 0;
    xp = 0;
    itemResources = null;
    ratingDelta = null;
    prestigeDelta = null;
    battleEndPopupPrototype = null;
    isPvpBattle = false;
  }
  /// <summary>
  /// Net gold never drops below zero: 30 gained and 50 lost gives 0.
  /// </summary>
  public static int gold
  {
    get
    {
      return Mathf.Max(0, goldPlus - goldMinus);
    }
  }
  public static BattleEndPopup battleEndPopupPrototype;
  public static bool isPvpBattle;
}
