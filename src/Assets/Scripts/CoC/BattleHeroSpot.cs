/*
 * Hero spots add themselves to a static list in Awake and leave it in OnDestroy; Find looks a spot
 * up in that list by player location, and the editor gizmo colors each spot by its side.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleHeroSpot : MonoBehaviour
{
  private static readonly List<BattleHeroSpot> s_spots = new List<BattleHeroSpot>();

  [SerializeField]
  private PlayerLocation _location;

  public static BattleHeroSpot Find(PlayerLocation location)
  {
    // Scans backward so that RemoveAt on destroyed entries skips nothing; when two spots share a
    // location, the one registered last is returned.
    for (int i = s_spots.Count - 1; i >= 0; i--)
    {
      if (!s_spots[i])
      {
        s_spots.RemoveAt(i);
      }
      else if (s_spots[i] && s_spots[i]._location == location)
      {
        return s_spots[i];
      }
    }
    return null;
  }

  private void Awake()
  {
    s_spots.Add(this);
  }

  private void OnDestroy()
  {
    s_spots.Remove(this);
  }

  private void OnDrawGizmos()
  {
    switch (_location)
    {
      case PlayerLocation.Left:
      case PlayerLocation.LeftBottom:
        Gizmos.color = Color.blue;
        break;
      case PlayerLocation.Right:
        Gizmos.color = Color.red;
        break;
      case PlayerLocation.Center:
        Gizmos.color = Color.yellow;
        break;
    }
    // Locations not listed in the switch keep whatever gizmo color was set before.
    Gizmos.matrix = transform.localToWorldMatrix;
    Gizmos.DrawSphere(Vector3.zero, 10.0f);
  }
}
