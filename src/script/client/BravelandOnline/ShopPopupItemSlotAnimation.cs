/*
 * Pairs an IEnumerator animation with an integer priority.
 */
using System.Collections;

namespace BravelandOnline
{
	public struct ShopPopupItemSlotAnimation
	{
		public int priority;
		public IEnumerator animation;
	}
}
