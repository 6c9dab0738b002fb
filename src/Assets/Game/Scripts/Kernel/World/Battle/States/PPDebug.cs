using System.Collections.Generic;
using UnityEngine;

namespace BravelandOnline
{
	// Debug labels over objects of the field (the AI's reasoning): kept until cleared, each written to the log.
	public static class PPDebug
	{
		static readonly List<KeyValuePair<string, Transform>> _labels = new List<KeyValuePair<string, Transform>>();

		public static IList<KeyValuePair<string, Transform>> labels
		{
			get { return _labels; }
		}

		public static void AppendLabel(string text, Transform target)
		{
			AppendLabel(text, target, Color.white);
		}

		public static void AppendLabel(string text, Transform target, Color color)
		{
			_labels.Add(new KeyValuePair<string, Transform>(text, target));
			Debug.Log(string.Format("{0} @ {1}", text, target ? target.name : "-"));
		}

		public static void ClearLabels()
		{
			_labels.Clear();
		}
	}
}
