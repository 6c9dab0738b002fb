using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// The clock of a part of the game: the time its frame took.
	/// </summary>
	public class TimeController
	{
		public float dt
		{
			get { return Time.deltaTime; }
		}
	}
}
