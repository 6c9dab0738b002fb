/*
 * Holds references for a battle speech bubble and has no behaviour of its own.
 */
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class ManBubble : MonoBehaviour
	{
		public PPOpacityController opacityController;

		public Transform content;

		public PPTextMesh label;

		public PPTextMesh _name;

		[System.NonSerialized]
		public bool isFixed;
	}
}
