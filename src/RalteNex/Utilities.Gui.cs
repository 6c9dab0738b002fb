using System;
using System.Collections;
using UnityEngine;

namespace RalteNex
{
	public static partial class Utilities
	{
		/// <summary>Narrows the label so that its text is no wider than maxWidth.</summary>
		public static void ScaleTextWidth(PPTextMesh label, float maxWidth)
		{
			label.ScaleTextWidth(maxWidth);
		}

		/// <summary>Breaks the label's text into lines no wider than maxWidth.</summary>
		public static void DivideTextWidth(PPTextMesh label, float maxWidth)
		{
			float width = label.width * Mathf.Abs(label.transform.localScale.x);
			if (width <= maxWidth)
			{
				return;
			}
			int longest = 0;
			foreach (string line in label.text.Split('\n'))
			{
				longest = Math.Max(longest, PPText.VisibleLength(line));
			}
			label.text = label.text.WrapRich(Math.Max(1, (int)(longest * maxWidth / width)));
		}

		/// <summary>Waits until the popup is closed.</summary>
		public static IEnumerator WaitForPopup(PopupBase popup)
		{
			while (popup)
			{
				yield return null;
			}
		}
	}
}
