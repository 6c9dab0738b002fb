/*
 * Declares a MonoBehaviour component with no members of its own.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class DuelArenaObstacles : MonoBehaviour
    {

    }
}
