using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// A countdown shown in a label: the seconds left as "h:mm:ss".
	/// </summary>
	public class TimerGroup : MonoBehaviour
	{
		public PPTextMesh text;

		public void Set(int seconds)
		{
			text.text = Utilities.MakeTime(seconds);
		}
	}
}
