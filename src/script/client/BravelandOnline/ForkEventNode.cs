/*
 * Serializable pairing of a Node with a VisualScript.
 */
using System;

using BravelandOnline.Core;

namespace BravelandOnline
{
	[Serializable]
	public struct ForkEventNode
	{
		public Node node;
		public VisualScript visual;
	}
}
