/*
 * An opacity controller that reports controlling its siblings unless onlyChildren is set.
 */
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class NestedOpacityController : PPOpacityController, INestedOpacityController
	{
		public bool onlyChildren;

		bool INestedOpacityController.DoesControlSiblings()
		{
			return !this.onlyChildren;
		}
	}
}
