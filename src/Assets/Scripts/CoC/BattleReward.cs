using System;
using BravelandOnline.Core;

/// <summary>
/// Serializable reward pairing a gold amount with an item resource.
/// </summary>
[Serializable]
public class BattleReward
{

  public int gold;

  public ItemResource itemResource;

}
