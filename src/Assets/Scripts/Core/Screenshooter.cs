/*
 * Component whose static isRetina always reads false and ignores any assignment.
 */
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class Screenshooter : MonoBehaviour
	{
		public static bool isRetina { get { return false; } set { } }
	}
}
