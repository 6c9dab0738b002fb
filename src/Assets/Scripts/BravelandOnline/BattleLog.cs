/*
 * Battle events are logged as JSON objects through an abstract sink; the accumulating sink buffers
 * each non-empty object in memory until Flush copies the buffer into one JArray.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace BravelandOnline
{

  public abstract class BattleLog
  {
    public abstract void Log(JObject item);
  }

  public class BattleLogAccumulate : BattleLog
  {
    List<JObject> _objects;

    public override void Log(JObject item)
    {
      if (item == null || item.Count == 0)
      {
        return;
      }
      if (_objects == null)
      {
        _objects = new List<JObject>();
      }
      _objects.Add(item);
    }

    /// <summary>
    /// Returns null when nothing was logged; the buffer is not cleared, so a later call returns the
    /// same items plus any logged since.
    /// </summary>
    public JArray Flush()
    {
      if (_objects == null || _objects.Count == 0)
      {
        return null;
      }
      JArray result = new JArray(_objects.Count);
      result.AddRange(_objects, (JObject input, out JValue output) => { output = input; return true; });
      return result;
    }
  }

}
