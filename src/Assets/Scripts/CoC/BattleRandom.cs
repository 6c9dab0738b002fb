/*
 * Seeded random source for battle logic that keeps its own Unity Random state apart from the
 * global one: each draw swaps the saved state into UnityEngine.Random, draws, stores the advanced
 * state and restores the global state. Battle rolls therefore follow only the seed and the order
 * of battle draws. Each draw is logged with its tag when a log is set; with notDecide set, draws
 * made with no battle scene or while player input is processed are logged as errors but still
 * return a value.
 */
using LitJson;
using PPTech;
using UnityEngine;

namespace BravelandOnline
{
  public sealed class BattleRandom : IRandom
  {
    Random.State _state;

    public string logTag;

    public BattleLog log;

    public float value
    {
      get
      {
        CheckNotDecide();
        // Because the global state is restored, outside Random calls neither shift nor are shifted
        // by battle rolls.
        var copied = Random.state;
        Random.state = _state;
        float val = Random.value;
        _state = Random.state;
        Random.state = copied;
        if (log != null)
        {
          log.Log(new JObject { { "t", "random" }, { "tag", logTag ?? string.Empty }, { "value", val } });
        }
        return val;
      }
    }

    public float Range(float min, float max)
    {
      CheckNotDecide();
      var copied = Random.state;
      Random.state = _state;
      float val = Random.Range(min, max);
      _state = Random.state;
      Random.state = copied;
      if (log != null)
      {
        log.Log(new JObject { { "t", "random" }, { "tag", logTag ?? string.Empty }, { "value", val } });
      }
      return val;
    }

    public int Range(int min, int max)
    {
      CheckNotDecide();
      var copied = Random.state;
      Random.state = _state;
      // The integer overload excludes max, so Range(0, 3) yields 0, 1 or 2.
      int val = Random.Range(min, max);
      _state = Random.state;
      Random.state = copied;
      if (log != null)
      {
        log.Log(new JObject { { "t", "random" }, { "tag", logTag ?? string.Empty }, { "value", val } });
      }
      return val;
    }

    public bool notDecide;

    void CheckNotDecide()
    {
      if (notDecide)
      {
        if (!BattleScene.current)
        {
          if (log != null)
          {
            log.Log(new JObject { { "t", "random" }, { "tag", logTag ?? string.Empty }, { "error", "no_battle_scene" } });
          }
        }
        else if (BattleScene.current.processingPlayerInput)
        {
          if (log != null)
          {
            log.Log(new JObject { { "t", "random" }, { "tag", logTag ?? string.Empty }, { "error", "deciding" } });
          }
        }
      }
    }

    /// <summary>
    /// Seeding goes through the global state, which is put back right after the seeded state is
    /// captured.
    /// </summary>
    public BattleRandom(int seed)
    {
      var state = Random.state;
      Random.InitState(seed);
      _state = Random.state;
      Random.state = state;
    }
  }
}
